using UnityEngine;

namespace MaskShop
{
    /// <summary>
    /// Holds the game's global state: whether the intro was seen and whether gameplay has started.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance { get; private set; }

        [Header("State")]
        public bool gameStarted = false;
        public bool hasSeenIntro = false;

        private void Awake()
        {
            Instance = this;
        }

        public void StartGameplay()
        {
            gameStarted = true;
        }
    }
}
