/*
 * Chooses and serves the UI language. Init picks a language code and loads every translation table
 * from a JSON text resource, and GetLocaleString looks strings up in the current code's table. The
 * code and tables live in static fields, so all instances share them. SetLocale changes the code,
 * notifies subscribers and saves the choice to PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace alrilix.core
{
    public class Localization : MonoBehaviour
    {
        public readonly string localizationVersion = "1.0.0";
        private Dictionary<SystemLanguage, string> numCodeMap = new Dictionary<SystemLanguage, string>
        {
            {SystemLanguage.English, "en" },
            {SystemLanguage.Russian, "ru" },
            {SystemLanguage.Turkish, "tr" }
        };

        public static event Action OnLocalizationCodeChanged;
        public static void ClearOnLocalizationCodeChanged() => OnLocalizationCodeChanged = null;
        public static List<LocalizationTable> localization;
        private static Dictionary<string, LocalizationTable> localeMap;
        public static Dictionary<string, LocalizationTable> LocaleMap
        {
            // The code-to-table map is built from localization on first read and then cached;
            // nothing in this class resets it. Duplicate codes make ToDictionary throw.
            get => localeMap
                ?? (localeMap = localization.ToDictionary(l => l.code));
        }

        public static string GetLocaleString(string key)
        {
            // A missing key falls back to the key itself, so "menu.play" without a translation
            // shows as "menu.play". A current code with no table throws KeyNotFoundException.
            return LocaleMap[currentCode].map.ContainsKey(key) ? LocaleMap[currentCode].map[key] : key;
        }

        [SerializeField]
        private List<LocalizationTable> localizationTables = new List<LocalizationTable>();
        private static string currentCode;
        public static string CurrentCode => currentCode;
        public static string[] locales = new string[] { "ru", "en", "tr" };

        public void Init(SystemLanguage systemLanguage)
        {
            // A saved choice wins over the system language, and an unmapped system language falls
            // back to English. The saved string is used as is, without checking it against the
            // loaded tables.
            if (PlayerPrefs.HasKey("language"))
            {
                currentCode = PlayerPrefs.GetString("language");
            }
            else if (numCodeMap.ContainsKey(systemLanguage))
            {
                currentCode = numCodeMap[systemLanguage];
            }
            else
            {
                currentCode = numCodeMap[SystemLanguage.English];
            }

            // Init must run before GetLocaleString or LocaleMap are first read, because the map is
            // built from this list.
            localization = JsonConvert.DeserializeObject<List<LocalizationTable>>(Resources.Load<TextAsset>("Localization/localization").text);
        }

        public static void SetLocale(string code)
        {
            currentCode = code;
            // Subscribers run before the choice is written to PlayerPrefs, and the code is not
            // checked against the loaded tables.
            OnLocalizationCodeChanged?.Invoke();
            PlayerPrefs.SetString("language", currentCode);
        }
    }

    [System.Serializable]
    public class LocalizationTable
    {
        public string code;
        public Dictionary<string, string> map;
    }
}
