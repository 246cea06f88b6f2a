/*
 * Implements a console command that takes a creature name, looks up its foe profile through
 * FoeRegistry and prints each field on its own line. Where the profile leaves a field empty it
 * writes "not set" or "none", and it changes nothing in the profile.
 */
using System.Linq;
using Jotunn.Entities;
using VikingFoes.Registries;

namespace VikingFoes.Commands
{
    /// <summary>
    /// "foeinfo &lt;prefab&gt;" prints the profile FoeRegistry holds for a creature. The name goes
    /// through FoeRegistry.TryGet, so clone names, any casing and aliases work.
    /// </summary>
    public class FoeInfoConsoleCommand : ConsoleCommand
    {
        public override string Name => "foeinfo";

        public override string Help => "foeinfo <prefab> - shows the VikingFoes profile of a creature, e.g. foeinfo Boar";

        public override void Run(string[] args)
        {
            // Only the first argument is used as the name; with no arguments the usage text is
            // printed and no lookup happens.
            if (args == null || args.Length == 0)
            {
                Print($"Usage: {Help}");
                return;
            }

            if (!FoeRegistry.TryGet(args[0], out var foe))
            {
                Print($"[VikingFoes] No foe profile is registered for '{args[0]}'.");
                return;
            }

            Print($"[VikingFoes] Foe profile for '{foe.PrefabName}':");
            Print($"  Base health: {(foe.OverrideBaseHealth.HasValue ? foe.OverrideBaseHealth.Value.ToString() : "not set (vanilla)")}");
            Print($"  Physical damage type: {(foe.PhysicalDamageOverride.HasValue ? foe.PhysicalDamageOverride.Value.ToString() : "not set (vanilla)")}");
            // Each resistance prints as its type and multiplier, so a 1.25 piercing entry reads
            // "Piercing x1.25".
            Print($"  Resistances: {(foe.Resistances.Count > 0 ? string.Join(", ", foe.Resistances.Select(r => $"{r.Key} x{r.Value}")) : "none")}");
            Print(foe.PoiseThreshold.HasValue
                ? $"  Poise threshold: {foe.PoiseThreshold.Value}, stagger duration x{foe.StaggerDurationMultiplier}, native animation: {foe.HasNativeAnimation}"
                : "  Poise threshold: not set");
            // Cleave is held as a fraction and shown as a whole percent, so 0.5 prints as "50%".
            Print($"  Cleave: {(foe.Cleave.HasValue ? $"{foe.Cleave.Value * 100f:F0}%" : "not set")}");

            if (foe.OnHitAfflictions.Count == 0) Print("  On-hit afflictions: none");
            foreach (var affliction in foe.OnHitAfflictions)
            {
                // Chance is also a fraction, so 0.25 prints as "25%"; duration keeps one decimal,
                // so 4 prints as "4.0s".
                Print($"  On-hit affliction: {affliction.EffectNameOrId}, value {affliction.Value}, duration {affliction.Duration:F1}s, chance {affliction.Chance * 100f:F0}%");
            }
        }

        private static void Print(string text) => Console.instance.Print(text);
    }
}
