/*
 * The two kinds of quick-time event and the three grades they produce.
 */
namespace MaskShop
{
    public enum QTEType { TimingBar, ReactionTime }

    public enum QTEResult { Perfect, Good, Bad }
}
