/*
 * Holds creature definitions keyed by cleaned prefab name, case-insensitively, and seeds the
 * built-in defaults the first time the class is used. A lookup first cleans the incoming name by
 * cutting it at "(Clone)" and trimming. It then maps known alternative names through the alias
 * table before searching the definitions. GetCleanPrefabName derives a name from a live character,
 * falling back from the prefab name to m_name to the object name. Registering the same cleaned
 * name twice replaces the earlier definition.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using VikingFoes.Core;
using VikingLib.Combat;

namespace VikingFoes.Registries
{
    public static class FoeRegistry
    {
        /// <summary>
        /// Keys are compared ordinally and ignoring case, so "boar" and "Boar" find the same
        /// definition.
        /// </summary>
        private static readonly ConcurrentDictionary<string, FoeDefinition> _definitions = new ConcurrentDictionary<string, FoeDefinition>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Aliases are resolved in a single step and only inside TryGet, never in Register. For
        /// example, "Greydwarf_Brute(Clone)" is cleaned to "Greydwarf_Brute" and then mapped to
        /// "Greydwarf_Elite".
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _aliases = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["GreydwarfBrute"] = "Greydwarf_Elite",
            ["Greydwarf_Brute"] = "Greydwarf_Elite",
            ["SeaSerpent"] = "Serpent"
        };

        /// <summary>
        /// The static constructor runs before any member is first used, so the defaults are present
        /// for every caller, including GetAll.
        /// </summary>
        static FoeRegistry()
        {
            InitDefaults();
        }

        /// <summary>
        /// Calling this from Awake makes the defaults get built during plugin startup rather than
        /// at some later first lookup.
        /// </summary>
        public static void Init()
        {
            // Triggers static constructor
        }

        public static void Register(FoeDefinition definition)
        {
            // A null definition is ignored without any error.
            if (definition == null) return;
            // The key is the cleaned name, while the definition keeps its own PrefabName. A name
            // given as "Wolf(Clone)" is keyed as "Wolf".
            string cleanName = CleanPrefabName(definition.PrefabName);
            _definitions[cleanName] = definition;
        }

        public static bool TryGet(string prefabName, out FoeDefinition definition)
        {
            // Empty or whitespace names, including the empty string GetCleanPrefabName returns for
            // a null character, never match.
            if (string.IsNullOrWhiteSpace(prefabName))
            {
                definition = null;
                return false;
            }

            string cleanName = CleanPrefabName(prefabName);

            if (_aliases.TryGetValue(cleanName, out string mapped))
            {
                cleanName = mapped;
            }

            return _definitions.TryGetValue(cleanName, out definition);
        }

        public static IEnumerable<FoeDefinition> GetAll()
        {
            return _definitions.Values;
        }

        public static string GetCleanPrefabName(Character character)
        {
            if (character == null) return string.Empty;

            // 1. Try prefab name of the underlying GameObject
            string rawName = string.Empty;
            // Any exception from the prefab-name lookup is swallowed, leaving rawName empty so the
            // fallbacks below run.
            try
            {
                if (character.gameObject != null)
                {
                    rawName = global::Utils.GetPrefabName(character.gameObject);
                }
            }
            catch { }

            // 2. Fallback to internal game name field
            if (string.IsNullOrEmpty(rawName))
            {
                rawName = character.m_name;
            }

            // 3. Fallback to GameObject name string
            if (string.IsNullOrEmpty(rawName))
            {
                try { rawName = character.name; } catch { }
            }

            // The ?? covers a null m_name or name, so CleanPrefabName always receives a string.
            return CleanPrefabName(rawName ?? string.Empty);
        }

        public static string CleanPrefabName(string rawName)
        {
            if (string.IsNullOrWhiteSpace(rawName)) return string.Empty;

            string name = rawName;
            // The "(Clone)" match ignores case, and everything from it onward is dropped.
            // "Boar(Clone)" becomes "Boar", and "Wolf (Clone) 1" becomes "Wolf" after trimming.
            int cloneIndex = name.IndexOf("(Clone)", System.StringComparison.OrdinalIgnoreCase);
            if (cloneIndex >= 0)
            {
                name = name.Substring(0, cloneIndex);
            }

            return name.Trim();
        }

        /// <summary>
        /// Every SE_Bleed affliction listed here takes effect only while EnableMonsterBleed is on.
        /// The other values apply under their own feature switches.
        /// </summary>
        private static void InitDefaults()
        {
            // 1. Boars
            Register(new FoeDefinition("Boar")
                .SetBaseHealth(13.0f)
                .SetPhysicalDamageType(DamageType.Slashing)
                .SetResistance(DamageType.Piercing, 1.25f)
                .SetPoiseThreshold(18f, 1.0f, true)
                .AddOnHitAffliction("SE_Bleed", 4f, 4f, 0.25f));

            // 2. Greydwarves
            Register(new FoeDefinition("Greydwarf")
                .SetResistance(DamageType.Piercing, 0.8f));

            Register(new FoeDefinition("Greydwarf_Shaman")
                .SetResistance(DamageType.Piercing, 0.8f));

            // Both Brute aliases resolve to this entry. It is the only Greydwarf that changes its
            // damage type or has a poise threshold.
            Register(new FoeDefinition("Greydwarf_Elite")
                .SetPhysicalDamageType(DamageType.Bludgeoning)
                .SetResistance(DamageType.Piercing, 0.8f)
                .SetPoiseThreshold(85f, 1.0f, true));

            // 3. Sea Serpents
            Register(new FoeDefinition("Serpent")
                .SetPhysicalDamageType(DamageType.Piercing)
                .SetResistance(DamageType.Lightning, 1.25f)
                .SetPoiseThreshold(120f, 1.0f, true)
                .SetCleave(1.0f)
                .AddOnHitAffliction("SE_Bleed", 12f, 6f, 0.75f));

            // 4. Wolves
            Register(new FoeDefinition("Wolf")
                .SetResistance(DamageType.Frost, 0.75f)
                .SetPoiseThreshold(38f, 1.0f, true)
                .AddOnHitAffliction("SE_Bleed", 8f, 5f, 0.50f));

            // 5. Heavies
            Register(new FoeDefinition("Troll")
                .SetCleave(1.0f));

            // Troll and Lox set only cleave. They get no defense profile, no poise profile and no
            // damage-type change.
            Register(new FoeDefinition("Lox")
                .SetCleave(1.0f));

            // 6. Draugr & Skeletons
            Register(new FoeDefinition("Skeleton")
                .SetResistance(DamageType.Bludgeoning, 1.5f)
                .SetResistance(DamageType.Piercing, 0.5f)
                .SetResistance(DamageType.Fire, 1.25f)
                .SetResistance(DamageType.Frost, 0.75f)
                .SetPoiseThreshold(26f, 1.0f, true));

            // 7. Blobs & Abominations
            Register(new FoeDefinition("Blob")
                .SetPhysicalDamageType(DamageType.Bludgeoning)
                .SetResistance(DamageType.Piercing, 0.25f)
                .SetResistance(DamageType.Slashing, 0.5f)
                .SetResistance(DamageType.Frost, 1.5f)
                .SetResistance(DamageType.Fire, 1.5f)
                .SetPoiseThreshold(45f, 1.0f, true));

            // Same resistances and damage type as Blob, but with a poise threshold of 75 instead
            // of 45.
            Register(new FoeDefinition("BlobElite")
                .SetPhysicalDamageType(DamageType.Bludgeoning)
                .SetResistance(DamageType.Piercing, 0.25f)
                .SetResistance(DamageType.Slashing, 0.5f)
                .SetResistance(DamageType.Frost, 1.5f)
                .SetResistance(DamageType.Fire, 1.5f)
                .SetPoiseThreshold(75f, 1.0f, true));

            Register(new FoeDefinition("Draugr")
                .SetResistance(DamageType.Piercing, 0.8f)
                .SetResistance(DamageType.Fire, 1.25f)
                .SetPoiseThreshold(55f, 1.0f, true)
                .AddOnHitAffliction("SE_Bleed", 6f, 4f, 0.35f));

            // Its cleave of 0.5 is stored as is; only values outside 0 to 1 would be clamped.
            Register(new FoeDefinition("Draugr_Elite")
                .SetPhysicalDamageType(DamageType.Slashing)
                .SetResistance(DamageType.Piercing, 0.8f)
                .SetResistance(DamageType.Fire, 1.25f)
                .SetPoiseThreshold(110f, 1.0f, true)
                .SetCleave(0.5f)
                .AddOnHitAffliction("SE_Bleed", 10f, 5f, 0.50f));

            // The call order in the chain does not matter: cleave and poise land in separate
            // properties.
            Register(new FoeDefinition("Abomination")
                .SetResistance(DamageType.Fire, 1.5f)
                .SetResistance(DamageType.Piercing, 0.5f)
                .SetResistance(DamageType.Bludgeoning, 0.8f)
                .SetCleave(1.0f)
                .SetPoiseThreshold(160f, 1.0f, true));

            // 8. Minor Foes
            Register(new FoeDefinition("Deathsquito")
                .SetPhysicalDamageType(DamageType.Piercing)
                .SetPoiseThreshold(6f, 1.0f, true)
                .AddOnHitAffliction("SE_Bleed", 6f, 3f, 0.8f));

            // Fenring shares Wolf's frost multiplier of 0.75 but has a higher poise threshold and
            // a stronger, likelier bleed.
            Register(new FoeDefinition("Fenring")
                .SetPhysicalDamageType(DamageType.Slashing)
                .SetResistance(DamageType.Frost, 0.75f)
                .SetPoiseThreshold(65f, 1.0f, true)
                .AddOnHitAffliction("SE_Bleed", 10f, 5f, 0.60f));
        }
    }
}
