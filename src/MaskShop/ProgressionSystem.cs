/*
 * Turns mask evaluations into experience points, levels and unlocks, and persists level and XP in
 * PlayerPrefs. AwardXP maps the rank to a base amount and applies bonuses. AddXP accumulates the
 * total and levels up as many times as it allows. Each level-up unlocks every mold and decoration
 * whose required level has been reached and refreshes the selectors. On Start the saved level is
 * loaded and the unlock check runs once, so items for that level are available; progress is
 * reported through static events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace MaskShop
{
    public class ProgressionSystem : MonoBehaviour
    {
        [Header("Level Settings")]
        [SerializeField] private int currentLevel = 1;
        [SerializeField] private int baseXPRequired = 100;
        /// <summary>
        /// Each level needs baseXPRequired times this factor raised to (level − 1), so with 100 and
        /// 1.5 the requirements run 100, 150, 225, 338.
        /// </summary>
        [SerializeField] private float xpScalingFactor = 1.5f;
        [SerializeField] private int currentXP = 0;
        
        [Header("XP Rewards by Rank")]
        [SerializeField] private int rankSXP = 500;
        [SerializeField] private int rankAXP = 350;
        [SerializeField] private int rankBXP = 250;
        [SerializeField] private int rankCXP = 150;
        [SerializeField] private int rankDXP = 75;
        
        [Header("Unlockables")]
        [SerializeField] private List<MaskMold> allMolds = new List<MaskMold>();
        [SerializeField] private List<DecorationItem> allDecorations = new List<DecorationItem>();
        
        [Header("References")]
        [SerializeField] private MaskMoldSelector moldSelector;
        [SerializeField] private DecorationSelector decorationSelector;
        
        [Header("Debug")]
        [SerializeField] private bool showDebugInfo = true;
        
        public static event Action<int> OnLevelUp;
        public static event Action<int, int> OnXPGained;
        public static event Action<UnlockableItem> OnItemUnlocked;
        
        void Start()
        {
            LoadProgression();
        }
        
        public void AwardXP(MaskEvaluation evaluation)
        {
            // Tudo é recompensado baseado apenas no rank
            
            int xp = GetXPForRank(evaluation.rank);
            
            // Bonuses
            if (evaluation.earnedAllParametersBonus)
                xp = Mathf.RoundToInt(xp * 1.2f);
                
            // Bonuses compound and are rounded after each step: rank A gives 350, the
            // all-parameters bonus makes 420, and the all-perfect bonus then makes 483.
            if (evaluation.earnedAllPerfectBonus)
                xp = Mathf.RoundToInt(xp * 1.15f);
            
            AddXP(xp);
            
            if (showDebugInfo)
            {
                Debug.Log($"ProgressionSystem: Awarded {xp} XP for {evaluation.rank} rank mask");
            }
        }
        
        private int GetXPForRank(MaskRank rank)
        {
            // Ranks outside S to D earn nothing.
            return rank switch
            {
                MaskRank.S => rankSXP,
                MaskRank.A => rankAXP,
                MaskRank.B => rankBXP,
                MaskRank.C => rankCXP,
                MaskRank.D => rankDXP,
                _ => 0
            };
        }
        
        public void AddXP(int amount)
        {
            currentXP += amount;
            // Fires before any level-up, so listeners see the running total including the overflow
            // that the loop below spends.
            OnXPGained?.Invoke(amount, currentXP);
            
            // Level up check
            int xpForNext = GetXPRequiredForNextLevel();
            // The requirement is read before LevelUp increments the level, so the old level's cost
            // is subtracted; 483 XP at level 1 becomes level 2 with 383, level 3 with 233, then
            // level 4 with 8 of 338. The loop ends only while each requirement is above zero, so
            // baseXPRequired must be positive.
            while (currentXP >= xpForNext)
            {
                LevelUp();
                currentXP -= xpForNext;
                xpForNext = GetXPRequiredForNextLevel();
            }
            
            // Saved once after all level-ups, not per level.
            SaveProgression();
        }
        
        public int GetXPRequiredForNextLevel()
        {
            // Mathf.RoundToInt rounds halves to the nearest even number, so 337.5 at level 4 gives
            // 338.
            return Mathf.RoundToInt(baseXPRequired * Mathf.Pow(xpScalingFactor, currentLevel - 1));
        }
        
        private void LevelUp()
        {
            currentLevel++;
            
            if (showDebugInfo)
            {
                Debug.Log($"ProgressionSystem: LEVEL UP! Now level {currentLevel}");
            }
            
            OnLevelUp?.Invoke(currentLevel);
            // Runs after the level is raised, so every item at or below the new level is
            // considered, including any skipped by a multi-level jump.
            CheckForUnlocks();
        }
        
        private void CheckForUnlocks()
        {
            bool anyUnlocked = false;
            
            // Check molds
            foreach (var mold in allMolds)
            {
                // The IsUnlocked check keeps an item from being unlocked and announced twice
                // across repeated calls.
                if (!mold.IsUnlocked && mold.RequiredLevel <= currentLevel)
                {
                    mold.Unlock();
                    anyUnlocked = true;
                    
                    OnItemUnlocked?.Invoke(new UnlockableItem
                    {
                        itemName = mold.MoldName,
                        itemType = UnlockableType.Mold
                    });
                    
                    if (showDebugInfo)
                    {
                        Debug.Log($"ProgressionSystem: Unlocked mold '{mold.MoldName}'!");
                    }
                }
            }
            
            // Check decorations
            foreach (var decoration in allDecorations)
            {
                if (!decoration.IsUnlocked && decoration.RequiredLevel <= currentLevel)
                {
                    decoration.Unlock();
                    anyUnlocked = true;
                    
                    OnItemUnlocked?.Invoke(new UnlockableItem
                    {
                        itemName = decoration.DecorationName,
                        itemType = UnlockableType.Decoration
                    });
                    
                    if (showDebugInfo)
                    {
                        Debug.Log($"ProgressionSystem: Unlocked decoration '{decoration.DecorationName}'!");
                    }
                }
            }
            
            // Refresh displays if things were unlocked
            if (anyUnlocked)
            {
                // Selectors are refreshed once per check, and only when something was unlocked.
                RefreshDisplays();
            }
        }
        
        private void RefreshDisplays()
        {
            if (moldSelector != null)
            {
                moldSelector.RefreshMoldDisplay();
            }
            
            if (decorationSelector != null)
            {
                decorationSelector.RefreshDecorationDisplay();
            }
        }
        
        private void SaveProgression()
        {
            PlayerPrefs.SetInt("CurrentLevel", currentLevel);
            PlayerPrefs.SetInt("CurrentXP", currentXP);
            PlayerPrefs.Save();
        }
        
        private void LoadProgression()
        {
            // Stored values overwrite the Inspector's currentLevel and currentXP; without saved
            // keys the game starts at level 1 with 0 XP.
            currentLevel = PlayerPrefs.GetInt("CurrentLevel", 1);
            currentXP = PlayerPrefs.GetInt("CurrentXP", 0);
            
            // Restores unlocks for the loaded level.
            CheckForUnlocks();
            
            if (showDebugInfo)
            {
                Debug.Log($"ProgressionSystem: Loaded - Level {currentLevel}, XP {currentXP}");
            }
        }
        
        [ContextMenu("Reset Progression")]
        public void ResetProgression()
        {
            currentLevel = 1;
            currentXP = 0;
            
            SaveProgression();
            RefreshDisplays();
            
            if (showDebugInfo)
            {
                Debug.Log("ProgressionSystem: Progression reset!");
            }
        }
        
        // Public methods
        public int GetCurrentLevel() => currentLevel;
        public int GetCurrentXP() => currentXP;
        /// <summary>
        /// Fraction of the way to the next level, e.g. 8 of 338 gives about 0.024.
        /// </summary>
        public float GetLevelProgress() => (float)currentXP / GetXPRequiredForNextLevel();
    }
}
