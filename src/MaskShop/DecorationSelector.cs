/*
 * Writes the names of the unlocked decorations into one label, in list order and joined by ", ".
 * The label changes only when RefreshDecorationDisplay is called; with nothing unlocked, the label
 * becomes empty.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace MaskShop
{
    /// <summary>
    /// Shows the names of the unlocked decorations.
    /// </summary>
    public class DecorationSelector : MonoBehaviour
    {
        [Header("Decorations")]
        [SerializeField] private List<DecorationItem> decorations = new List<DecorationItem>();

        [Header("UI References")]
        [SerializeField] private TextMeshProUGUI decorationListText;

        public void RefreshDecorationDisplay()
        {
            decorationListText.text = string.Join(", ", decorations.Where(item => item.IsUnlocked).Select(item => item.DecorationName));
        }
    }
}
