/*
 * Shows a customer's mask request in a panel, revealing its text one character at a time and then
 * pulsing a continue indicator. While enabled it listens to OgreEvents.OnMaskRequested, which
 * stores the request and runs DisplayRequest: the panel fades and slides in, a random name is
 * picked, and the TypewriterEffect coroutine types the text. Update turns a key press or click
 * during typing into a skip flag, and the coroutine reads that flag on its next character.
 * OnRequestCompleted hides the panel, but only for the request currently shown. The typing state
 * and the running coroutine are shared, so each new message stops the previous coroutine before
 * starting its own.
 */
using UnityEngine;
using TMPro;
using System.Collections;

namespace MaskShop
{
    /// <summary>
    /// Displays Ogre mask requests with a typewriter effect.
    /// Shows the ogre's request when a new customer arrives.
    /// </summary>
    public class RequestDisplayUI : MonoBehaviour
    {
        [Header("UI References")]
        [SerializeField] private GameObject requestPanel;
        [SerializeField] private TextMeshProUGUI requestText;
        [SerializeField] private TextMeshProUGUI ogreNameText;

        [Header("Typewriter Settings")]
        [SerializeField] private float charactersPerSecond = 30f;
        /// <summary>
        /// Update checks these only while the typewriter is running, so a press or click at any
        /// other time does nothing.
        /// </summary>
        [SerializeField] private bool skipOnClick = true;
        [SerializeField] private KeyCode skipKey = KeyCode.Space;

        [Header("Sound Effects (Optional)")]
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip typeSound;
        [SerializeField] private AudioClip completeSound;
        /// <summary>
        /// When true, every character plays the type sound; otherwise only every
        /// typeSoundEveryNCharacters-th character does.
        /// </summary>
        [SerializeField] private bool playTypeSoundPerCharacter = false;

        [Header("Animation Settings")]
        [SerializeField] private bool usePanelAnimation = true;
        /// <summary>
        /// This duration drives both the fade and the slide. Hiding runs for 0.7 of it, so the
        /// default gives 0.3 s in and 0.21 s out.
        /// </summary>
        [SerializeField] private float panelFadeInDuration = 0.3f;
        [SerializeField] private float panelSlideDistance = 50f;
        [SerializeField] private float typeSoundPitch = 1f;
        /// <summary>
        /// With 3, the sound plays on characters 3, 6, 9 and so on, counted from the start of each
        /// message.
        /// </summary>
        [SerializeField] private int typeSoundEveryNCharacters = 3;

        [Header("Visual Feedback")]
        [SerializeField] private GameObject continueIndicator;
        [SerializeField] private bool showCursorWhileTyping = true;
        /// <summary>
        /// After each typed character this is appended inside a fully transparent colour tag, then
        /// stripped again once the delay has passed.
        /// </summary>
        [SerializeField] private string cursorCharacter = "▋";

        [Header("Debug")]
        [SerializeField] private bool showDebugInfo = true;

        /// <summary>
        /// Handle of the running typewriter, kept so a new message can stop the old one before
        /// starting.
        /// </summary>
        private Coroutine typewriterCoroutine;
        private bool isTyping = false;
        /// <summary>
        /// Set by SkipTypewriter and read at the top of each character step. TypewriterEffect
        /// clears it when a new message starts.
        /// </summary>
        private bool skipRequested = false;
        private MaskRequest currentRequest;
        private CanvasGroup panelCanvasGroup;
        private RectTransform panelRectTransform;
        /// <summary>
        /// Captured once in Awake. The slide in and slide out are both measured from it, so
        /// repeated shows don't drift.
        /// </summary>
        private Vector2 originalPanelPosition;

        private void Awake()
        {
            // Setup panel references
            if (requestPanel != null)
            {
                panelCanvasGroup = requestPanel.GetComponent<CanvasGroup>();
                // A CanvasGroup is added only when animation is on; without one, HidePanel falls
                // back to deactivating the panel at once.
                if (panelCanvasGroup == null && usePanelAnimation)
                {
                    panelCanvasGroup = requestPanel.AddComponent<CanvasGroup>();
                }

                panelRectTransform = requestPanel.GetComponent<RectTransform>();
                if (panelRectTransform != null)
                {
                    originalPanelPosition = panelRectTransform.anchoredPosition;
                }
            }

            // Setup audio source
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
                // An AudioSource is created only if there is a clip to play on it.
                if (audioSource == null && (typeSound != null || completeSound != null))
                {
                    audioSource = gameObject.AddComponent<AudioSource>();
                }
            }

            if (audioSource != null)
            {
                audioSource.playOnAwake = false;
            }

            // Hide continue indicator initially
            if (continueIndicator != null)
            {
                continueIndicator.SetActive(false);
            }

            // Start with panel hidden
            HidePanel(immediate: true);
        }

        private void OnEnable()
        {
            // Handlers are removed again in OnDisable, so a disabled display receives no requests.
            OgreEvents.OnMaskRequested += OnMaskRequested;
            OgreEvents.OnRequestCompleted += OnRequestCompleted;
        }

        private void OnDisable()
        {
            OgreEvents.OnMaskRequested -= OnMaskRequested;
            OgreEvents.OnRequestCompleted -= OnRequestCompleted;
        }

        private void Update()
        {
            if (isTyping && (Input.GetKeyDown(skipKey) || (skipOnClick && Input.GetMouseButtonDown(0))))
            {
                SkipTypewriter();
            }
        }

        private void OnMaskRequested(MaskRequest request)
        {
            // This is stored before DisplayRequest rejects nulls, so a null request still clears
            // the current one.
            currentRequest = request;
            DisplayRequest(request);
        }

        private void OnRequestCompleted(MaskRequest completedRequest)
        {
            // Completion of any other request leaves the panel as it is.
            if (completedRequest == currentRequest)
            {
                HidePanel();
            }
        }

        /// <summary>
        /// Displays a request with typewriter effect.
        /// </summary>
        public void DisplayRequest(MaskRequest request)
        {
            if (request == null)
            {
                Debug.LogWarning("RequestDisplayUI: Received null request!");
                return;
            }

            // Stop any ongoing typewriter effect
            if (typewriterCoroutine != null)
            {
                // A stopped coroutine never reaches its end steps, so the old message gets no
                // completion sound or indicator.
                StopCoroutine(typewriterCoroutine);
            }

            // Show panel and update info
            ShowPanel();
            UpdateOgreInfo();

            // Start typewriter effect
            typewriterCoroutine = StartCoroutine(TypewriterEffect(request.requestText));

            if (showDebugInfo)
            {
                Debug.Log($"RequestDisplayUI: Displaying request - {request.requestText}");
            }
        }

        /// <summary>
        /// Typewriter effect coroutine.
        /// </summary>
        private IEnumerator TypewriterEffect(string fullText)
        {
            isTyping = true;
            skipRequested = false;

            // Hide continue indicator
            if (continueIndicator != null)
            {
                continueIndicator.SetActive(false);
                // The last message's pulse ends here and restarts when this one is typed.
                LeanTween.cancel(continueIndicator);
                continueIndicator.transform.localScale = Vector3.one;
            }

            // Clear text
            if (requestText != null)
            {
                requestText.text = "";
            }

            // At 30 characters per second, a 60-character request takes at least 2 s, plus one
            // frame per character at most.
            float timePerCharacter = 1f / charactersPerSecond;
            int characterCount = 0;

            foreach (char c in fullText)
            {
                // Check for skip
                if (skipRequested)
                {
                    if (requestText != null)
                    {
                        // A skip is noticed only at the next character step, up to one delay after
                        // the press. The code after the loop then plays completion as if the text
                        // had been typed.
                        requestText.text = fullText;
                    }
                    break;
                }

                // Add character
                if (requestText != null)
                {
                    requestText.text += c;

                    // Add cursor while typing (optional)
                    if (showCursorWhileTyping)
                    {
                        // The cursor is invisible because its colour has zero alpha, so the typed
                        // text never shows it.
                        requestText.text += "<color=#00000000>" + cursorCharacter + "</color>";
                    }
                }

                characterCount++;

                // Play type sound
                if (typeSound != null && audioSource != null)
                {
                    if (playTypeSoundPerCharacter || characterCount % typeSoundEveryNCharacters == 0)
                    {
                        // The pitch varies by up to 0.1 either way, so the default 1 gives a pitch
                        // from 0.9 to 1.1 at a quiet 0.3 volume.
                        audioSource.pitch = typeSoundPitch + Random.Range(-0.1f, 0.1f);
                        audioSource.PlayOneShot(typeSound, 0.3f);
                    }
                }

                yield return new WaitForSeconds(timePerCharacter);

                // Remove cursor before next character
                if (showCursorWhileTyping && requestText != null)
                {
                    // The cursor markup is removed before the next character is appended, so only
                    // one copy is ever present.
                    requestText.text = requestText.text.Replace("<color=#00000000>" + cursorCharacter + "</color>", "");
                }
            }

            // This clears the flag before completion, so a press during the completion sound or
            // pulse is not taken as a skip.
            isTyping = false;

            // Ensure full text is displayed
            if (requestText != null)
            {
                requestText.text = fullText;
            }

            // Play completion sound
            if (completeSound != null && audioSource != null)
            {
                // The pitch is reset here because the random pitch from the last type sound stays
                // on the shared source.
                audioSource.pitch = 1f;
                audioSource.PlayOneShot(completeSound);
            }

            // Show continue indicator
            if (continueIndicator != null)
            {
                continueIndicator.SetActive(true);
                AnimateContinueIndicator();
            }

            if (showDebugInfo)
            {
                Debug.Log("RequestDisplayUI: Typewriter effect complete");
            }
        }

        /// <summary>
        /// Shows the request panel with animation.
        /// </summary>
        private void ShowPanel()
        {
            if (requestPanel == null)
            {
                Debug.LogWarning("RequestDisplayUI: Request panel not assigned!");
                return;
            }

            requestPanel.SetActive(true);

            if (usePanelAnimation && panelCanvasGroup != null)
            {
                // A hide still fading out is cancelled, or its completion would deactivate the
                // panel shown here.
                LeanTween.cancel(requestPanel);

                // Fade in
                panelCanvasGroup.alpha = 0f;
                // The panel starts from fully transparent even if it was partly faded, so every
                // show gives the same fade.
                LeanTween.alphaCanvas(panelCanvasGroup, 1f, panelFadeInDuration).setEaseOutQuad();

                // Slide in
                if (panelRectTransform != null)
                {
                    // The panel starts panelSlideDistance above its anchor, for example 50 units
                    // up, and eases back down with a slight overshoot.
                    Vector2 startPosition = originalPanelPosition + new Vector2(0, panelSlideDistance);
                    panelRectTransform.anchoredPosition = startPosition;
                    LeanTween.move(panelRectTransform, originalPanelPosition, panelFadeInDuration).setEaseOutBack();
                }
            }
        }

        /// <summary>
        /// Hides the request panel with animation.
        /// </summary>
        private void HidePanel(bool immediate = false)
        {
            if (requestPanel == null)
            {
                return;
            }

            // Awake uses the immediate path so the panel is hidden on the first frame with no
            // tween.
            if (immediate || !usePanelAnimation || panelCanvasGroup == null)
            {
                requestPanel.SetActive(false);
                return;
            }

            // Fade out
            LeanTween.alphaCanvas(panelCanvasGroup, 0f, panelFadeInDuration * 0.7f)
                     .setEaseInQuad()
                     .setOnComplete(() => requestPanel.SetActive(false));

            // Slide out
            if (panelRectTransform != null)
            {
                // The panel leaves downward by the same distance it entered from above. On
                // completion the fade tween deactivates the panel.
                Vector2 endPosition = originalPanelPosition + new Vector2(0, -panelSlideDistance);
                LeanTween.move(panelRectTransform, endPosition, panelFadeInDuration * 0.7f).setEaseInBack();
            }
        }

        /// <summary>
        /// Updates the ogre name display.
        /// </summary>
        private void UpdateOgreInfo()
        {
            if (ogreNameText != null)
            {
                // Pick a random ogre name
                string[] ogreNames = { "Grok", "Throg", "Urzog", "Gorak", "Molog",
                                      "Borgak", "Kragok", "Durgol", "Shagrok", "Zogmar" };
                // Random.Range with ints excludes its upper bound, so the index runs from 0 to 9.
                // A new name is drawn for each request.
                ogreNameText.text = ogreNames[Random.Range(0, ogreNames.Length)];
            }
        }

        /// <summary>
        /// Animates the continue indicator.
        /// </summary>
        private void AnimateContinueIndicator()
        {
            // The indicator pulses between normal scale and 1.1, taking 0.5 s each way, until
            // TypewriterEffect cancels it for the next message.
            if (continueIndicator == null)
                return;

            // Simple pulse animation
            LeanTween.scale(continueIndicator, Vector3.one * 1.1f, 0.5f)
                     .setEaseInOutSine()
                     .setLoopPingPong();
        }

        /// <summary>
        /// Manually display a message (for testing or tutorial).
        /// </summary>
        public void ShowCustomMessage(string message)
        {
            if (typewriterCoroutine != null)
            {
                StopCoroutine(typewriterCoroutine);
            }

            // Unlike DisplayRequest, this keeps the current ogre name and currentRequest.
            ShowPanel();
            typewriterCoroutine = StartCoroutine(TypewriterEffect(message));
        }

        /// <summary>
        /// Hides the panel with animation.
        /// </summary>
        public void Hide()
        {
            HidePanel();
        }

        /// <summary>
        /// Forces text to complete display (skip typewriter).
        /// </summary>
        public void SkipTypewriter()
        {
            // This only sets the flag. Calling it while nothing is typing has no effect, because
            // the next message clears the flag.
            skipRequested = true;
        }

        /// <summary>
        /// Checks if typewriter is currently animating.
        /// </summary>
        public bool IsTyping()
        {
            return isTyping;
        }

        /// <summary>
        /// Gets the currently displayed request.
        /// </summary>
        public MaskRequest GetCurrentRequest()
        {
            return currentRequest;
        }

        // Debug method
        [ContextMenu("Test Typewriter")]
        private void TestTypewriter()
        {
            // Sample request for trying the effect from the inspector context menu.
            string testMessage = "Necesito una máscara que exprese furia, de colores atardecer, con una textura de tipo madera y que además tenga cuernos.";
            ShowCustomMessage(testMessage);
        }
    }
}
