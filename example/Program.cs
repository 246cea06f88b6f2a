// Plays the host's part for the plug-in: BepInEx's chain loader, Jotunn's config sync, the game's
// creatures and attacks, and its console, which reads command lines from standard input.
// Run from the repo's root: dotnet run --project example -- Boar Skeleton "Serpent(Clone)" Neck
using System.Linq;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using VikingLib.Combat;
using VikingLib.Combat.Cleave;
using VikingLib.Combat.Defense;
using VikingLib.Combat.Stagger;
using VikingLib.Combat.Traits;
using Out = System.Console;

// BepInEx: Jotunn is loaded, then the plug-in is created, so that its Awake runs.
Chainloader.PluginInfos["com.jotunn.jotunn"] = new BepInEx.PluginInfo();
var plugin = new GameObject("BepInEx_Manager").AddComponent<VikingFoes.VikingFoesPlugin>();

// Jotunn, after joining a server.
SynchronizationManager.RaiseConfigurationSynchronized();

// The game: each creature named on the command line, with vanilla base health 10 and all modifiers Normal.
foreach (string name in args)
{
    var player = new GameObject("Player").AddComponent<Player>();
    var foe = new GameObject(name).AddComponent<Humanoid>();
    foe.m_health = 10f;
    Out.WriteLine($"== {name}");
    Out.WriteLine($"GetMaxHealthBase(): {foe.GetMaxHealthBase()}");
    var modifiers = foe.GetDamageModifiers(null);
    Out.WriteLine("GetDamageModifiers(null): " + string.Join(", ", typeof(HitData.DamageModifiers).GetFields().Select(f => $"{f.Name} {f.GetValue(modifiers)}")));

    var hit = new HitData();
    hit.m_damage.m_blunt = 10f;
    hit.m_damage.m_pierce = 5f;
    new Attack { m_character = foe }.ModifyDamage(hit);
    Out.WriteLine($"Attack of 10 blunt + 5 pierce: blunt {hit.m_damage.m_blunt}, slash {hit.m_damage.m_slash}, pierce {hit.m_damage.m_pierce}");

    var ctx = new DamageContext(foe, player);
    ctx.SetDamage(DamageType.Bludgeoning, 10f);
    ctx.SetDamage(DamageType.Piercing, 5f);
    DamagePipeline.Process(ctx);
    Out.WriteLine("Pipeline hit on the player: " + string.Join(", ", System.Enum.GetValues<DamageType>().Where(t => ctx.GetDamage(t) > 0f).Select(t => $"{t} {ctx.GetDamage(t)}")));
    Out.WriteLine("Player statuses: " + string.Join(", ", DamagePipeline.GetStatuses(player).Select(s => $"{s.Effect} ({s.Value}, {s.Duration}s)")));
    foreach (string step in ctx.Trace.Steps) Out.WriteLine($"  trace: {step}");

    string prefab = Utils.GetPrefabName(foe.gameObject);
    Out.WriteLine("VikingLib defence: " + (EntityDefenseRegistry.TryGet(prefab, out var defense)
        ? $"armour {defense.PhysicalArmor}/{defense.MagicArmor}, " + string.Join(", ", defense.Resistances.Select(r => $"{r.Key} x{r.Value}"))
        : "none"));
    Out.WriteLine($"VikingLib bloodless: {EntityDefenseRegistry.IsBloodless(prefab)}");
    Out.WriteLine("VikingLib stagger: " + (CreatureStaggerTable.TryGet(prefab, out var stagger) ? stagger.ToString() : "none"));
    Out.WriteLine("VikingLib cleave: " + (CreatureCleaveTable.TryGet(prefab, out float cleave) ? cleave.ToString() : "none"));
}

// The game's console: each line goes to the registered command that it names.
string line;
while ((line = Out.ReadLine()) != null)
{
    string[] words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    var command = CommandManager.Instance.CustomCommands.FirstOrDefault(c => c.Name == words[0]);
    if (command == null) Console.instance.Print($"Unknown command: {words[0]}");
    else command.Run(words.Skip(1).ToArray());
}
Object.Destroy(plugin);
