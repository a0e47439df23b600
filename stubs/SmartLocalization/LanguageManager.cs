// Stand-in for Smart Localization's LanguageManager: the texts of one language, read from the
// language files the project ships (Localization/<code>.txt beside the program, KEY=Value lines).
// English is loaded first; a key with no text gives the key itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace SmartLocalization
{
    public class LanguageManager
    {
        private const string DefaultLanguage = "en";

        private static LanguageManager s_Instance;

        private Dictionary<string, string> m_Texts = new Dictionary<string, string>();

        private LanguageManager()
        {
            ChangeLanguage(DefaultLanguage);
        }

        public static LanguageManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new LanguageManager();
                }
                return s_Instance;
            }
        }

        public string GetTextValue(string key)
        {
            string text;
            return m_Texts.TryGetValue(key, out text) ? text : key;
        }

        public void ChangeLanguage(SmartCultureInfo cultureInfo)
        {
            ChangeLanguage(cultureInfo.languageCode);
        }

        // A language without a file leaves the current one in place.
        public void ChangeLanguage(string languageCode)
        {
            string path = LanguageFilePath(languageCode);
            if (!File.Exists(path))
            {
                Debug.Log(string.Format("Language not supported: {0}", languageCode));
                return;
            }

            Dictionary<string, string> texts = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
            m_Texts = texts;
        }

        // The device's culture, when a language file ships for it (by full name, e.g. "pt-BR", or by language, e.g. "en").
        public SmartCultureInfo GetDeviceCultureIfSupported()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            foreach (string code in new string[] { culture.Name, culture.TwoLetterISOLanguageName })
            {
                if (code.Length > 0 && File.Exists(LanguageFilePath(code)))
                {
                    return new SmartCultureInfo(code, culture.EnglishName);
                }
            }
            return null;
        }

        private static string LanguageFilePath(string languageCode)
        {
            return Path.Combine(AppContext.BaseDirectory, "Localization", languageCode + ".txt");
        }
    }
}
