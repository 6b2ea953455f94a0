using UnityEngine;

namespace MaskShop
{
    // QTEConfiguration.cs
    // ScriptableObject para ajustar configurações do QTE facilmente no Inspector

    [CreateAssetMenu(fileName = "New QTE Config", menuName = "Mask Shop/QTE Configuration")]
    public class QTEConfiguration : ScriptableObject
    {
        /// <summary>
        /// Speeds are in bar lengths per second and zone sizes are widths on the bar's 0 to 1
        /// range; at speed 2 the marker crosses the whole bar in 0.5 s.
        /// </summary>
        [Header("Timing Bar Settings")]
        [SerializeField] [Range(0.5f, 5f)] private float barSpeed = 2f;
        [SerializeField] [Range(0.05f, 0.3f)] private float perfectZoneSize = 0.1f;
        /// <summary>
        /// The good zone is centred on the same point as the perfect zone and is tested second, so
        /// it only counts where it extends beyond the perfect zone.
        /// </summary>
        [SerializeField] [Range(0.1f, 0.5f)] private float goodZoneSize = 0.25f;
        
        [Header("Reaction Time Settings")]
        [SerializeField] [Range(0.2f, 2f)] private float reactionTimeWindow = 0.5f;
        /// <summary>
        /// Reaction presses at or under this many seconds rate Perfect; any later press within the
        /// window rates Good.
        /// </summary>
        [SerializeField] [Range(0.05f, 0.2f)] private float perfectReactionTime = 0.1f;
        
        [Header("Visual Feedback")]
        [SerializeField] private Color perfectColor = Color.green;
        [SerializeField] private Color goodColor = Color.yellow;
        [SerializeField] private Color badColor = Color.red;
        
        /// <summary>
        /// The Inspector keeps each multiplier within 0.5 to 2, so the divisions below stay finite
        /// for values set there.
        /// </summary>
        [Header("Difficulty Multipliers")]
        [SerializeField] [Range(0.5f, 2f)] private float easyMultiplier = 0.7f;
        [SerializeField] [Range(0.5f, 2f)] private float normalMultiplier = 1f;
        [SerializeField] [Range(0.5f, 2f)] private float hardMultiplier = 1.5f;
        
        // Public accessors
        public float BarSpeed => barSpeed;
        public float PerfectZoneSize => perfectZoneSize;
        public float GoodZoneSize => goodZoneSize;
        public float ReactionTimeWindow => reactionTimeWindow;
        public float PerfectReactionTime => perfectReactionTime;
        public Color PerfectColor => perfectColor;
        public Color GoodColor => goodColor;
        public Color BadColor => badColor;
        
        // Helper methods
        public float GetDifficultyMultiplier(float difficulty)
        {
            // Only three steps exist: any difficulty below 1 is easy and any above 1, whether 1.2
            // or 3, is hard; exactly 1 is normal.
            if (difficulty < 1f) return easyMultiplier;
            if (difficulty > 1f) return hardMultiplier;
            return normalMultiplier;
        }
        
        public float GetAdjustedPerfectZone(float difficulty)
        {
            // Harder means narrower zones: hard 1.5 shrinks the 0.1 perfect zone to about 0.067,
            // while easy 0.7 widens it to about 0.143.
            return perfectZoneSize / GetDifficultyMultiplier(difficulty);
        }
        
        public float GetAdjustedGoodZone(float difficulty)
        {
            return goodZoneSize / GetDifficultyMultiplier(difficulty);
        }
        
        public float GetAdjustedSpeed(float difficulty)
        {
            // Speed scales the other way: 2 becomes 3 on hard and 1.4 on easy.
            return barSpeed * GetDifficultyMultiplier(difficulty);
        }
    }
}
