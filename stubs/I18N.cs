// Stand-in for Honeti's I18N library: a persistent singleton that reads the tab-separated language
// table Resources/Languages (header "key" then one column per LanguageCode) and looks keys up.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Honeti
{
    public enum LanguageCode { EN, ZH_CN, ZH_TW }

    public class I18N : MonoBehaviour
    {
        public static I18N instance;

        public List<LanguageCode> _availableLangs = new List<LanguageCode>();
        public LanguageCode _gameLang = LanguageCode.EN;

        readonly Dictionary<string, string[]> table = new Dictionary<string, string[]>();

        void Awake()
        {
            if (instance)
            {
                DestroyImmediate(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
            string[] lines = Resources.Load<TextAsset>("Languages").text.Replace("\r", "").Split('\n');
            string[] header = lines[0].Split('\t');
            for (int i = 1; i < header.Length; i++)
                _availableLangs.Add(Enum.Parse<LanguageCode>(header[i]));
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cells = lines[i].Split('\t');
                if (cells.Length == header.Length)
                    table[cells[0]] = cells;
            }
        }

        // The text of the key in the game's language; a key the table lacks comes back as it is.
        public string getValue(string key)
        {
            int column = _availableLangs.IndexOf(_gameLang) + 1;
            return table.TryGetValue(key, out var cells) && column > 0 ? cells[column] : key;
        }
    }
}
