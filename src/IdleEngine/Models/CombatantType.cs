/*
 * Builds one combatant type from a config JSON object and turns its hex colour string into a Unity
 * Color. Each field is read through ConfigManager.EntryOrDefault, so a key left out of config
 * falls back to a fixed default. The translated display name is looked up under a term built from
 * the identifier.
 */
using System.Globalization;
using I2.Loc;
using IdleEngine.Modules;
using PlayFab.Json;
using UnityEngine;

namespace IdleEngine.Models
{
    /// <summary>
    /// A wrestler type from config's combatant_types: its colour and the player's signature move
    /// when the player has this type. The move's effect is a timed boost of Strength on
    /// SpecialConstant for Duration seconds.
    /// </summary>
    public class CombatantType
    {
        private const string NAME_TERM_PREFIX = "General/CombatantTypes/Name/";

        public string Identifier { get; protected set; }
        public Color Color { get; protected set; }
        public string SpecialConstant { get; protected set; }
        public double SpecialDamage { get; protected set; }
        public double SpecialStrength { get; protected set; }
        public double SpecialDuration { get; protected set; }
        public double SpecialCooldown { get; protected set; }

        public CombatantType(JsonObject config)
        {
            var configManager = Singleton<ConfigManager>.instance;
            Identifier = configManager.EntryOrDefault<string>(config, "identifier", null);
            Color = ParseColor(configManager.EntryOrDefault<string>(config, "color", "#FFFFFF"));
            SpecialConstant = configManager.EntryOrDefault<string>(config, "special_constant", Opponent.OpponentStunConstant);
            SpecialDamage = configManager.EntryOrDefault<double>(config, "damage_base", 10.0);
            SpecialStrength = configManager.EntryOrDefault<double>(config, "strength_base", 1.0);
            SpecialDuration = configManager.EntryOrDefault<double>(config, "duration_base", 5.0);
            SpecialCooldown = configManager.EntryOrDefault<double>(config, "cooldown_base", 60.0);
        }

        public string Name
        {
            // Falls back to the raw identifier when the translation lookup returns null.
            get { return LocalizationManager.GetTermTranslation(GetNameTerm()) ?? Identifier; }
        }

        public string GetNameTerm()
        {
            return NAME_TERM_PREFIX + Identifier;
        }

        // "#RRGGBB" or "#RRGGBBAA".
        private static Color ParseColor(string hex)
        {
            // The leading '#' is optional. A string that is not valid hex, or that overflows 32
            // bits, gives white.
            hex = hex.TrimStart('#');
            uint value;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                return Color.white;
            }
            // Six or fewer digits are read as RGB and get a full alpha byte appended: "#FF8000"
            // becomes 0xFF8000FF, which gives r 1, g 128/255, b 0 and a 1.
            if (hex.Length <= 6)
            {
                value = (value << 8) | 0xFF;
            }
            // Bytes are taken from the top down as red, green, blue and alpha, and each is scaled
            // from 0–255 to 0–1.
            return new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
        }
    }
}
