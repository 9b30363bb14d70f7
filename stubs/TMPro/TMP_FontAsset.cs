// Stand-in for TextMesh Pro's font asset and its character tables (TMP_FontAsset, TMP_Character): plain lists and a lookup by code point; nothing is rasterized.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;

namespace TMPro
{
    public enum AtlasPopulationMode
    {
        Static = 0,
        Dynamic = 1
    }

    public class TMP_TextElement
    {
        public uint unicode { get; set; }
    }

    public class TMP_Character : TMP_TextElement
    {
    }

    public class TMP_FontAsset : ScriptableObject
    {
        [NonSerialized] private Dictionary<uint, TMP_Character> m_CharacterLookupDictionary;

        public AtlasPopulationMode atlasPopulationMode { get; set; }

        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; } = new List<TMP_FontAsset>();

        public List<TMP_Character> characterTable { get; set; } = new List<TMP_Character>();

        public List<Glyph> glyphTable { get; set; } = new List<Glyph>();

        /// <summary>Built from characterTable on first use, then kept as callers change it.</summary>
        public Dictionary<uint, TMP_Character> characterLookupTable
        {
            get
            {
                if (m_CharacterLookupDictionary == null)
                {
                    m_CharacterLookupDictionary = new Dictionary<uint, TMP_Character>();
                    foreach (TMP_Character character in characterTable)
                        m_CharacterLookupDictionary[character.unicode] = character;
                }
                return m_CharacterLookupDictionary;
            }
        }
    }
}

namespace UnityEngine.TextCore
{
    /// <summary>Stand-in for a TextCore glyph, only held in a font asset's glyph table.</summary>
    public class Glyph
    {
    }
}
