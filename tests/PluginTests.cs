/*
 * Exercises the VikingFoes plug-in end to end. Each test writes a config file, loads the plug-in
 * onto a GameObject and spawns characters named after creature prefabs. It then checks health,
 * damage modifiers, damage conversion, on-hit afflictions, the registries and the foeinfo command.
 * Damage is checked on two paths, the vanilla Attack.ModifyDamage call and DamagePipeline.Process,
 * and both start from 10 blunt plus 5 pierce. Dispose destroys every loaded plug-in so that its
 * patches come off, while FoeRegistry and the VikingLib tables are static and keep their
 * registrations across tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using VikingFoes.Core;
using VikingFoes.Registries;
using VikingLib.Combat;
using VikingLib.Combat.Cleave;
using VikingLib.Combat.Defense;
using VikingLib.Combat.Stagger;
using VikingLib.Combat.Traits;
using Xunit;
using Modifier = HitData.DamageModifier;

// The plug-in, its registries and the hosts' stand-ins keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VikingFoes.Tests
{
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// This is the path BaseUnityPlugin builds from the plug-in's GUID, so Load writes the very
        /// file the plug-in's ConfigFile reads.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine("BepInEx", "config", VikingFoesPlugin.ModGuid + ".cfg");
        private readonly List<VikingFoesPlugin> _loaded = new List<VikingFoesPlugin>();

        /// <summary>Loads the plug-in as the example does, over a config file that holds savedConfig.</summary>
        private VikingFoesPlugin Load(string savedConfig = "", bool jotunn = true)
        {
            // The file must be written before the plug-in is created, because ConfigFile reads it
            // only in its constructor; a file with no lines leaves every setting at its default.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, savedConfig);
            // Jotunn counts as installed when its GUID is in Chainloader.PluginInfos; removing the
            // GUID lets a test load the plug-in without Jotunn.
            if (jotunn) Chainloader.PluginInfos["com.jotunn.jotunn"] = new BepInEx.PluginInfo();
            else Chainloader.PluginInfos.Remove("com.jotunn.jotunn");
            var plugin = new GameObject("BepInEx_Manager").AddComponent<VikingFoesPlugin>();
            _loaded.Add(plugin);
            return plugin;
        }

        /// <summary>
        /// Destroying each loaded plug-in removes its patches, as OnDestroy_RemovesThePatches
        /// shows, so the next test starts unpatched.
        /// </summary>
        public void Dispose() => _loaded.ForEach(UnityEngine.Object.Destroy);

        private static T Spawn<T>(string name) where T : Character, new()
        {
            var character = new GameObject(name).AddComponent<T>();
            // Every spawned character starts at 10 health, so an override shows as a different
            // base health, such as 13 for Boar.
            character.m_health = 10f;
            return character;
        }

        private static HitData Attack(Humanoid attacker)
        {
            var hit = new HitData();
            hit.m_damage.m_blunt = 10f;
            hit.m_damage.m_pierce = 5f;
            // Runs the vanilla damage path that the plug-in patches, with 10 blunt and 5 pierce as
            // input.
            new Attack { m_character = attacker }.ModifyDamage(hit);
            return hit;
        }

        private static DamageContext Hit(Character attacker, Character target, bool cancelled = false, bool preview = false)
        {
            // The cancelled and preview flags are set before Process, so every phase's handlers
            // can see them.
            var ctx = new DamageContext(attacker, target) { IsCancelled = cancelled, IsPreview = preview };
            ctx.SetDamage(DamageType.Bludgeoning, 10f);
            ctx.SetDamage(DamageType.Piercing, 5f);
            DamagePipeline.Process(ctx);
            return ctx;
        }

        /// <summary>
        /// Statuses build up per character instance, so a count includes every earlier hit on that
        /// character within the same test.
        /// </summary>
        private static int Statuses(Character target, string effect) => DamagePipeline.GetStatuses(target).Count(s => s.Effect == effect);

        private static string Capture(Action action)
        {
            var original = System.Console.Out;
            var output = new StringWriter();
            System.Console.SetOut(output);
            try { action(); } finally { System.Console.SetOut(original); }
            return output.ToString();
        }

        [Fact]
        public void Awake_WiresEverything_AndAddsTheCommandOnlyWithJotunn()
        {
            // The count is read first because CustomCommands also holds commands that earlier
            // tests added.
            int commands = CommandManager.Instance.CustomCommands.Count;
            Load(jotunn: false);
            Assert.Equal(commands, CommandManager.Instance.CustomCommands.Count);
            // The default appears in the file even though the saved config was empty, because Bind
            // stores and saves every value it binds.
            Assert.Contains("EnableMonsterBleed = false", File.ReadAllText(ConfigPath));
            Assert.True(EntityDefenseRegistry.TryGet("Boar", out _));
            Assert.True(Harmony.HasAnyPatches(VikingFoesPlugin.ModGuid));

            // Loading again with Jotunn present adds foeinfo as the newest command, one more than
            // before.
            Load();
            Assert.Equal("foeinfo", CommandManager.Instance.CustomCommands.Last().Name);
            Assert.Equal(commands + 1, CommandManager.Instance.CustomCommands.Count);
        }

        [Theory]
        [InlineData("", 13f, Modifier.SlightlyWeak, 15f)]
        [InlineData("[1 - General]\nEnabled = false", 10f, Modifier.Normal, 0f)]
        [InlineData("[2 - Features]\nEnableHealthOverrides = false", 10f, Modifier.SlightlyWeak, 15f)]
        [InlineData("[2 - Features]\nEnableResistanceOverrides = false", 13f, Modifier.Normal, 15f)]
        [InlineData("[2 - Features]\nEnableThematicDamageTypes = false", 13f, Modifier.SlightlyWeak, 0f)]
        public void SavedSetting_WinsOverItsDefault_AndTurnsItsFeatureOff(string saved, float health, Modifier pierce, float slash)
        {
            // With the empty row, Boar's full profile is expected: base health 13 over the 10 from
            // Spawn, a 1.25 pierce multiplier mapped to SlightlyWeak, and 10 blunt plus 5 pierce
            // turned into 15 slash. Enabled = false restores all three vanilla results, while each
            // feature switch restores only its own.
            Load(saved);
            var boar = Spawn<Humanoid>("Boar(Clone)");
            Assert.Equal(health, boar.GetMaxHealthBase());
            Assert.Equal(pierce, boar.GetDamageModifiers(null).m_pierce);
            Assert.Equal(slash, Attack(boar).m_damage.m_slash);
            // The same 15 slash must come out of the pipeline path, so the thematic-damage switch
            // governs both paths.
            Assert.Equal(slash, Hit(boar, Spawn<Player>("Player")).GetDamage(DamageType.Slashing));
        }

        [Fact]
        public void BaseHealth_IsOverriddenForFoesWithAnOverride_AndNeverForPlayers()
        {
            Load();
            // Boar has a health override, while Wolf and Neck are expected to have none; a Player
            // named Boar is never treated as a foe.
            Assert.Equal(13f, Spawn<Humanoid>("Boar").GetMaxHealthBase());
            Assert.Equal(10f, Spawn<Humanoid>("Wolf").GetMaxHealthBase());
            Assert.Equal(10f, Spawn<Humanoid>("Neck").GetMaxHealthBase());
            Assert.Equal(10f, Spawn<Player>("Boar").GetMaxHealthBase());
        }

        [Fact]
        public void Resistances_SetTheNearestVanillaModifier_AndLeaveOtherTypesVanilla()
        {
            Load();
            var skeleton = Spawn<Humanoid>("Skeleton");
            // Slash is set to Immune on the vanilla modifiers first, so the Immune result shows
            // that a type with no resistance entry keeps its vanilla value.
            skeleton.m_damageModifiers.m_slash = Modifier.Immune;
            var modifiers = skeleton.GetDamageModifiers(null);
            // A 1.5 blunt multiplier is exactly the Weak step of ToVanillaModifier; the other
            // types are expected to land on their nearest steps.
            Assert.Equal(Modifier.Weak, modifiers.m_blunt);
            Assert.Equal(Modifier.Resistant, modifiers.m_pierce);
            Assert.Equal(Modifier.SlightlyWeak, modifiers.m_fire);
            Assert.Equal(Modifier.SlightlyResistant, modifiers.m_frost);
            Assert.Equal(Modifier.Immune, modifiers.m_slash);
            Assert.Equal(Modifier.Normal, Spawn<Player>("Skeleton").GetDamageModifiers(null).m_pierce);
        }

        [Fact]
        public void VanillaAttack_PutsAllPhysicalDamageIntoTheFoesType()
        {
            Load();
            // Greydwarf_Brute is expected to get all 15 physical damage as blunt and Boar all 15
            // as slash. Wolf and a Player named Boar keep their 10 blunt, with the 5 pierce left
            // apart.
            Assert.Equal(15f, Attack(Spawn<Humanoid>("Greydwarf_Brute")).m_damage.m_blunt);
            var boarHit = Attack(Spawn<Humanoid>("Boar"));
            Assert.Equal((0f, 15f, 0f), (boarHit.m_damage.m_blunt, boarHit.m_damage.m_slash, boarHit.m_damage.m_pierce));
            Assert.Equal(10f, Attack(Spawn<Humanoid>("Wolf")).m_damage.m_blunt);
            Assert.Equal(10f, Attack(Spawn<Player>("Boar")).m_damage.m_blunt);
        }

        [Fact]
        public void VikingLib_HoldsTheProfiles_UnderTheDefinitionsOwnNames()
        {
            Load();
            Assert.True(EntityDefenseRegistry.TryGet("Skeleton", out var skeleton));
            // Skeleton's four resistances are expected in its defense data, while Troll and
            // Greydwarf_Brute are expected to have no defense entry at all.
            Assert.Equal(4, skeleton.Resistances.Count);
            Assert.Equal(1.5f, skeleton.Resistances[DamageType.Bludgeoning]);
            Assert.False(EntityDefenseRegistry.TryGet("Troll", out _));
            Assert.False(EntityDefenseRegistry.TryGet("Greydwarf_Brute", out _));
            // The bloodless flag, the stagger tuple (poise threshold, duration multiplier, native
            // animation) and the cleave fraction are each looked up under the definition's own
            // name.
            Assert.True(EntityDefenseRegistry.IsBloodless("Spawner_BonePile"));
            Assert.True(CreatureStaggerTable.TryGet("Greydwarf_Elite", out var stagger));
            Assert.Equal((85f, 1f, true), stagger);
            Assert.True(CreatureCleaveTable.TryGet("Draugr_Elite", out float cleave));
            Assert.Equal(0.5f, cleave);
            Assert.False(CreatureCleaveTable.TryGet("Boar", out _));
        }

        [Fact]
        public void PipelineHit_ConvertsLeftoverPhysicalDamage_ForFoesOnly()
        {
            Load();
            var ctx = Hit(Spawn<Humanoid>("Boar"), Spawn<Player>("Player"));
            // The expected 10 bludgeoning plus 5 piercing becomes 15 slashing, and ConvertDamage
            // records this as a trace step whose reason names "Boar Slashing Strike".
            Assert.Equal((0f, 15f, 0f), (ctx.GetDamage(DamageType.Bludgeoning), ctx.GetDamage(DamageType.Slashing), ctx.GetDamage(DamageType.Piercing)));
            Assert.Contains(ctx.Trace.Steps, step => step.Contains("Boar Slashing Strike"));
            // A Player attacker is skipped, so its 10 bludgeoning stays as it is.
            Assert.Equal(10f, Hit(Spawn<Player>("Boar"), Spawn<Humanoid>("Wolf")).GetDamage(DamageType.Bludgeoning));
        }

        [Fact]
        public void Afflictions_BleedOnlyWhenEnabled_OthersAlways_NoneOnCancelledOrPreviewHits()
        {
            // Registered before Load and expected to be picked up. No chance is given, yet the
            // single hit below must apply it, so an affliction without a chance is treated as
            // certain.
            FoeRegistry.Register(new FoeDefinition("Test_Stinger").AddOnHitAffliction("SE_Poison", 3f, 2f));
            Load();
            var serpent = Spawn<Humanoid>("Serpent");
            var player = Spawn<Player>("Player");
            // Twenty Serpent hits, with EnableMonsterBleed at its default of false, must add no
            // bleed.
            for (int i = 0; i < 20; i++) Hit(serpent, player);
            Assert.Equal(0, Statuses(player, "SE_Bleed"));

            var ctx = Hit(Spawn<Humanoid>("Test_Stinger"), player);
            Assert.Equal(1, Statuses(player, "SE_Poison"));
            Assert.Contains(ctx.Trace.Steps, step => step.Contains("Test_Stinger inflicted SE_Poison"));
            // Cancelled hits and preview hits must add nothing, so the poison count stays at 1.
            Hit(Spawn<Humanoid>("Test_Stinger"), player, cancelled: true);
            Hit(Spawn<Humanoid>("Test_Stinger"), player, preview: true);
            Assert.Equal(1, Statuses(player, "SE_Poison"));

            // A second plug-in loads over a file that turns bleed on; the range of 1 to 20 allows
            // for a per-hit chance but demands at least one bleed.
            Load("[2 - Features]\nEnableMonsterBleed = true");
            for (int i = 0; i < 20; i++) Hit(serpent, player);
            Assert.InRange(Statuses(player, "SE_Bleed"), 1, 20);
        }

        [Fact]
        public void Afflictions_RollTheirChance_OnEachHit()
        {
            FoeRegistry.Register(new FoeDefinition("Test_Biter").AddOnHitAffliction("SE_Slow", 1f, 1f, 0.25f));
            Load();
            var biter = Spawn<Humanoid>("Test_Biter");
            var player = Spawn<Player>("Player");
            for (int i = 0; i < 1000; i++) Hit(biter, player);
            // With chance 0.25 over 1000 hits the mean is 250 and the standard deviation is about
            // 13.7 (the square root of 1000 × 0.25 × 0.75). The band of 170 to 330 therefore spans
            // about 5.8 deviations on each side.
            Assert.InRange(Statuses(player, "SE_Slow"), 170, 330);
        }

        [Fact]
        public void Registry_FindsCloneNamesCasingAndAliases_AndReplacesOnReRegister()
        {
            // A null registration must be ignored without throwing.
            FoeRegistry.Register(null);
            FoeRegistry.Register(new FoeDefinition(" Test_Ghoul ").SetBaseHealth(5f));
            // Names are trimmed and compared without regard to case, so "TEST_GHOUL" replaces "
            // Test_Ghoul " and its health of 7 wins.
            FoeRegistry.Register(new FoeDefinition("TEST_GHOUL").SetBaseHealth(7f));
            Assert.True(FoeRegistry.TryGet("test_ghoul(Clone)", out var ghoul));
            Assert.Equal(7f, ghoul.OverrideBaseHealth);
            // SeaSerpent is an alias that resolves to the profile named Serpent.
            Assert.True(FoeRegistry.TryGet("SeaSerpent(Clone)", out var serpent));
            Assert.Equal("Serpent", serpent.PrefabName);
            Assert.False(FoeRegistry.TryGet(" ", out _));
            Assert.False(FoeRegistry.TryGet("Nobody", out _));
        }

        [Fact]
        public void CleanPrefabName_FallsBackFromTheGameObjectToTheGameName()
        {
            // The clone suffix is dropped in any casing, together with the trailing number.
            Assert.Equal("Wolf", FoeRegistry.GetCleanPrefabName(Spawn<Humanoid>("Wolf(clone) 2")));
            var unnamed = Spawn<Humanoid>("");
            // When the GameObject name is empty, the game name m_name is cleaned instead.
            unnamed.m_name = "Troll(Clone)";
            Assert.Equal("Troll", FoeRegistry.GetCleanPrefabName(unnamed));
            // A character with no usable name, or a null character, gives an empty string instead
            // of throwing.
            Assert.Equal("", FoeRegistry.GetCleanPrefabName(new Humanoid()));
            Assert.Equal("", FoeRegistry.GetCleanPrefabName(null));
        }

        [Fact]
        public void FoeInfo_PrintsAProfile_TheUsage_OrThatNoneIsRegistered()
        {
            Load();
            var foeinfo = CommandManager.Instance.CustomCommands.Last(c => c.Name == "foeinfo");
            // A lowercase clone name must still find Boar; the checks expect health 13, Slashing,
            // Piercing x1.25, poise 18, no cleave and a bleed of value 4 for 4 seconds at 25
            // percent.
            string boar = Capture(() => foeinfo.Run(new[] { "boar(Clone)" }));
            Assert.Contains("'Boar'", boar);
            Assert.Contains("Base health: 13", boar);
            Assert.Contains("Physical damage type: Slashing", boar);
            Assert.Contains("Piercing x1.25", boar);
            Assert.Contains("Poise threshold: 18", boar);
            Assert.Contains("Cleave: not set", boar);
            Assert.Contains("SE_Bleed, value 4, duration 4.0s, chance 25%", boar);
            // Alias lookup also works here, and Serpent is expected to have no base-health
            // override.
            Assert.Contains("Base health: not set", Capture(() => foeinfo.Run(new[] { "SeaSerpent" })));
            Assert.Contains("Usage: foeinfo <prefab>", Capture(() => foeinfo.Run(new string[0])));
            Assert.Contains("No foe profile is registered for 'Nobody'", Capture(() => foeinfo.Run(new[] { "Nobody" })));
        }

        [Fact]
        public void ConfigSync_IsLogged()
        {
            Load();
            // The logger writes to standard output, so raising the sync event directly lets
            // Capture see the plug-in's log line.
            Assert.Contains("Server configuration synchronized successfully.", Capture(SynchronizationManager.RaiseConfigurationSynchronized));
        }

        [Fact]
        public void OnDestroy_RemovesThePatches()
        {
            // Destroying the only loaded plug-in must remove every patch, after which Boar spawns
            // with its plain 10 health.
            UnityEngine.Object.Destroy(Load());
            Assert.False(Harmony.HasAnyPatches(VikingFoesPlugin.ModGuid));
            Assert.Equal(10f, Spawn<Humanoid>("Boar").GetMaxHealthBase());
        }

        [Fact]
        public void FoeDefinition_ChecksNames_ClampsOverwritesAndCopiesDefenseData()
        {
            // Blank prefab names and blank effect names are rejected at construction.
            Assert.Throws<ArgumentException>(() => new FoeDefinition(" "));
            Assert.Throws<ArgumentException>(() => new FoeStatusAffliction("", 1f, 1f));
            // Each setter is called twice to show overwriting and clamping. The later fire
            // resistance of 0.5 wins, and cleave 1.5 clamps to 1. A poise call with only a
            // threshold resets the multiplier to 1 and native animation to true. Chances 2 and -1
            // clamp to 1 and 0.
            var foe = new FoeDefinition(" Test ")
                .SetResistance(DamageType.Fire, 1.5f).SetResistance(DamageType.Fire, 0.5f)
                .SetCleave(1.5f)
                .SetPoiseThreshold(10f, 2f, false).SetPoiseThreshold(20f)
                .AddOnHitAffliction("SE_Bleed", 1f, 1f, 2f).AddOnHitAffliction("SE_Bleed", 1f, 1f, -1f);
            Assert.Equal("Test", foe.PrefabName);
            Assert.Equal(0.5f, foe.Resistances[DamageType.Fire]);
            Assert.Equal(1f, foe.Cleave);
            Assert.Equal(0f, foe.SetCleave(-0.2f).Cleave);
            Assert.Equal((20f, 1f, true), (foe.PoiseThreshold.Value, foe.StaggerDurationMultiplier, foe.HasNativeAnimation));
            Assert.Equal(new[] { 1f, 0f }, foe.OnHitAfflictions.Select(a => a.Chance));

            foe.PhysicalArmor = 5f;
            var data = foe.ToEntityDefenseData();
            // Changes to the definition after ToEntityDefenseData must not reach the returned
            // data, which keeps only Fire and the armor set before the call.
            foe.SetResistance(DamageType.Frost, 2f);
            Assert.Equal(5f, data.PhysicalArmor);
            Assert.Equal(new[] { DamageType.Fire }, data.Resistances.Keys);
        }
    }
}
