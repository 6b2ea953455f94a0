/*
 * Runs one quick-time event at a time on a shared UI panel and reports its Perfect, Good or Bad
 * result through the static OnQTECompleted event. StartQTE picks one of two modes: a timing bar
 * whose marker sweeps back and forth toward a randomly placed zone, or a reaction test that shows
 * a prompt after a random delay and times the press. Player input arrives through OnQTEAction, and
 * both modes set qteCompleted to stop accepting input. EndQTE then holds the result on screen
 * before hiding the panel and announcing it; tuning comes from a QTEConfiguration asset scaled by
 * the difficulty passed in.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;

namespace MaskShop
{
    public class QTESystem : MonoBehaviour
    {
        [Header("UI References")]
        [SerializeField] private GameObject qtePanel;
        [SerializeField] private Slider timingBar;
        [SerializeField] private Image perfectZone;
        [SerializeField] private Image goodZone;
        [SerializeField] private Image barFill;
        [SerializeField] private TextMeshProUGUI instructionText;
        [SerializeField] private TextMeshProUGUI resultText;
        
        [Header("Reaction Time UI")]
        [SerializeField] private GameObject reactionPrompt;
        [SerializeField] private TextMeshProUGUI reactionText;
        
        [Header("Configuration")]
        [SerializeField] private QTEConfiguration qteConfig;
        
        [Header("Debug")]
        [SerializeField] private bool showDebugInfo = true;
        
        // Estado atual
        private bool isQTEActive;
        private QTEType currentQTEType;
        private float currentDifficulty;
        private QTEResult currentResult;
        /// <summary>
        /// Set as soon as a result is decided; it stops the bar coroutine and makes further presses
        /// ignored, while isQTEActive stays true until EndQTE finishes.
        /// </summary>
        private bool qteCompleted;
        
        // Timing Bar variables
        private float barValue;
        /// <summary>
        /// +1 moves the marker toward 1, −1 back toward 0.
        /// </summary>
        private float barDirection = 1f;
        private float barSpeed;
        /// <summary>
        /// Position of both zones on the 0 to 1 bar; the good zone shares this centre.
        /// </summary>
        private float perfectZoneCenter = 0.5f;
        private float perfectZoneSize;
        private float goodZoneSize;
        
        // Reaction Time variables
        private float reactionStartTime;
        private float reactionWindow;
        private bool waitingForReaction;
        
        // Events
        public static event Action<QTEResult> OnQTECompleted;
        
        /// <summary>
        /// Hides the panel before anything else runs, so qtePanel and reactionPrompt must be
        /// assigned.
        /// </summary>
        void Awake()
        {
            HideQTEUI();
        }
        
        public void StartQTE(QTEType type, float difficulty = 1f)
        {
            // A second start while one is running is ignored rather than queued; callers can check
            // IsQTEActive.
            if (isQTEActive) return;
            
            currentQTEType = type;
            currentDifficulty = difficulty;
            isQTEActive = true;
            qteCompleted = false;
            
            if (type == QTEType.TimingBar)
            {
                StartTimingBarQTE();
            }
            else if (type == QTEType.ReactionTime)
            {
                StartReactionTimeQTE();
            }
        }
        
        // Called by PlayerInput
        public void OnQTEAction(InputAction.CallbackContext context)
        {
            if (!isQTEActive || qteCompleted) return;
            // PlayerInput invokes this for the started, performed and canceled phases, so only
            // performed counts as a press.
            if (!context.performed) return;
            
            if (currentQTEType == QTEType.TimingBar)
            {
                EvaluateTimingBarResult();
            }
            else if (currentQTEType == QTEType.ReactionTime && waitingForReaction)
            {
                // Presses before the prompt appears find waitingForReaction false and are ignored
                // without penalty.
                HandleReactionInput();
            }
        }
        
        // --- TIMING BAR QTE ---
        private void StartTimingBarQTE()
        {
            qtePanel.SetActive(true);
            timingBar.gameObject.SetActive(true);
            reactionPrompt.SetActive(false);
            
            // Setup configurações
            perfectZoneSize = qteConfig.GetAdjustedPerfectZone(currentDifficulty);
            goodZoneSize = qteConfig.GetAdjustedGoodZone(currentDifficulty);
            // Zone sizes come from the difficulty-scaled config before the centre is drawn from
            // 0.2 to 0.8, and the visuals are laid out from both.
            barSpeed = qteConfig.GetAdjustedSpeed(currentDifficulty);
            
            // Randomiza posição da zona perfeita
            perfectZoneCenter = UnityEngine.Random.Range(0.2f, 0.8f);
            
            // Configura visuais
            SetupTimingBarZones();
            
            // Reset
            barValue = 0f;
            barDirection = 1f;
            
            instructionText.text = "Press at the right moment!";
            resultText.text = "";
            
            StartCoroutine(UpdateTimingBar());
        }
        
        IEnumerator UpdateTimingBar()
        {
            while (isQTEActive && !qteCompleted)
            {
                // Per-frame step, e.g. speed 2 at 60 fps moves about 0.033; the clamps below
                // reflect the marker at each end so it ping-pongs.
                barValue += barDirection * barSpeed * Time.deltaTime;
                
                if (barValue >= 1f)
                {
                    barValue = 1f;
                    barDirection = -1f;
                }
                else if (barValue <= 0f)
                {
                    barValue = 0f;
                    barDirection = 1f;
                }
                
                timingBar.value = barValue;
                yield return null;
            }
        }
        
        private void EvaluateTimingBarResult()
        {
            qteCompleted = true;
            // Scored by distance from the centre: with centre 0.5, perfect size 0.1 and good size
            // 0.25, a press at 0.53 is Perfect, at 0.6 Good and at 0.7 Fail.
            float distance = Mathf.Abs(barValue - perfectZoneCenter);
            
            if (distance <= perfectZoneSize / 2f)
            {
                currentResult = QTEResult.Perfect;
                barFill.color = qteConfig.PerfectColor;
                resultText.text = "PERFECT!";
            }
            else if (distance <= goodZoneSize / 2f)
            {
                currentResult = QTEResult.Good;
                barFill.color = qteConfig.GoodColor;
                resultText.text = "Good!";
            }
            else
            {
                currentResult = QTEResult.Bad;
                barFill.color = qteConfig.BadColor;
                resultText.text = "Fail...";
            }
            
            StartCoroutine(EndQTE());
        }
        
        // --- REACTION TIME QTE ---
        private void StartReactionTimeQTE()
        {
            qtePanel.SetActive(true);
            timingBar.gameObject.SetActive(false);
            reactionPrompt.SetActive(false);
            
            // Divides by the raw difficulty rather than the config multiplier: a 0.5 s window at
            // difficulty 2 leaves 0.25 s. Difficulty must be above zero.
            reactionWindow = qteConfig.ReactionTimeWindow / currentDifficulty;
            
            instructionText.text = "Prepare!";
            resultText.text = "";
            
            StartCoroutine(ReactionTimeSequence());
        }
        
        IEnumerator ReactionTimeSequence()
        {
            // Espera aleatória
            yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 3.5f));
            
            // After the 1.5 to 3.5 s random wait, the prompt is shown only if the QTE is still
            // active.
            if (!isQTEActive) yield break;
            
            // Mostrar sinal
            reactionPrompt.SetActive(true);
            reactionText.text = "¡NOW!";
            // Reaction time is measured from this frame's Time.time, while the timeout below
            // counts deltaTime; both advance per frame, so presses resolve to frame granularity.
            reactionStartTime = Time.time;
            waitingForReaction = true;
            
            // Timer da janela
            float timer = 0f;
            
            // Ends either when a press clears waitingForReaction or when the window runs out.
            while (waitingForReaction && timer < reactionWindow)
            {
                timer += Time.deltaTime;
                yield return null;
            }
            
            // Se não detectou input
            if (waitingForReaction)
            {
                // A timeout is the only way this mode yields Bad.
                waitingForReaction = false;
                currentResult = QTEResult.Bad;
                resultText.text = "Very slow!";
                barFill.color = qteConfig.BadColor;
                qteCompleted = true;
                StartCoroutine(EndQTE());
            }
        }
        
        private void HandleReactionInput()
        {
            // Cleared first so the window loop stops and the timeout branch is skipped.
            waitingForReaction = false;
            float reactionTime = Time.time - reactionStartTime;
            
            EvaluateReactionTimeResult(reactionTime);
        }
        
        private void EvaluateReactionTimeResult(float reactionTime)
        {
            // Any press inside the window scores at least Good; with the default 0.1 s threshold,
            // 0.08 s is Perfect and 0.3 s is Good.
            if (reactionTime <= qteConfig.PerfectReactionTime)
            {
                currentResult = QTEResult.Perfect;
                resultText.text = $"PERFECT! ({reactionTime:F2}s)";
                barFill.color = qteConfig.PerfectColor;
            }
            else
            {
                currentResult = QTEResult.Good;
                resultText.text = $"Good! ({reactionTime:F2}s)";
                barFill.color = qteConfig.GoodColor;
            }
            
            qteCompleted = true;
            StartCoroutine(EndQTE());
        }
        
        // --- HELPERS ---
        private void SetupTimingBarZones()
        {
            // Ajusta a posição e tamanho das zonas visuais
            if (perfectZone)
            {
                // Anchors are fractions of the parent, so the zone image spans exactly the range
                // the scoring accepts; centre 0.5 and size 0.1 give 0.45 to 0.55.
                perfectZone.rectTransform.anchorMin = new Vector2(perfectZoneCenter - perfectZoneSize / 2f, 0);
                perfectZone.rectTransform.anchorMax = new Vector2(perfectZoneCenter + perfectZoneSize / 2f, 1);
            }
            
            if (goodZone)
            {
                goodZone.rectTransform.anchorMin = new Vector2(perfectZoneCenter - goodZoneSize / 2f, 0);
                goodZone.rectTransform.anchorMax = new Vector2(perfectZoneCenter + goodZoneSize / 2f, 1);
            }
        }
        
        IEnumerator EndQTE()
        {
            // Keeps the result text and bar colour visible for 1.5 s.
            yield return new WaitForSeconds(1.5f);
            // The QTE ends before the result is announced, so a listener can start the next QTE
            // from this event.
            isQTEActive = false;
            HideQTEUI();
            OnQTECompleted?.Invoke(currentResult);
        }
        
        private void HideQTEUI()
        {
            qtePanel.SetActive(false);
            reactionPrompt.SetActive(false);
        }
        
        // Public getters
        public bool IsQTEActive() => isQTEActive;
        public QTEResult GetCurrentResult() => currentResult;
    }
}
