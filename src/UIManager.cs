/*
 * Runs the front-end screen sequence: two timed splash screens, a title screen that waits for any
 * button, a main menu, an optional intro timeline, and then the gameplay HUD. Start hides every
 * child CanvasGroup except the transition panel, shows the first splash and starts the coroutine
 * chain that leads to the title screen. The menu and game steps run inside
 * GlobalTransitionRoutine, which fades a black panel in, runs the screen swap while everything is
 * hidden, then fades the panel out. currentScreen records which group the next step must hide, and
 * Cinemachine priorities (highest wins) choose the camera for each stage.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using Unity.Cinemachine;
using MaskShop;

public class UIManager : MonoBehaviour
{
    [Header("Screen de Transición")]
    [SerializeField] private CanvasGroup globalTransitionPanel;
    [SerializeField] private float transitionFadeDuration = 0.5f;
    [SerializeField] private float transitionHoldTime = 0.5f;
    /// <summary>
    /// True from the start of the panel fade-in until the fade-out ends; while it is set, Update,
    /// GoToMainMenuScreen and StartGame all return early.
    /// </summary>
    private bool isTransitioning = false;

    [Header("Splash Screen de Estudio")]
    [SerializeField] private CanvasGroup dorteDexSplashScreen;
    [SerializeField] private CanvasGroup ggjSplashScreen;

    /// <summary>
    /// The group on display; each step hides it before showing the next, so it must be reassigned
    /// after every show.
    /// </summary>
    private CanvasGroup currentScreen;

    [Header("Configuración de Animación")]
    [SerializeField] private float fadeTime = 0.3f;
    [SerializeField] private LeanTweenType fadeEase = LeanTweenType.easeOutCubic;
    [SerializeField] private float studioSplashDuration = 3.0f;

    [Header("Pantallas (CanvasGroups)")]
    [SerializeField] private CanvasGroup initialScreen;
    [SerializeField] private CanvasGroup mainMenuCanvas;
    [SerializeField] private CanvasGroup inGameHUD;

    [Header("Directores de Cinemática")]
    [SerializeField] private PlayableDirector introDirector;
    [SerializeField] private PlayableDirector menuDirector;
    [SerializeField] private PlayableDirector mainScreenDirector;

    [Header("Interacción de Usuario")]
    InputAction anyButtonAction;
    [SerializeField] private RectTransform logoTransform;
    [SerializeField] private float logoBobAmount = 10f;
    [SerializeField] private float logoBobTime = 1.5f;
    [SerializeField] private CanvasGroup pressAnyKeyText;
    [SerializeField] private float blinkMinAlpha = 0.3f;
    [SerializeField] private float blinkTime = 1.0f;

    private bool isTitleScreenActive = false;
    /// <summary>
    /// Gates the button check in Update; it is set in LoadTitleScreenElements and cleared on
    /// leaving the title screen.
    /// </summary>
    private bool isAwaitingInput = false;

    [SerializeField] private CanvasGroup introSequenceCanvas;

    [Header("Cámaras de Menú")]
    [SerializeField] private CinemachineCamera introCamera;
    [SerializeField] private CinemachineCamera mainMenuCamera;
    [SerializeField] private CinemachineCamera gameCamera;

    private void Start()
    {
        // Passing true includes inactive children, so every screen starts invisible and
        // non-blocking whether or not its object is active.
        foreach (CanvasGroup group in GetComponentsInChildren<CanvasGroup>(true))
        {
            // Excluimos al panel de transición global de este script
            if (group != globalTransitionPanel)
            {
                group.alpha = 0f;
                group.interactable = false;
                group.blocksRaycasts = false;
            }
        }

        // The splash chain that later loads the title screen is started only from here.
        if (dorteDexSplashScreen != null)
        {
            ShowInstantScreen(dorteDexSplashScreen);
            currentScreen = dorteDexSplashScreen;
            StartCoroutine(WaitAndLoadStudioB(studioSplashDuration));
        }

        // --- FORZAR ORDEN Y VISIBILIDAD ---
        if (globalTransitionPanel != null)
        {
            globalTransitionPanel.alpha = 0f;
            globalTransitionPanel.blocksRaycasts = false;
            globalTransitionPanel.gameObject.SetActive(true);
            // Moving the panel to the last sibling draws it after the other screens, so it covers
            // them when opaque.
            globalTransitionPanel.transform.SetAsLastSibling();
        }

        anyButtonAction = new InputAction("PressAnyButton", binding: null);
        anyButtonAction.AddBinding("<Keyboard>/anyKey");
        anyButtonAction.AddBinding("<Mouse>/leftButton");
        anyButtonAction.AddBinding("<Gamepad>/buttonSouth");
        anyButtonAction.AddBinding("<Gamepad>/start");
        // Presses are ignored until LoadTitleScreenElements enables the action.
        anyButtonAction.Disable();

        // Estado inicial de las cámaras
        if (introCamera != null) introCamera.Priority = 10;    // Más importante
        if (mainMenuCamera != null) mainMenuCamera.Priority = 9;
        if (gameCamera != null) gameCamera.Priority = 8;    // Menos importante
    }

    private void Update()
    {
        if (isTransitioning) return;

        if (!GameManager.Instance.gameStarted && isAwaitingInput)
        {
            if (anyButtonAction.WasPressedThisFrame())
            {
                GoToMainMenuScreen();
            }
        }
    }

    #region Métodos Generales

    /// <summary>
    /// Runs the black cut. With the default values it fades in for 0.5s, runs the action, holds for
    /// 0.5s and fades out for 0.5s, so input is blocked for 1.5s in total. Without a panel, the
    /// action runs at once and isTransitioning is never set.
    /// </summary>
    private IEnumerator GlobalTransitionRoutine(System.Action middleLogicAction)
    {
        if (globalTransitionPanel == null)
        {
            middleLogicAction?.Invoke();
            yield break;
        }

        isTransitioning = true;
        globalTransitionPanel.transform.SetAsLastSibling();
        globalTransitionPanel.blocksRaycasts = true;

        // 1. FADE IN (Negro)
        LeanTween.alphaCanvas(globalTransitionPanel, 1f, transitionFadeDuration).setEase(LeanTweenType.easeOutQuad);
        // The wait matches the tween length, so the action runs only once the screen is fully
        // black.
        yield return new WaitForSeconds(transitionFadeDuration);

        // --- 2. MOMENTO DEL CORTE (TODO OCURRE EN NEGRO) ---
        middleLogicAction?.Invoke();

        // --- 3. ESPERA DRAMÁTICA ---
        yield return new WaitForSeconds(transitionHoldTime);

        // 4. FADE OUT (Revelar nueva escena)
        LeanTween.alphaCanvas(globalTransitionPanel, 0f, transitionFadeDuration).setEase(LeanTweenType.easeOutQuad);

        yield return new WaitForSeconds(transitionFadeDuration);

        globalTransitionPanel.blocksRaycasts = false;
        isTransitioning = false;
    }
    /// <summary>
    /// Sets alpha directly with no tween; it is used at Start and under the black panel, where a
    /// fade would not be seen.
    /// </summary>
    private void ShowInstantScreen(CanvasGroup screen)
    {
        screen.gameObject.SetActive(true);
        screen.alpha = 1f;
        screen.interactable = true;
        screen.blocksRaycasts = true;
    }

    /// <summary>
    /// After the given duration (3s by default), fades the second splash in over the first, removes
    /// the first once the fade ends, and then shows it for studioSplashDuration before loading the
    /// title screen. Every step after the first wait requires ggjSplashScreen to be assigned.
    /// </summary>
    private IEnumerator WaitAndLoadStudioB(float duration)
    {
        yield return new WaitForSeconds(duration);
        if (ggjSplashScreen != null)
        {
            // Brings it in front of the first splash, which stays visible underneath until it is
            // removed below.
            ggjSplashScreen.transform.SetAsLastSibling();
            ShowScreen(ggjSplashScreen);
            yield return new WaitForSeconds(fadeTime);
            if (currentScreen != null)
            {
                currentScreen.alpha = 0;
                currentScreen.gameObject.SetActive(false);
            }

            currentScreen = ggjSplashScreen;

            yield return new WaitForSeconds(studioSplashDuration);
            HideScreen(currentScreen);
            LoadTitleScreen();
        }
    }
    #endregion

    #region Métodos para controlar el Fade entre pantallas

    /// <summary>
    /// Input is enabled at once, while alpha reaches 1 only after fadeTime.
    /// </summary>
    private void ShowScreen(CanvasGroup screen)
    {
        screen.gameObject.SetActive(true);
        LeanTween.alphaCanvas(screen, 1f, fadeTime).setEase(fadeEase);
        screen.interactable = true;
        screen.blocksRaycasts = true;
    }

    /// <summary>
    /// Oculta una pantalla estática.
    /// </summary>
    private void HideScreen(CanvasGroup screen)
    {
        // The object stays active; only its alpha goes to 0.
        LeanTween.alphaCanvas(screen, 0f, fadeTime).setEase(fadeEase);
        screen.interactable = false;
        screen.blocksRaycasts = false;
    }
    #endregion

    #region FLUJO DE PANTALLAS (Menú -> Intro -> HUD)

    private void LoadTitleScreen()
    {
        LoadTitleScreenElements();
    }

    private void LoadTitleScreenElements()
    {
        if(GameManager.Instance != null)
        {
            GameManager.Instance.hasSeenIntro = true; 
        }
        if (initialScreen != null)
        {
            ShowScreen(initialScreen);
            currentScreen = initialScreen;
            isTitleScreenActive = true;
            if (mainScreenDirector != null)
            {
                // The other directors are stopped first, so that only one timeline drives the
                // scene.
                if (introDirector != null) introDirector.Stop(); if (menuDirector != null) menuDirector.Stop();

                mainScreenDirector.Play();
            }
            anyButtonAction.Enable();
            isAwaitingInput = true;

            if (logoTransform != null)
            {
                // The logo loops between its current Y and Y plus logoBobAmount, for example 10
                // units over 1.5s each way.
                float startY = logoTransform.anchoredPosition.y;
                LeanTween.moveY(logoTransform, startY + logoBobAmount, logoBobTime)
                    .setEase(LeanTweenType.easeInOutSine)
                    .setLoopPingPong();
            }
            if (pressAnyKeyText != null)
            {
                // Alpha is reset to 1 first, so the blink always runs between 1 and blinkMinAlpha.
                pressAnyKeyText.alpha = 1f;
                LeanTween.alphaCanvas(pressAnyKeyText, blinkMinAlpha, blinkTime)
                    .setEase(LeanTweenType.easeInOutSine)
                    .setLoopPingPong();
            }
        }
    }

    public void GoToMainMenuScreen()
    {
        if (isTransitioning) return;

        PlayTransition(() =>
        {
            // This runs inside the cut, so the fade still plays when the menu is already shown;
            // only the swap is skipped.
            if (mainMenuCanvas == null || currentScreen == mainMenuCanvas) return;

            if (currentScreen != null)
            {
                // Hidden instantly, because the panel is opaque at this point.
                currentScreen.alpha = 0; currentScreen.interactable = false; currentScreen.blocksRaycasts = false;
            }

            if (menuDirector != null)
            {
                if (mainScreenDirector != null) mainScreenDirector.Stop(); if (introDirector != null) introDirector.Stop();
                menuDirector.Play();
            }
            
            isTitleScreenActive = false;
            isAwaitingInput = false;
            anyButtonAction.Disable();
            // Cancels the ping-pong loops started on the title screen; otherwise they would keep
            // running behind the menu.
            if (logoTransform != null) LeanTween.cancel(logoTransform.gameObject);
            if (pressAnyKeyText != null) LeanTween.cancel(pressAnyKeyText.gameObject);

            // Configuración visual del menú
            ShowInstantScreen(mainMenuCanvas);
            currentScreen = mainMenuCanvas;

            // Prioridades de Cámara
            if (mainMenuCamera != null) mainMenuCamera.Priority = 10;
            if (introCamera != null) introCamera.Priority = 9;
        });
    }

    public void StartGame()
    {
        if (isTransitioning) return;

        PlayTransition(() =>
        {
            if (mainMenuCanvas != null)
            {
                mainMenuCanvas.alpha = 0; mainMenuCanvas.interactable = false; mainMenuCanvas.blocksRaycasts = false;
            }

            // When a director is assigned, gameplay begins only when FinishIntroAndStartGame is
            // called later; this branch only plays the timeline.
            if (introDirector != null)
            {
                // Un solo Play()
                if (menuDirector != null) menuDirector.Stop(); 
                if (mainScreenDirector != null) mainScreenDirector.Stop();
                introDirector.Play();
            }
            else
            {
                // Si no hay timeline, ejecuta el final directo
                FinishIntroAndStartGame();
            }
        });
    }

    /// <summary>
    /// Runs without the black transition; the intro canvas fades out over 0.5s and is deactivated
    /// when the tween completes.
    /// </summary>
    public void FinishIntroAndStartGame()
    {
        if (introSequenceCanvas != null)
        {
            LeanTween.alphaCanvas(introSequenceCanvas, 0f, 0.5f).setOnComplete(() =>
            {
                introSequenceCanvas.gameObject.SetActive(false);
            });
        }

        BeginGameplayInternal();
    }

    private void BeginGameplayInternal()
    {
        isAwaitingInput = false;
        isTitleScreenActive = false;
        // The null check covers a call made before Start has created the action.
        if (anyButtonAction != null) anyButtonAction.Disable();

        // Input is already disabled at this point, so a missing HUD or camera leaves the game
        // stopped with no way back to the title screen.
        if (inGameHUD == null || gameCamera == null) return;
        GameManager.Instance.StartGameplay();

        // HideScreen aún se usa aquí con LeanTween simple
        if (currentScreen != null) HideScreen(currentScreen);

        ShowScreen(inGameHUD);
        currentScreen = inGameHUD;

        // Setting 10 over 9 hands the view to the gameplay camera.
        if (gameCamera != null) gameCamera.Priority = 10;
        if (mainMenuCamera != null) mainMenuCamera.Priority = 9;
    }
    #endregion
    /// <summary>
    /// Every menu and game switch is routed through here, so that the isTransitioning guard covers
    /// it.
    /// </summary>
    private void PlayTransition(System.Action action)
    {
        StartCoroutine(GlobalTransitionRoutine(action));
    }
}
