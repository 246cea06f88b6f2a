// Stand-in for the game's own types (Valheim's assembly, global namespace), which no registry
// serves: only what the plug-in and the example call. Vanilla values are plain fields, and the
// methods that the plug-in patches are kept from being inlined, so that Harmony's postfixes run.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name = "";
    public float m_health;
    public HitData.DamageModifiers m_damageModifiers;

    public virtual bool IsPlayer() => false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMaxHealthBase() => m_health;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public HitData.DamageModifiers GetDamageModifiers(WeakSpot weakspot = null) => m_damageModifiers;
}

public class Humanoid : Character { }

public class Player : Humanoid
{
    public override bool IsPlayer() => true;
}

public class WeakSpot : MonoBehaviour { }

public class Attack
{
    public Humanoid m_character;

    /// <summary>Called when the attack hits, before the damage is dealt.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyDamage(HitData hitData) { }
}

public class HitData
{
    public DamageTypes m_damage;

    public struct DamageTypes
    {
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
    }

    public enum DamageModifier { Normal, Resistant, Weak, Immune, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }

    /// <summary>The default is Normal for every type.</summary>
    public struct DamageModifiers
    {
        public DamageModifier m_blunt;
        public DamageModifier m_slash;
        public DamageModifier m_pierce;
        public DamageModifier m_chop;
        public DamageModifier m_pickaxe;
        public DamageModifier m_fire;
        public DamageModifier m_frost;
        public DamageModifier m_lightning;
        public DamageModifier m_poison;
        public DamageModifier m_spirit;
    }
}

public static class Utils
{
    /// <summary>An instance's name less the "(Clone)" that spawning adds.</summary>
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int clone = name.IndexOf("(Clone)");
        return clone >= 0 ? name.Substring(0, clone) : name;
    }
}

/// <summary>The in-game console; its lines go to standard output.</summary>
public class Console
{
    public static Console instance { get; } = new Console();

    public void Print(string text) => System.Console.WriteLine(text);
}
