/*
 * Walks one customer ogre through its visit as a single coroutine. It tweens the ogre to the shop
 * anchor, waits requestDelay seconds, gets a MaskRequest from the RequestGenerator and broadcasts
 * it through OgreEvents. It then polls every frame until a completion event for that same request
 * clears isWaitingForCompletion. The coroutine and the OnRequestCompleted handler communicate only
 * through currentRequest and the waiting flag. When the wait ends it announces OgreFinished, which
 * lets the spawner create the next ogre, and destroys itself one second later.
 */
using System.Collections;
using UnityEngine;

namespace MaskShop
{
    public class OgreBehavior : MonoBehaviour
    {
        [Header("Movement Settings")]
        [SerializeField] private Transform shopPosition;
        [SerializeField] private float moveSpeed = 2f;
        [SerializeField] private float arrivalThreshold = 0.1f;
        [SerializeField] private float requestDelay = 0.5f;

        [Header("Request Settings")]
        [SerializeField] private RequestGenerator requestGenerator;

        [Header("Visual Feedback")]
        [SerializeField] private bool showDebugInfo = true;

        /// <summary>
        /// Set once by GenerateRequest; completion events are matched against this reference, so it
        /// must be assigned before the request is broadcast.
        /// </summary>
        private MaskRequest currentRequest;
        private bool hasArrived = false;
        private bool hasGeneratedRequest = false;
        /// <summary>
        /// True from request generation until OnRequestCompleted sees this ogre's request; the wait
        /// loop in WaitForRequestCompletion polls it each frame.
        /// </summary>
        private bool isWaitingForCompletion = false;

        private void OnEnable()
        {
            // OgreEvents is static, so subscribing here and removing the handler in OnDisable
            // keeps a disabled or destroyed ogre from still receiving completions.
            OgreEvents.OnRequestCompleted += OnRequestCompleted;
        }

        private void OnDisable()
        {
            OgreEvents.OnRequestCompleted -= OnRequestCompleted;
        }

        private void Start()
        {
            // Falls back to a scene object named ShopPosition when the Inspector field is empty;
            // MoveToShop logs an error and skips the movement if neither exists.
            if (!shopPosition)
            {
                shopPosition = GameObject.Find("ShopPosition")?.transform;
            }

            StartCoroutine(OgreRoutine());
        }

        IEnumerator OgreRoutine()
        {
            // 1. Move to shop position
            yield return MoveToShop();

            // 2. DELAY before generating request
            yield return new WaitForSeconds(requestDelay);

            // 3. Generate random request
            GenerateRequest();

            // 4. Wait for player to complete the request
            yield return WaitForRequestCompletion();

            // 5. Finish routine
            FinishRoutine();
        }

        IEnumerator MoveToShop()
        {
            // Safety check
            if (shopPosition == null)
            {
                Debug.LogError("OgreBehavior: Shop position is not assigned!");
                yield break;
            }

            Vector3 startPos = transform.position;
            Vector3 targetPos = shopPosition.position;
            Vector3 dir = (targetPos - startPos).normalized;

            float distance = Vector3.Distance(startPos, targetPos);
            // Travel time scales with distance but is floored at 0.25 s: 3 units at moveSpeed 2
            // take 1.5 s, while 0.2 units would give 0.1 s and are raised to 0.25 s.
            float travelTime = distance / moveSpeed;
            travelTime = Mathf.Max(travelTime, 0.25f);

            bool finished = false;

            // Move + rotate
            LeanTween.move(gameObject, targetPos, travelTime)
                .setEaseOutCubic()
                .setOnComplete(() => finished = true);

            // Rotation runs for 85% of the move time (1.275 s of a 1.5 s move), so the ogre
            // reaches the shop's orientation before it stops moving.
            LeanTween.rotate(gameObject, shopPosition.rotation.eulerAngles, travelTime * 0.85f)
                .setEaseOutQuad();

            // Wait arrival
            yield return new WaitUntil(() => finished);

            // --- Final Arrival Squash & Nudge ---
            float backOffset = Mathf.Clamp(distance * 0.05f, 0.05f, 0.25f);
            // dir points from the start toward the target, so this overshoots past the anchor by
            // 0.05 to 0.25 units before the nested tween pulls it back over 0.12 s; a 3-unit trip
            // gives 0.15.
            Vector3 backPos = targetPos + dir * backOffset;

            LeanTween.move(gameObject, backPos, 0.1f)
                .setEaseOutQuad()
                .setOnComplete(() =>
                {
                    LeanTween.move(gameObject, targetPos, 0.12f)
                        .setEaseInOutQuad();
                });

            // A brief 4% squash that returns to a scale of exactly one, whatever the ogre's scale
            // was before.
            LeanTween.scale(gameObject, Vector3.one * 1.04f, 0.08f)
                .setEaseOutQuad()
                .setOnComplete(() =>
                {
                    LeanTween.scale(gameObject, Vector3.one, 0.10f);
                });

            // Set as soon as the main move ends; the overshoot and squash tweens are started but
            // not awaited, so they are still playing when the request delay begins.
            hasArrived = true;

            if (showDebugInfo)
                Debug.Log("OgreBehavior: Arrived");
        }

        void GenerateRequest()
        {
            if (requestGenerator == null)
            {
                Debug.LogError("OgreBehavior: RequestGenerator is not assigned!");
                return;
            }

            currentRequest = requestGenerator.GenerateRequest();
            // Both flags and currentRequest are set before the broadcast, so a listener that
            // completes the request synchronously inside RaiseMaskRequested is still matched and
            // clears the wait.
            hasGeneratedRequest = true;
            isWaitingForCompletion = true;

            OgreEvents.RaiseMaskRequested(currentRequest);

            if (showDebugInfo)
            {
                Debug.Log($"OgreBehavior: Ogre requests: {currentRequest.requestText}");
                LogRequestDetails();
            }
        }

        IEnumerator WaitForRequestCompletion()
        {
            // GenerateRequest began the wait; without a request the ogre waits indefinitely.
            if (!hasGeneratedRequest) isWaitingForCompletion = true;

            if (showDebugInfo)
                Debug.Log("OgreBehavior: Ogre is waiting for mask completion...");

            // Aguarda até que a máscara seja completa
            while (isWaitingForCompletion)
            {
                // Yields one frame at a time until OnRequestCompleted clears the flag.
                yield return null;
            }

            if (showDebugInfo)
                Debug.Log("OgreBehavior: Mask completed! Ogre is satisfied.");
        }

        /// <summary>
        /// Compares with ==, so a completion raised for another ogre's request leaves this one
        /// waiting.
        /// </summary>
        private void OnRequestCompleted(MaskRequest completedRequest)
        {
            // Verifica se é nossa requisição
            if (completedRequest == currentRequest)
            {
                isWaitingForCompletion = false;
            }
        }

        void FinishRoutine()
        {
            if (showDebugInfo)
                Debug.Log("OgreBehavior: Ogre routine finished!");

            // Raised before destruction; the spawner clears its reference on this event and can
            // spawn the next ogre while this one stays in the scene for another second.
            OgreEvents.RaiseOgreFinished();
            Destroy(gameObject, 1f);
        }

        // Helper para mostrar detalhes da requisição
        private void LogRequestDetails()
        {
            Debug.Log("=== Request Details ===");
            Debug.Log($"Mood: {(currentRequest.HasMood() ? currentRequest.mood.ParameterName : "Not specified")}");
            Debug.Log($"Palette: {(currentRequest.HasPalette() ? currentRequest.palette.ParameterName : "Not specified")}");
            Debug.Log($"Texture: {(currentRequest.HasTexture() ? currentRequest.texture.ParameterName : "Not specified")}");
            Debug.Log($"Gimmick: {(currentRequest.HasGimmick() ? currentRequest.gimmick.ParameterName : "Not specified")}");
            // The denominator matches the four optional parameters checked above.
            Debug.Log($"Total parameters: {currentRequest.GetRequestedParametersCount()}/4");
            Debug.Log("=====================");
        }

        // Método público para completar a requisição manualmente se necessário
        public void CompleteRequest()
        {
            // Goes through the global event rather than clearing the flag directly, so every
            // subscriber hears about the completion and this ogre's own handler ends its wait.
            if (currentRequest != null)
            {
                OgreEvents.RaiseRequestCompleted(currentRequest);
            }
        }

        // Métodos públicos para acessar a requisição atual
        public MaskRequest GetCurrentRequest() => currentRequest;
        public bool HasArrived() => hasArrived;
        public bool HasGeneratedRequest() => hasGeneratedRequest;
        public bool IsWaitingForCompletion() => isWaitingForCompletion;
    }
}
