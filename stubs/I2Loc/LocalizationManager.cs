// Stand-in for I2 Localization (I2.Loc): LocalizationManager, the current language and term lookup.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static readonly List<LanguageSource> _sources = new List<LanguageSource>();
        private static string _currentLanguage;

        // Localize components that are enabled, for LocalizeAll.
        internal static readonly List<Localize> ActiveLocalizers = new List<Localize>();

        public static List<LanguageSource> Sources
        {
            get
            {
                UpdateSources();
                return _sources;
            }
        }

        // The system language when the source has it, otherwise the source's first language.
        public static string CurrentLanguage
        {
            get
            {
                List<string> languages = GetAllLanguages();
                if (_currentLanguage == null || !languages.Contains(_currentLanguage))
                {
                    string system = Application.systemLanguage.ToString();
                    return languages.Contains(system) ? system : languages.Count > 0 ? languages[0] : string.Empty;
                }
                return _currentLanguage;
            }
            set
            {
                _currentLanguage = value;
                LocalizeAll();
            }
        }

        public static string CurrentLanguageCode
        {
            get
            {
                LanguageSource source = Sources[0];
                int index = source.GetLanguageIndex(CurrentLanguage);
                return index >= 0 ? source.mLanguages[index].Code : "en";
            }
        }

        public static void UpdateSources()
        {
            // Adds one newly made LanguageSource when the list is empty. I2 instead gathers the
            // language sources saved with the project, so here terms resolve only against what
            // this one source holds.
            if (_sources.Count == 0)
            {
                _sources.Add(new LanguageSource());
            }
        }

        public static List<string> GetAllLanguages()
        {
            List<string> languages = new List<string>();
            foreach (LanguageSource source in Sources)
            {
                foreach (string name in source.GetLanguagesNames())
                {
                    if (!languages.Contains(name))
                    {
                        languages.Add(name);
                    }
                }
            }
            return languages;
        }

        public static TermData GetTermData(string term)
        {
            foreach (LanguageSource source in Sources)
            {
                TermData data = source.GetTermData(term);
                if (data != null)
                {
                    return data;
                }
            }
            return null;
        }

        // The term's text in the current language, or null when the term or its text is missing.
        public static string GetTermTranslation(string Term)
        {
            string language = CurrentLanguage;
            foreach (LanguageSource source in Sources)
            {
                TermData data = source.GetTermData(Term);
                int index = source.GetLanguageIndex(language);
                if (data != null && index >= 0 && index < data.Languages.Length && !string.IsNullOrEmpty(data.Languages[index]))
                {
                    return data.Languages[index];
                }
            }
            return null;
        }

        public static void LocalizeAll(bool Force = false)
        {
            foreach (Localize localize in ActiveLocalizers.ToArray())
            {
                localize.OnLocalize(Force);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TermsPopupAttribute : Attribute
    {
    }
}
