// Stand-ins for the components the scripts use as plain state: CanvasGroup, AudioSource (no audio
// device: it makes no sound), AudioClip, Texture2D, UnityEngine.UI's Slider and Image, TextMesh
// Pro's TextMeshProUGUI and UnityEngine.Events' UnityEvent. Nothing is rendered; the host prints.
namespace UnityEngine
{
    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    public class AudioSource : Component
    {
        public bool playOnAwake = true;
        public float pitch = 1f;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public class AudioClip : Object { }

    public class Texture2D : Object { }
}

namespace UnityEngine.UI
{
    public class Slider : Component
    {
        public float value;
    }

    public class Image : Component
    {
        public Color color = new Color(1, 1, 1);
        public RectTransform rectTransform => transform as RectTransform;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text = "";
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T0> { }
}
