// Stand-in for the VikingLib combat library, which no registry serves: only what the plug-in and
// the example call. Its registries and tables keep what is registered, looked up by name in any
// casing, and its pipeline runs a hit through the registered modifiers and handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using VikingLib.Combat.Traits;

namespace VikingLib.Combat
{
    public enum DamageType { Bludgeoning, Slashing, Piercing, Chopping, MiningPick, Fire, Frost, Lightning, Poison, Spirit }

    /// <summary>The phases a hit runs through, in this order.</summary>
    public enum DamagePhase { PreHit, Mitigation, PostHit }

    public static class DamagePipeline
    {
        private static readonly List<(int Priority, Action<DamageContext> Modifier)> _attackerModifiers = new List<(int, Action<DamageContext>)>();
        private static readonly List<(DamagePhase Phase, int Priority, Action<DamageContext> Handler)> _handlers = new List<(DamagePhase, int, Action<DamageContext>)>();
        private static readonly ConditionalWeakTable<Character, List<(string Effect, float Value, float Duration)>> _statuses = new ConditionalWeakTable<Character, List<(string, float, float)>>();

        public static void RegisterAttackerModifier(int priority, Action<DamageContext> modifier) => _attackerModifiers.Add((priority, modifier));

        public static void RegisterHandler(DamagePhase phase, int priority, Action<DamageContext> handler) => _handlers.Add((phase, priority, handler));

        /// <summary>
        /// Runs a hit through the attacker modifiers, then through each phase's handlers; within each,
        /// the highest priority runs first.
        /// </summary>
        public static void Process(DamageContext ctx)
        {
            foreach (var entry in _attackerModifiers.OrderByDescending(m => m.Priority)) entry.Modifier(ctx);
            foreach (DamagePhase phase in Enum.GetValues(typeof(DamagePhase)))
            {
                ctx.CurrentPhase = phase;
                foreach (var entry in _handlers.Where(h => h.Phase == phase).OrderByDescending(h => h.Priority)) entry.Handler(ctx);
            }
        }

        /// <summary>Puts the status on the target; false when there is no target or no effect name.</summary>
        public static bool ApplyOnHitStatus(Character target, string effectNameOrId, float value, float duration, Character attacker)
        {
            if (target == null || string.IsNullOrWhiteSpace(effectNameOrId)) return false;
            lock (_statuses) _statuses.GetOrCreateValue(target).Add((effectNameOrId, value, duration));
            return true;
        }

        public static IReadOnlyList<(string Effect, float Value, float Duration)> GetStatuses(Character target)
        {
            lock (_statuses) return _statuses.GetOrCreateValue(target).ToList();
        }
    }
}

namespace VikingLib.Combat.Traits
{
    public class DamageTrace
    {
        private readonly List<string> _steps = new List<string>();

        public IReadOnlyList<string> Steps => _steps;

        public void RecordStep(DamagePhase phase, string source, string description, float value) =>
            _steps.Add($"{phase} [{source}] {description}: {value}");
    }

    public class DamageContext
    {
        private readonly Dictionary<DamageType, float> _damage = new Dictionary<DamageType, float>();

        public Character Attacker { get; }
        public Character Target { get; }
        public bool IsCancelled { get; set; }
        public bool IsPreview { get; set; }
        public DamagePhase CurrentPhase { get; set; }
        public DamageTrace Trace { get; } = new DamageTrace();

        public DamageContext(Character attacker, Character target)
        {
            Attacker = attacker;
            Target = target;
        }

        public float GetDamage(DamageType type) => _damage.TryGetValue(type, out float amount) ? amount : 0f;

        public void SetDamage(DamageType type, float amount) => _damage[type] = amount;

        /// <summary>Moves the given fraction of one type's amount to another type.</summary>
        public void ConvertDamage(DamageType from, DamageType to, float fraction, string reason)
        {
            float moved = GetDamage(from) * fraction;
            SetDamage(from, GetDamage(from) - moved);
            SetDamage(to, GetDamage(to) + moved);
            Trace.RecordStep(CurrentPhase, "Conversion", $"{reason}: {from} to {to}", moved);
        }
    }
}

namespace VikingLib.Combat.Defense
{
    public class EntityDefenseData
    {
        public float PhysicalArmor { get; }
        public float MagicArmor { get; }
        public Dictionary<DamageType, float> Resistances { get; } = new Dictionary<DamageType, float>();

        public EntityDefenseData(float physicalArmor, float magicArmor)
        {
            PhysicalArmor = physicalArmor;
            MagicArmor = magicArmor;
        }
    }

    public static class EntityDefenseRegistry
    {
        private static readonly Dictionary<string, EntityDefenseData> _profiles = new Dictionary<string, EntityDefenseData>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> _bloodless = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly (float Multiplier, HitData.DamageModifier Modifier)[] _vanillaSteps =
        {
            (0f, HitData.DamageModifier.Immune), (0.25f, HitData.DamageModifier.VeryResistant),
            (0.5f, HitData.DamageModifier.Resistant), (0.75f, HitData.DamageModifier.SlightlyResistant),
            (1f, HitData.DamageModifier.Normal), (1.25f, HitData.DamageModifier.SlightlyWeak),
            (1.5f, HitData.DamageModifier.Weak), (2f, HitData.DamageModifier.VeryWeak)
        };

        public static void Register(string prefabName, EntityDefenseData data) => _profiles[prefabName] = data;
        public static bool TryGet(string prefabName, out EntityDefenseData data) => _profiles.TryGetValue(prefabName, out data);
        public static void RegisterBloodless(string prefabName) => _bloodless.Add(prefabName);
        public static bool IsBloodless(string prefabName) => _bloodless.Contains(prefabName);

        /// <summary>The vanilla modifier nearest to a damage multiplier; a tie takes the lower one.</summary>
        public static HitData.DamageModifier ToVanillaModifier(float multiplier) =>
            _vanillaSteps.OrderBy(step => Math.Abs(step.Multiplier - multiplier)).First().Modifier;
    }
}

namespace VikingLib.Combat.Stagger
{
    public static class CreatureStaggerTable
    {
        private static readonly Dictionary<string, (float PoiseThreshold, float DurationMultiplier, bool HasNativeAnimation)> _profiles =
            new Dictionary<string, (float, float, bool)>(StringComparer.OrdinalIgnoreCase);

        public static void Register(string prefabName, float poiseThreshold, float durationMultiplier, bool hasNativeAnimation) =>
            _profiles[prefabName] = (poiseThreshold, durationMultiplier, hasNativeAnimation);

        public static bool TryGet(string prefabName, out (float PoiseThreshold, float DurationMultiplier, bool HasNativeAnimation) profile) =>
            _profiles.TryGetValue(prefabName, out profile);
    }
}

namespace VikingLib.Combat.Cleave
{
    public static class CreatureCleaveTable
    {
        private static readonly Dictionary<string, float> _cleave = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);

        public static void Register(string prefabName, float cleave) => _cleave[prefabName] = cleave;
        public static bool TryGet(string prefabName, out float cleave) => _cleave.TryGetValue(prefabName, out cleave);
    }
}
