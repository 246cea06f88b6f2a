/*
 * Harmony postfixes that apply registered foe profiles to vanilla game calculations. After an
 * attack modifies its damage, a foe's blunt, slash and pierce are merged into its single thematic
 * type. Its base max health is replaced by the configured value. The damage modifiers returned for
 * the character get per-type entries from its resistances. Each postfix skips players and resolves
 * the cleaned prefab name through FoeRegistry. It leaves the vanilla result as it was when no
 * definition matches or the related setting is off.
 */
using HarmonyLib;
using System;
using VikingFoes.Registries;
using VikingLib.Combat;
using VikingLib.Combat.Defense;

namespace VikingFoes.Patches
{
    [HarmonyPatch(typeof(Attack))]
    public static class AttackDamagePatches
    {
        /// <summary>
        /// ___m_character is Harmony's injection of the Attack instance's m_character field.
        /// </summary>
        [HarmonyPatch("ModifyDamage")]
        [HarmonyPostfix]
        public static void ModifyDamage_Postfix(Humanoid ___m_character, HitData hitData)
        {
            if (___m_character == null || hitData == null || ___m_character.IsPlayer()) return;

            // These config entries are read without a null check, so ModConfig.Init must have run
            // before any attack reaches this postfix.
            if (!Configuration.ModConfig.ModEnabled.Value || !Configuration.ModConfig.EnableThematicDamageTypes.Value) return;

            string prefabName = FoeRegistry.GetCleanPrefabName(___m_character);
            if (!FoeRegistry.TryGet(prefabName, out var foeDef) || !foeDef.PhysicalDamageOverride.HasValue) return;

            // Re-calculate types to match foe profile thematic physical type
            float origBlunt = hitData.m_damage.m_blunt;
            float origSlash = hitData.m_damage.m_slash;
            float origPierce = hitData.m_damage.m_pierce;

            // The three physical parts are summed. For example, 6 blunt plus 4 pierce gives 10.
            float totalPhysical = origBlunt + origSlash + origPierce;

            // A hit with no meaningful physical damage is left as it is. Elemental damage is never
            // touched here.
            if (totalPhysical <= 0.001f) return;

            // Clear vanilla types
            hitData.m_damage.m_blunt = 0f;
            hitData.m_damage.m_slash = 0f;
            hitData.m_damage.m_pierce = 0f;

            // Apply thematic type overrides
            switch (foeDef.PhysicalDamageOverride.Value)
            {
                case DamageType.Bludgeoning:
                    hitData.m_damage.m_blunt = totalPhysical;
                    break;
                case DamageType.Slashing:
                    hitData.m_damage.m_slash = totalPhysical;
                    break;
                case DamageType.Piercing:
                    hitData.m_damage.m_pierce = totalPhysical;
                    break;
            }
        }
    }

    [HarmonyPatch(typeof(Character))]
    public static class CharacterHealthPatches
    {
        [HarmonyPatch(nameof(Character.GetMaxHealthBase))]
        [HarmonyPostfix]
        public static void GetMaxHealthBase_Postfix(Character __instance, ref float __result)
        {
            if (__instance == null || __instance.IsPlayer()) return;

            // The ModEnabled null check lets the vanilla value stand only when settings are bound
            // and a switch is off. Before binding, the override still applies.
            if (Configuration.ModConfig.ModEnabled != null && (!Configuration.ModConfig.ModEnabled.Value || !Configuration.ModConfig.EnableHealthOverrides.Value))
                return;

            string prefabName = FoeRegistry.GetCleanPrefabName(__instance);
            if (FoeRegistry.TryGet(prefabName, out var foeDef))
            {
                if (foeDef.OverrideBaseHealth.HasValue)
                {
                    // The override replaces the base outright, so Boar's base is 13 whatever the
                    // vanilla value was. Definitions with no override keep vanilla health.
                    __result = foeDef.OverrideBaseHealth.Value;
                }
            }
        }

        /// <summary>
        /// The Type array picks the GetDamageModifiers overload that takes a WeakSpot.
        /// </summary>
        [HarmonyPatch(nameof(Character.GetDamageModifiers), new Type[] { typeof(WeakSpot) })]
        [HarmonyPostfix]
        public static void GetDamageModifiers_Postfix(Character __instance, WeakSpot weakspot, ref HitData.DamageModifiers __result)
        {
            if (__instance == null || __instance.IsPlayer()) return;

            if (Configuration.ModConfig.ModEnabled != null && (!Configuration.ModConfig.ModEnabled.Value || !Configuration.ModConfig.EnableResistanceOverrides.Value))
                return;

            string prefabName = FoeRegistry.GetCleanPrefabName(__instance);
            // Foes with no resistances get the vanilla modifiers back untouched.
            if (!FoeRegistry.TryGet(prefabName, out var foeDef) || foeDef.Resistances.Count == 0) return;

            // Map custom Foe Definitions continuous multipliers into vanilla HitData.DamageModifiers structure
            foreach (var kvp in foeDef.Resistances)
            {
                // Each multiplier is converted through EntityDefenseRegistry into a vanilla
                // modifier and overwrites just that one field. Damage types without a resistance
                // entry keep their vanilla modifier.
                var modifier = EntityDefenseRegistry.ToVanillaModifier(kvp.Value);

                // A resistance type with no case here matches nothing and leaves the result
                // unchanged.
                switch (kvp.Key)
                {
                    case DamageType.Bludgeoning:
                        __result.m_blunt = modifier;
                        break;
                    case DamageType.Slashing:
                        __result.m_slash = modifier;
                        break;
                    case DamageType.Piercing:
                        __result.m_pierce = modifier;
                        break;
                    case DamageType.Chopping:
                        __result.m_chop = modifier;
                        break;
                    case DamageType.MiningPick:
                        __result.m_pickaxe = modifier;
                        break;
                    case DamageType.Fire:
                        __result.m_fire = modifier;
                        break;
                    case DamageType.Frost:
                        __result.m_frost = modifier;
                        break;
                    case DamageType.Lightning:
                        __result.m_lightning = modifier;
                        break;
                    case DamageType.Poison:
                        __result.m_poison = modifier;
                        break;
                    case DamageType.Spirit:
                        __result.m_spirit = modifier;
                        break;
                }
            }
        }
    }
}
