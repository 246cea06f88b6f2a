/*
 * BepInEx entry point that wires the mod up in a fixed order in Awake. Config entries are bound
 * first, then the foe registry's defaults are built. Next those definitions are pushed into
 * VikingLib and its pipeline handlers are hooked, and last the assembly's Harmony patches are
 * applied. The console command and the config-sync log hook are added only when Jotunn is loaded.
 * OnDestroy removes the patches registered under the plugin's GUID.
 */
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using VikingFoes.Configuration;
using VikingFoes.Integration;
using VikingFoes.Registries;

namespace VikingFoes
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.vallerex.vikinglib", BepInDependency.DependencyFlags.HardDependency)]
    public class VikingFoesPlugin : BaseUnityPlugin
    {
        public const string ModGuid = "com.vallerex.vikingfoes";
        public const string ModName = "VikingFoes";
        public const string ModVersion = "0.2.0";

        /// <summary>
        /// Set at the start of Awake. Code elsewhere reads it with ?. in case it runs before this
        /// assignment.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;
        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;
            Log.LogInfo($"{ModName} v{ModVersion} initializing...");

            // 1. Load Configurations
            ModConfig.Init(Config);

            // 2. Initialize Registries
            FoeRegistry.Init();

            // 3. Connect VikingLib Integrations
            VikingLibIntegration.Init();

            // 4. Apply Harmony Patches
            _harmony = new Harmony(ModGuid);
            // PatchAll applies every [HarmonyPatch] class in this assembly. It comes after
            // ModConfig.Init because the attack postfix reads config entries without a null check.
            _harmony.PatchAll();

            // 5. Register Commands & Network Sync
            if (Chainloader.PluginInfos.ContainsKey("com.jotunn.jotunn"))
            {
                // Both calls sit behind the Jotunn check. With NoInlining, Jotunn types are only
                // resolved when these methods actually run, so Awake still works when Jotunn is
                // absent.
                RegisterCommands();
                HookJotunnSync();
            }

            Log.LogInfo($"{ModName} v{ModVersion} loaded successfully.");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RegisterCommands()
        {
            // Commands registered via Commands folder classes
            Jotunn.Managers.CommandManager.Instance.AddConsoleCommand(new Commands.FoeInfoConsoleCommand());
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HookJotunnSync()
        {
            // Log when server configuration has been synchronized
            Jotunn.Managers.SynchronizationManager.OnConfigurationSynchronized += (sender, args) =>
            {
                // The handler only logs. Synced values are read through the same ConfigEntry
                // objects the rest of the mod already uses.
                Log.LogInfo("Server configuration synchronized successfully.");
            };
        }

        private void OnDestroy()
        {
            // Unpatching by ModGuid removes only patches made with this plugin's Harmony ID. The
            // ?. covers a destroy that happens before Awake created the instance.
            _harmony?.UnpatchAll(ModGuid);
        }
    }
}
