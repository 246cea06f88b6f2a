/*
 * Describes one creature's combat profile, keyed by prefab name, and builds it through chained
 * setters that each return the same instance. Optional values are nullable, so "not set" differs
 * from zero, and consumers check HasValue before acting on them. ToEntityDefenseData turns armor
 * and resistances into VikingLib's defense type. FoeStatusAffliction holds one on-hit effect, with
 * its chance clamped.
 */
using System;
using System.Collections.Generic;
using VikingLib.Combat;
using VikingLib.Combat.Defense;

namespace VikingFoes.Core
{
    public class FoeDefinition
    {
        public string PrefabName { get; }
        public float? OverrideBaseHealth { get; set; }
        public DamageType? PhysicalDamageOverride { get; set; }
        /// <summary>
        /// Maps a damage type to its multiplier, such as Boar piercing at 1.25. SetResistance
        /// overwrites the entry, so the last call for a type wins.
        /// </summary>
        public Dictionary<DamageType, float> Resistances { get; } = new Dictionary<DamageType, float>();
        /// <summary>
        /// No chained setter assigns either armor value. Unless they are set directly they stay 0,
        /// and a definition with no resistances and zero armor gets no defense profile registered.
        /// </summary>
        public float PhysicalArmor { get; set; } = 0f;
        public float MagicArmor { get; set; } = 0f;
        public float? PoiseThreshold { get; set; }
        public float StaggerDurationMultiplier { get; set; } = 1.0f;
        public bool HasNativeAnimation { get; set; } = true;
        public float? Cleave { get; set; }
        public List<FoeStatusAffliction> OnHitAfflictions { get; } = new List<FoeStatusAffliction>();

        public FoeDefinition(string prefabName)
        {
            // Null or whitespace names are rejected. The stored name is trimmed, so " Boar "
            // becomes "Boar".
            if (string.IsNullOrWhiteSpace(prefabName))
                throw new ArgumentException("PrefabName cannot be null or whitespace", nameof(prefabName));

            PrefabName = prefabName.Trim();
        }

        public FoeDefinition SetBaseHealth(float health) { OverrideBaseHealth = health; return this; }
        public FoeDefinition SetPhysicalDamageType(DamageType type) { PhysicalDamageOverride = type; return this; }
        public FoeDefinition SetResistance(DamageType type, float multiplier) { Resistances[type] = multiplier; return this; }
        
        public FoeDefinition SetPoiseThreshold(float threshold, float durationMultiplier = 1.0f, bool hasNativeAnimation = true)
        {
            PoiseThreshold = threshold;
            StaggerDurationMultiplier = durationMultiplier;
            HasNativeAnimation = hasNativeAnimation;
            return this;
        }

        /// <summary>
        /// Cleave is clamped to the range 0 to 1, so 1.5 is stored as 1 and -0.2 as 0.
        /// </summary>
        public FoeDefinition SetCleave(float cleave) { Cleave = Math.Max(0f, Math.Min(1f, cleave)); return this; }

        /// <summary>
        /// Afflictions are appended without any duplicate check. Two entries for the same effect
        /// are each rolled and applied on their own.
        /// </summary>
        public FoeDefinition AddOnHitAffliction(string effectNameOrId, float value, float duration, float chance = 1.0f)
        {
            OnHitAfflictions.Add(new FoeStatusAffliction(effectNameOrId, value, duration, chance));
            return this;
        }

        public EntityDefenseData ToEntityDefenseData()
        {
            // Builds a new EntityDefenseData on every call and copies each resistance pair into
            // it. Later edits to the definition do not reach an object that has already been
            // built.
            var data = new EntityDefenseData(PhysicalArmor, MagicArmor);
            foreach (var res in Resistances)
            {
                data.Resistances[res.Key] = res.Value;
            }
            return data;
        }
    }

    public class FoeStatusAffliction
    {
        public string EffectNameOrId { get; }
        public float Value { get; }
        public float Duration { get; }
        public float Chance { get; }

        public FoeStatusAffliction(string effectNameOrId, float value, float duration, float chance = 1.0f)
        {
            if (string.IsNullOrWhiteSpace(effectNameOrId))
                throw new ArgumentException("EffectNameOrId cannot be null or whitespace", nameof(effectNameOrId));

            EffectNameOrId = effectNameOrId.Trim();
            Value = value;
            Duration = duration;
            // Only the chance is clamped, so 1.3 becomes 1 and -0.5 becomes 0. Value and duration
            // are stored as given.
            Chance = Math.Max(0f, Math.Min(1f, chance));
        }
    }
}
