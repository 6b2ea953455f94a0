using System.Collections.Generic;
using UnityEngine;

namespace MaskShop
{
    /// <summary>
    /// Asset holding the options for each parameter; builds random requests from them.
    /// </summary>
    [CreateAssetMenu(fileName = "New Request Generator", menuName = "Mask Shop/Request Generator")]
    public class RequestGenerator : ScriptableObject
    {
        [Header("Options")]
        [SerializeField] private List<MaskParameter> moods = new List<MaskParameter>();
        [SerializeField] private List<MaskParameter> palettes = new List<MaskParameter>();
        [SerializeField] private List<MaskParameter> textures = new List<MaskParameter>();
        [SerializeField] private List<MaskParameter> gimmicks = new List<MaskParameter>();

        /// <summary>
        /// Asks for a random subset of the four parameters, at least one, with one random option
        /// each, e.g. "Necesito una máscara que exprese furia y que tenga cuernos."
        /// </summary>
        public MaskRequest GenerateRequest()
        {
            // Bits 1 to 15 pick a non-empty subset: mood, palette, texture, gimmick.
            int subset = Random.Range(1, 16);
            var request = new MaskRequest
            {
                mood = (subset & 1) != 0 ? Pick(moods) : null,
                palette = (subset & 2) != 0 ? Pick(palettes) : null,
                texture = (subset & 4) != 0 ? Pick(textures) : null,
                gimmick = (subset & 8) != 0 ? Pick(gimmicks) : null
            };

            var clauses = new List<string>();
            if (request.HasMood()) clauses.Add($"que exprese {request.mood.ParameterName}");
            if (request.HasPalette()) clauses.Add($"de colores {request.palette.ParameterName}");
            if (request.HasTexture()) clauses.Add($"con una textura de tipo {request.texture.ParameterName}");
            if (request.HasGimmick()) clauses.Add($"que tenga {request.gimmick.ParameterName}");

            string last = clauses[clauses.Count - 1];
            clauses.RemoveAt(clauses.Count - 1);
            request.requestText = clauses.Count > 0
                ? $"Necesito una máscara {string.Join(", ", clauses)} y {last}."
                : $"Necesito una máscara {last}.";
            return request;
        }

        private static MaskParameter Pick(List<MaskParameter> options)
        {
            return options.Count > 0 ? options[Random.Range(0, options.Count)] : null;
        }
    }
}
