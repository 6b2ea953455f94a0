/*
 * A mask mold asset that unlocks at a player level. Unlock only sets isUnlocked to true, and
 * nothing here clears it. MaskMoldSelector shows the mold only after that.
 */
using UnityEngine;

namespace MaskShop
{
    /// <summary>
    /// A mask mold that unlocks at a player level.
    /// </summary>
    [CreateAssetMenu(fileName = "New Mask Mold", menuName = "Mask Shop/Mask Mold")]
    public class MaskMold : ScriptableObject
    {
        [Header("Mold")]
        [SerializeField] private string moldName;
        [SerializeField] private int requiredLevel = 1;
        [SerializeField] private bool isUnlocked = false;

        public string MoldName => moldName;
        public int RequiredLevel => requiredLevel;
        public bool IsUnlocked => isUnlocked;

        public void Unlock()
        {
            isUnlocked = true;
        }
    }
}
