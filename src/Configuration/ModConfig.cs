/*
 * Binds the mod's five on/off settings into the BepInEx config file and exposes them as static
 * entries that the integration and patch code read while the game runs. Every setting goes through
 * the private Bind helper, which attaches a ConfigurationManagerAttributes object carrying display
 * order, category and an admin-only flag. Init must run before anything reads these properties,
 * because each one stays null until then.
 */
using BepInEx.Configuration;

namespace VikingFoes.Configuration
{
    /// <summary>
    /// Passed as the tag object of each ConfigDescription. Bind fills only Order, Category and
    /// IsAdminOnly, so the other nullable fields stay null.
    /// </summary>
    public class ConfigurationManagerAttributes
    {
        public bool? Browsable;
        public string Category;
        public bool? DefaultValue;
        public bool? HideDefaultButton;
        public bool? HideSettingName;
        public string Description;
        public int? Order;
        public bool? ReadOnly;
        public bool? IsAdvanced;
        public bool? IsAdminOnly;
    }

    public static class ModConfig
    {
        public static ConfigEntry<bool> ModEnabled { get; private set; }
        public static ConfigEntry<bool> EnableThematicDamageTypes { get; private set; }
        public static ConfigEntry<bool> EnableResistanceOverrides { get; private set; }
        public static ConfigEntry<bool> EnableHealthOverrides { get; private set; }
        public static ConfigEntry<bool> EnableMonsterBleed { get; private set; }

        public static void Init(ConfigFile config)
        {
            // Orders fall from 100 to 60 in the same sequence the settings are bound. Every entry
            // here is flagged admin-only.
            ModEnabled = Bind(config, "1 - General", "Enabled", true,
                "Master switch to enable or disable all features of VikingFoes.",
                order: 100, isAdminOnly: true);

            EnableThematicDamageTypes = Bind(config, "2 - Features", "EnableThematicDamageTypes", true,
                "Enables thematic physical damage type overrides (e.g. Boar deals Slashing, Greydwarf Brute deals Bludgeoning, Serpent deals Piercing).",
                order: 90, isAdminOnly: true);

            EnableResistanceOverrides = Bind(config, "2 - Features", "EnableResistanceOverrides", true,
                "Enables continuous resistance overrides registered into VikingLib (e.g. Boar is 1.25x weak to Pierce).",
                order: 80, isAdminOnly: true);

            EnableHealthOverrides = Bind(config, "2 - Features", "EnableHealthOverrides", true,
                "Enables creature base health overrides (e.g. Boar base HP increased from 10 to 13).",
                order: 70, isAdminOnly: true);

            // This is the only feature that defaults to false, so monster bleed stays off until it
            // is turned on in the config.
            EnableMonsterBleed = Bind(config, "2 - Features", "EnableMonsterBleed", false,
                "Enables creature attacks inflicting bleeding lacerations over time (e.g. Boar, Serpent, Wolf).",
                order: 60, isAdminOnly: true);
        }

        /// <summary>
        /// Category always mirrors the section name. acceptableValues defaults to null and no
        /// caller passes one, so these settings have no range limit. config.Bind returns the stored
        /// value when the section and key already exist in the file, and the default otherwise.
        /// </summary>
        private static ConfigEntry<T> Bind<T>(ConfigFile config, string section, string key, T defaultValue, string description, int order = 0, AcceptableValueBase acceptableValues = null, bool isAdminOnly = false)
        {
            var attributes = new ConfigurationManagerAttributes
            {
                Order = order,
                Category = section,
                IsAdminOnly = isAdminOnly
            };

            var configDesc = new ConfigDescription(description, acceptableValues, attributes);
            return config.Bind(section, key, defaultValue, configDesc);
        }
    }
}
