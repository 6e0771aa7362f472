using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Localisation
{
    /// <summary>
    /// The game's texts by key, from the texts file. An unknown key gives the key itself.
    /// </summary>
    public static class TextManager
    {
        private const string TEXTS_PATH = "Texts/Texts";
        private static Dictionary<string, string> s_texts;

        public static string Get(string key)
        {
            if (s_texts == null)
            {
                s_texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>(TEXTS_PATH).text);
            }
            return s_texts.TryGetValue(key, out string text) ? text : key;
        }
    }
}
