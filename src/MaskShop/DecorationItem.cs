/*
 * A decoration asset that unlocks at a player level. Unlock only ever sets isUnlocked to true, and
 * nothing here resets it. DecorationSelector lists a decoration only when it is unlocked.
 */
using UnityEngine;

namespace MaskShop
{
    /// <summary>
    /// A mask decoration that unlocks at a player level.
    /// </summary>
    [CreateAssetMenu(fileName = "New Decoration", menuName = "Mask Shop/Decoration Item")]
    public class DecorationItem : ScriptableObject
    {
        [Header("Decoration")]
        [SerializeField] private string decorationName;
        [SerializeField] private int requiredLevel = 1;
        [SerializeField] private bool isUnlocked = false;

        public string DecorationName => decorationName;
        public int RequiredLevel => requiredLevel;
        public bool IsUnlocked => isUnlocked;

        public void Unlock()
        {
            isUnlocked = true;
        }
    }
}
