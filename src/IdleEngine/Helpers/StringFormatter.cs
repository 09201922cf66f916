using System;
using System.Globalization;
using I2.Loc;

namespace IdleEngine.Helpers
{
    /// <summary>
    /// How the game writes numbers, times and counted words on screen.
    /// </summary>
    public static class StringFormatter
    {
        // Thousands steps: 1K, 1M, 1B, 1T, then two-letter suffixes aa, ab, ... zz.
        private static readonly string[] Suffixes = { "", "K", "M", "B", "T" };

        private static CultureInfo _culture;

        /// <summary>
        /// The culture of the current language (cached until reset). For US English the percent
        /// sign follows the number with no space.
        /// </summary>
        public static CultureInfo GetCultureInfo(bool reset = false)
        {
            if (reset || _culture == null)
            {
                try
                {
                    _culture = CultureInfo.CreateSpecificCulture(LocalizationManager.CurrentLanguageCode ?? string.Empty);
                    if (_culture.Name == "en-US")
                    {
                        _culture = (CultureInfo)_culture.Clone();
                        _culture.NumberFormat.PercentPositivePattern = 1;
                        _culture.NumberFormat.PercentNegativePattern = 1;
                    }
                }
                catch (Exception ex)
                {
                    TLDebug.Log("ERROR: Setting culture failed: " + ex.Message);
                    _culture = CultureInfo.InvariantCulture;
                }
            }
            return _culture;
        }

        /// <summary>
        /// Three significant digits with a suffix from 1000 up (1.23K, 45.6M, 789B, 1.00aa); below
        /// 1000 whole numbers, with one decimal only for fractions under 10 (2.5, 37).
        /// </summary>
        public static string FormatValueString(double value)
        {
            return Format(value, false);
        }

        /// <summary>
        /// As FormatValueString with fewer digits: 1.2K, 45M, 789B.
        /// </summary>
        public static string FormatValueStringShort(double value)
        {
            return Format(value, true);
        }

        private static string Format(double value, bool shortForm)
        {
            CultureInfo culture = GetCultureInfo();
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(culture);
            }
            if (value < 0)
            {
                return "-" + Format(-value, shortForm);
            }
            if (value < 1000)
            {
                if (value < 10 && value != Math.Floor(value))
                {
                    return (Math.Floor(value * 10) / 10).ToString("0.#", culture);
                }
                return Math.Floor(value).ToString("0", culture);
            }
            int group = (int)Math.Floor(Math.Log10(value) / 3);
            double mantissa = value / Math.Pow(1000, group);
            // Rounding in Log10 can leave the mantissa at 1000 or just under 1.
            if (mantissa >= 1000)
            {
                group++;
                mantissa /= 1000;
            }
            else if (mantissa < 1)
            {
                group--;
                mantissa *= 1000;
            }
            // Digits are cut, not rounded, so a value never shows more than it is.
            string format;
            double scale;
            if (mantissa < 10)
            {
                format = shortForm ? "0.#" : "0.00";
                scale = shortForm ? 10 : 100;
            }
            else if (mantissa < 100)
            {
                format = shortForm ? "0" : "0.0";
                scale = shortForm ? 1 : 10;
            }
            else
            {
                format = "0";
                scale = 1;
            }
            mantissa = Math.Floor(mantissa * scale + 1e-9) / scale;
            return mantissa.ToString(format, culture) + Suffix(group);
        }

        private static string Suffix(int group)
        {
            if (group < Suffixes.Length)
            {
                return Suffixes[group];
            }
            int index = group - Suffixes.Length;
            if (index >= 26 * 26)
            {
                return "e" + (group * 3);
            }
            return string.Concat((char)('a' + index / 26), (char)('a' + index % 26));
        }

        /// <summary>
        /// A countdown: "M:SS" under an hour, "H:MM:SS" under a day, and from one day up "2d 04h"
        /// when showDays is set (otherwise hours keep counting: "50:00:00"). Negative times show
        /// as zero.
        /// </summary>
        public static string TimeStringForSeconds(int seconds, bool showDays = true)
        {
            seconds = Math.Max(0, seconds);
            int days = seconds / 86400;
            int hours = seconds / 3600;
            int minutes = seconds / 60 % 60;
            int secs = seconds % 60;
            if (showDays && days > 0)
            {
                return string.Format("{0}d {1:00}h", days, hours % 24);
            }
            if (hours > 0)
            {
                return string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs);
            }
            return string.Format("{0}:{1:00}", minutes, secs);
        }

        /// <summary>
        /// A duration in words from its two largest units, e.g. "1 day 3 hours", "2 hours 5
        /// minutes", "45 minutes"; seconds are shown only under a minute.
        /// </summary>
        public static string LongTimeString(TimeSpan time)
        {
            if (time < TimeSpan.Zero)
            {
                time = TimeSpan.Zero;
            }
            if (time.TotalSeconds < 60)
            {
                return Counted((int)time.TotalSeconds, "second");
            }
            int[] amounts = { (int)time.TotalDays, time.Hours, time.Minutes };
            string[] units = { "day", "hour", "minute" };
            string result = string.Empty;
            int shown = 0;
            for (int i = 0; i < amounts.Length && shown < 2; i++)
            {
                if (amounts[i] > 0)
                {
                    result += (shown > 0 ? " " : string.Empty) + Counted(amounts[i], units[i]);
                    shown++;
                }
                else if (shown > 0)
                {
                    break;
                }
            }
            return result;
        }

        private static string Counted(int amount, string unit)
        {
            return amount + " " + unit + (amount == 1 ? string.Empty : "s");
        }

        /// <summary>
        /// The term to translate for amount of something: term itself for the singular, and
        /// term + "_plural" otherwise. French counts 0 and 1 as singular.
        /// </summary>
        public static string GetTermForPlural(string term, double amount)
        {
            string language = LocalizationManager.CurrentLanguageCode ?? string.Empty;
            double count = Math.Abs(amount);
            bool singular = language.StartsWith("fr") ? count < 2 : count == 1;
            return singular ? term : term + "_plural";
        }

        /// <summary>
        /// Roman numerals for 1 to 3999 (4 is IV, 1994 is MCMXCIV); other numbers are written
        /// with digits.
        /// </summary>
        public static string ToRomanNumeral(int number)
        {
            if (number < 1 || number > 3999)
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }
            int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            string result = string.Empty;
            for (int i = 0; i < values.Length; i++)
            {
                while (number >= values[i])
                {
                    result += numerals[i];
                    number -= values[i];
                }
            }
            return result;
        }
    }
}
