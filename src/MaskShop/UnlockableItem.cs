namespace MaskShop
{
    public enum UnlockableType { Mold, Decoration }

    /// <summary>
    /// An item announced by ProgressionSystem.OnItemUnlocked.
    /// </summary>
    public class UnlockableItem
    {
        public string itemName;
        public UnlockableType itemType;
    }
}
