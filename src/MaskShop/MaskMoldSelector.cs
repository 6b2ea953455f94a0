/*
 * Puts the unlocked molds' names, in list order and joined by ", ", into one label. The label
 * updates only when RefreshMoldDisplay is called; with no mold unlocked, it is empty.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace MaskShop
{
    /// <summary>
    /// Shows the names of the unlocked mask molds.
    /// </summary>
    public class MaskMoldSelector : MonoBehaviour
    {
        [Header("Molds")]
        [SerializeField] private List<MaskMold> molds = new List<MaskMold>();

        [Header("UI References")]
        [SerializeField] private TextMeshProUGUI moldListText;

        public void RefreshMoldDisplay()
        {
            moldListText.text = string.Join(", ", molds.Where(mold => mold.IsUnlocked).Select(mold => mold.MoldName));
        }
    }
}
