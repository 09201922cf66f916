// Stand-in for I2 Localization (I2.Loc): the language source, its terms and the CSV import.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace I2.Loc
{
    public enum eSpreadsheetUpdateMode
    {
        None,
        Replace,
        Merge,
        AddNewTerms
    }

    public class LanguageData
    {
        public string Name;
        public string Code;
    }

    public class TermData
    {
        public string Term;
        public string Description;
        public string[] Languages = new string[0];
    }

    public class LanguageSource
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public List<TermData> mTerms = new List<TermData>();

        private readonly Dictionary<string, TermData> _dictionary = new Dictionary<string, TermData>();

        public List<string> GetLanguagesNames()
        {
            return mLanguages.ConvertAll(l => l.Name);
        }

        public int GetLanguageIndex(string language)
        {
            // Only an exact, case-sensitive name matches; I2 Localization can also fall back to a
            // language whose name differs only by region, such as "English" when "English
            // (Canada)" is asked for.
            return mLanguages.FindIndex(l => l.Name == language);
        }

        public TermData GetTermData(string term)
        {
            TermData data;
            // Only terms added through AddTerm or Import_CSV are found, and a TermData put
            // straight into mTerms is not; I2 Localization rebuilds its dictionary from mTerms.
            return term != null && _dictionary.TryGetValue(term, out data) ? data : null;
        }

        public TermData AddTerm(string term)
        {
            TermData data = GetTermData(term);
            if (data == null)
            {
                data = new TermData { Term = term, Languages = new string[mLanguages.Count] };
                mTerms.Add(data);
                _dictionary[term] = data;
            }
            return data;
        }

        // Columns: Key, Type, Desc, then one per language ("English" or "English [en]").
        // Returns an error message, or an empty string when the import worked.
        public string Import_CSV(string Category, string CSVstring, eSpreadsheetUpdateMode UpdateMode = eSpreadsheetUpdateMode.Replace, char Separator = ',')
        {
            List<string[]> rows = ReadCSV(CSVstring ?? string.Empty, Separator);
            if (rows.Count == 0 || rows[0].Length < 4)
            {
                return "Bad Spreadsheet Format";
            }
            if (UpdateMode == eSpreadsheetUpdateMode.None)
            {
                return string.Empty;
            }
            if (UpdateMode == eSpreadsheetUpdateMode.Replace)
            {
                mLanguages.Clear();
                mTerms.Clear();
                _dictionary.Clear();
            }

            // Map each language column to this source's language index, adding new languages.
            string[] header = rows[0];
            int[] langIndex = new int[header.Length];
            for (int c = 3; c < header.Length; c++)
            {
                string name, code;
                SplitLanguage(header[c], out name, out code);
                int index = GetLanguageIndex(name);
                if (index < 0)
                {
                    mLanguages.Add(new LanguageData { Name = name, Code = code });
                    index = mLanguages.Count - 1;
                    foreach (TermData t in mTerms)
                    {
                        Array.Resize(ref t.Languages, mLanguages.Count);
                    }
                }
                langIndex[c] = index;
            }

            for (int r = 1; r < rows.Count; r++)
            {
                string[] row = rows[r];
                string key = row[0].Trim();
                if (key.Length == 0)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(Category))
                {
                    key = Category + "/" + key;
                }
                if (UpdateMode == eSpreadsheetUpdateMode.AddNewTerms && GetTermData(key) != null)
                {
                    continue;
                }
                TermData data = AddTerm(key);
                // The Type column (index 1) is never read; I2 Localization stores it as the term's
                // type.
                if (row.Length > 2)
                {
                    data.Description = row[2];
                }
                for (int c = 3; c < header.Length && c < row.Length; c++)
                {
                    data.Languages[langIndex[c]] = row[c];
                }
            }
            return string.Empty;
        }

        private static void SplitLanguage(string header, out string name, out string code)
        {
            header = header.Trim();
            int open = header.IndexOf('[');
            int close = header.IndexOf(']');
            if (open > 0 && close > open)
            {
                name = header.Substring(0, open).Trim();
                code = header.Substring(open + 1, close - open - 1).Trim();
                return;
            }
            name = header;
            // A header without [code], such as "English", gets the name of the .NET neutral
            // culture whose English name matches ("en"), or else its first two letters lowercased;
            // I2 Localization takes the code from its own language list.
            code = name.Length >= 2 ? name.Substring(0, 2).ToLowerInvariant() : name;
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
            {
                if (string.Equals(culture.EnglishName, name, StringComparison.OrdinalIgnoreCase))
                {
                    code = culture.Name;
                    break;
                }
            }
        }

        // Fields may be quoted; inside quotes the separator and line breaks are kept and "" is a quote.
        private static List<string[]> ReadCSV(string text, char separator)
        {
            List<string[]> rows = new List<string[]>();
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (ch == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(ch);
                    }
                }
                else if (ch == '"')
                {
                    quoted = true;
                }
                else if (ch == separator)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (ch == '\n' || ch == '\r')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    fields.Add(field.ToString());
                    field.Clear();
                    rows.Add(fields.ToArray());
                    fields.Clear();
                }
                else
                {
                    field.Append(ch);
                }
            }
            if (field.Length > 0 || fields.Count > 0)
            {
                fields.Add(field.ToString());
                rows.Add(fields.ToArray());
            }
            rows.RemoveAll(r => r.Length == 1 && r[0].Length == 0);
            return rows;
        }
    }
}
