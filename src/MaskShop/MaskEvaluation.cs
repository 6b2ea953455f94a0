using System;

namespace MaskShop
{
    public enum MaskRank { S, A, B, C, D }

    /// <summary>
    /// The grade of a finished mask, with the bonuses it earned.
    /// </summary>
    [Serializable]
    public class MaskEvaluation
    {
        public MaskRank rank;
        public bool earnedAllParametersBonus;
        public bool earnedAllPerfectBonus;
    }
}
