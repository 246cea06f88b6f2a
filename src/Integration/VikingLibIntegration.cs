/*
 * Pushes the foe registry's definitions into VikingLib's defense, stagger and cleave tables, and
 * hooks two handlers into VikingLib's damage pipeline. The tables are filled from
 * FoeRegistry.GetAll at the moment Init runs. The handlers, by contrast, look up the attacker's
 * definition on every hit. The attacker modifier folds a creature's physical damage into its
 * thematic type, and the post-hit handler rolls for and applies its on-hit status effects. A
 * static flag turns repeat Init calls into no-ops.
 */
using VikingFoes.Core;
using VikingFoes.Registries;
using VikingLib.Combat;
using VikingLib.Combat.Cleave;
using VikingLib.Combat.Defense;
using VikingLib.Combat.Stagger;
using VikingLib.Combat.Traits;

namespace VikingFoes.Integration
{
    public static class VikingLibIntegration
    {
        /// <summary>
        /// This flag is set before any registration starts, so a second Init call returns before
        /// anything is registered twice.
        /// </summary>
        private static bool _initialized = false;

        public static void Init()
        {
            if (_initialized) return;
            _initialized = true;

            // 1. Register granular defensive profiles with VikingLib
            RegisterDefenses();

            // 2. Register Bloodless static structures
            RegisterBloodlessObjects();

            // 3. Register Poise & Stagger Profiles
            RegisterPoiseProfiles();

            // 4. Register Cleave Profiles
            RegisterCleaveProfiles();

            // 5. Register damage pipeline handlers
            DamagePipeline.RegisterAttackerModifier(100, HandleMonsterAttackerModifier);
            DamagePipeline.RegisterHandler(DamagePhase.PostHit, 50, HandleMonsterPostHitProcs);

            VikingFoesPlugin.Log?.LogInfo($"[VikingFoes] Successfully hooked VikingLib DamagePipeline, EntityDefenseRegistry, CreatureStaggerTable, and CreatureCleaveTable.");
        }

        private static void RegisterDefenses()
        {
            foreach (var foe in FoeRegistry.GetAll())
            {
                // Only foes with at least one resistance or positive armor get a defense profile.
                // Troll and Lox, which set only cleave, are skipped.
                if (foe.Resistances.Count > 0 || foe.PhysicalArmor > 0f || foe.MagicArmor > 0f)
                {
                    var data = foe.ToEntityDefenseData();
                    EntityDefenseRegistry.Register(foe.PrefabName, data);
                    VikingFoesPlugin.Log?.LogDebug($"[VikingFoes] Registered defense profile for '{foe.PrefabName}' with {foe.Resistances.Count} resistances.");
                }
            }
        }

        private static void RegisterBloodlessObjects()
        {
            // These four spawner names are registered as bloodless with the defense registry. The
            // log count comes from the array length.
            string[] bloodlessBaseNames = {
                "Greydwarf_spawner",
                "Spawner_GreydwarfNest",
                "BonePileSpawner",
                "Spawner_BonePile"
            };

            foreach (var baseName in bloodlessBaseNames)
            {
                EntityDefenseRegistry.RegisterBloodless(baseName);
            }

            VikingFoesPlugin.Log?.LogDebug($"[VikingFoes] Registered {bloodlessBaseNames.Length} inanimate spawner prefabs as bloodless entities.");
        }

        private static void RegisterPoiseProfiles()
        {
            foreach (var foe in FoeRegistry.GetAll())
            {
                // Only foes with a poise threshold are registered. The duration multiplier and
                // native-animation flag default to 1.0 and true when the setter leaves them out.
                if (foe.PoiseThreshold.HasValue)
                {
                    CreatureStaggerTable.Register(
                        foe.PrefabName,
                        foe.PoiseThreshold.Value,
                        foe.StaggerDurationMultiplier,
                        foe.HasNativeAnimation
                    );

                    VikingFoesPlugin.Log?.LogDebug($"[VikingFoes] Registered poise profile for '{foe.PrefabName}': Poise={foe.PoiseThreshold.Value}, DurationMult={foe.StaggerDurationMultiplier}x, NativeAnim={foe.HasNativeAnimation}");
                }
            }
        }

        private static void RegisterCleaveProfiles()
        {
            foreach (var foe in FoeRegistry.GetAll())
            {
                if (foe.Cleave.HasValue)
                {
                    CreatureCleaveTable.Register(foe.PrefabName, foe.Cleave.Value);
                    // The log shows cleave as a percentage, so 0.5 prints as "50%".
                    VikingFoesPlugin.Log?.LogDebug($"[VikingFoes] Registered cleave profile for '{foe.PrefabName}': Cleave={foe.Cleave.Value * 100f:F0}%");
                }
            }
        }

        private static void HandleMonsterAttackerModifier(DamageContext ctx)
        {
            // When ModEnabled is still null (config not yet bound), the handler goes ahead without
            // consulting any setting. Otherwise it returns if the master switch or thematic damage
            // types are off.
            if (Configuration.ModConfig.ModEnabled != null && (!Configuration.ModConfig.ModEnabled.Value || !Configuration.ModConfig.EnableThematicDamageTypes.Value))
                return;
                
            if (ctx.Attacker == null || ctx.Attacker.IsPlayer()) return;

            string prefabName = FoeRegistry.GetCleanPrefabName(ctx.Attacker);
            // TryGet applies aliases, so a Greydwarf_Brute attacker uses the Greydwarf_Elite
            // definition.
            if (!FoeRegistry.TryGet(prefabName, out var foeDef) || !foeDef.PhysicalDamageOverride.HasValue) return;

            // Convert any residual physical damage types into the creature's native thematic physical type
            DamageType targetType = foeDef.PhysicalDamageOverride.Value;

            // For a Slashing foe, the bludgeoning and piercing amounts above 0.001 are each passed
            // to ConvertDamage toward slashing, with a 1.0 ratio and a labelled reason. The target
            // type is skipped so it is never converted into itself, and near-zero amounts are left
            // alone.
            DamageType[] physicalTypes = { DamageType.Bludgeoning, DamageType.Slashing, DamageType.Piercing };
            foreach (var origin in physicalTypes)
            {
                if (origin != targetType)
                {
                    float val = ctx.GetDamage(origin);
                    if (val > 0.001f)
                    {
                        ctx.ConvertDamage(origin, targetType, 1.0f, $"{prefabName} {targetType} Strike");
                    }
                }
            }
        }

        private static void HandleMonsterPostHitProcs(DamageContext ctx)
        {
            // Only the master switch is checked here. Bleed has its own switch, checked per
            // affliction below.
            if (Configuration.ModConfig.ModEnabled != null && !Configuration.ModConfig.ModEnabled.Value) return;
            // Cancelled hits and preview calculations return early, so no status effect is rolled
            // or applied for them.
            if (ctx.IsCancelled || ctx.IsPreview) return;

            if (ctx.Attacker == null || ctx.Attacker.IsPlayer() || ctx.Target == null) return;

            string prefabName = FoeRegistry.GetCleanPrefabName(ctx.Attacker);
            if (!FoeRegistry.TryGet(prefabName, out var foeDef) || foeDef.OnHitAfflictions.Count == 0) return;

            foreach (var affliction in foeDef.OnHitAfflictions)
            {
                // Effects other than SE_Bleed always pass this test. SE_Bleed, matched
                // case-insensitively, passes only when EnableMonsterBleed exists and is true, so
                // bleed is skipped before the config is bound.
                if (!string.Equals(affliction.EffectNameOrId, "SE_Bleed", System.StringComparison.OrdinalIgnoreCase) ||
                    (Configuration.ModConfig.EnableMonsterBleed != null && Configuration.ModConfig.EnableMonsterBleed.Value))
                {
                    // A chance of 1 skips the roll entirely. For Boar's 0.25, bleed is applied
                    // only when Random.value comes out at or below 0.25.
                    if (affliction.Chance < 1f && UnityEngine.Random.value > affliction.Chance) continue;

                    bool applied = DamagePipeline.ApplyOnHitStatus(ctx.Target, affliction.EffectNameOrId, affliction.Value, affliction.Duration, ctx.Attacker);
                    if (applied)
                    {
                        // A trace step is recorded only for an effect that was actually applied,
                        // and only when the context carries a trace.
                        ctx.Trace?.RecordStep(ctx.CurrentPhase, "VikingFoes", $"{prefabName} inflicted {affliction.EffectNameOrId} ({affliction.Duration:F1}s)", affliction.Value);
                    }
                }
            }
        }
    }
}
