using System;
using UnityEngine;

namespace MaskShop
{
    /// <summary>
    /// One option an ogre can ask for, such as a mood or a palette.
    /// </summary>
    [Serializable]
    public class MaskParameter
    {
        [SerializeField] private string parameterName;

        public string ParameterName => parameterName;
    }

    /// <summary>
    /// What an ogre asks for: up to four parameters, each null when the ogre leaves it unspecified.
    /// </summary>
    public class MaskRequest
    {
        public string requestText;
        public MaskParameter mood;
        public MaskParameter palette;
        public MaskParameter texture;
        public MaskParameter gimmick;

        public bool HasMood() => mood != null;
        public bool HasPalette() => palette != null;
        public bool HasTexture() => texture != null;
        public bool HasGimmick() => gimmick != null;

        public int GetRequestedParametersCount()
        {
            int count = 0;
            if (HasMood()) count++;
            if (HasPalette()) count++;
            if (HasTexture()) count++;
            if (HasGimmick()) count++;
            return count;
        }
    }
}
