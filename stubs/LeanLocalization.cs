// Stand-in for the Lean Localization plug-in, as the game's copy is used: per language name, the lines that
// its scene gives it; SetCurrentLanguage picks the list and GetLocalizationText(i) gives its i-th line.
// Own code, written from what the game's scripts call.
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Localization
{
    public class LeanLocalization : MonoBehaviour
    {
        internal Dictionary<string, string[]> _languages = new Dictionary<string, string[]>();
        internal string _current = string.Empty;

        public void SetCurrentLanguage(string newLanguage) { _current = newLanguage; }

        public string GetLocalizationText(int index)
        {
            string[] lines;
            if (!_languages.TryGetValue(_current, out lines) || index < 0 || index >= lines.Length) return null;
            return lines[index];
        }
    }
}
