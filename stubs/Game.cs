// Stand-ins for the game's classes: only the members that the plugin and its start call.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Simplified game classes keep skill progress per skill type, player state behind plain flags and
/// fixed values, status effects that ObjectDB indexes by name hash when it wakes, and a localizer
/// with no translations. Skills.RaiseSkill multiplies the value by the skill's increase step and
/// turns points into levels. With a step of 1, raising by 3 from level 0 gives level 2 with 0
/// points left.
/// </summary>
public class Skills : MonoBehaviour
{
    public enum SkillType { None, Run }

    public class SkillDef
    {
        public SkillType m_skill;
        public string m_description;
        public Sprite m_icon;
        public float m_increseStep;
    }

    public List<SkillDef> m_skills = new List<SkillDef>();
    private readonly Dictionary<SkillType, (float level, float points)> m_progress = new();

    /// The game sets its skills up here; the plugin adds its own after it.
    private void Awake()
    {
    }

    public static bool IsSkillValid(SkillType type) => Enum.IsDefined(typeof(SkillType), type);

    public float GetSkillLevel(SkillType type) => m_progress.TryGetValue(type, out var skill) ? skill.level : 0f;

    /// Level n+1 takes n+1 points, up to level 100.
    public void RaiseSkill(SkillType type, float value)
    {
        var definition = m_skills.Find(s => s.m_skill == type);
        if (!IsSkillValid(type) || definition == null) return;
        m_progress.TryGetValue(type, out var skill);
        skill.points += definition.m_increseStep * value;
        while (skill.level < 100f && skill.points >= skill.level + 1f) {
            skill.points -= skill.level + 1f;
            skill.level++;
        }
        m_progress[type] = skill;
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public float m_weight;
    public float m_stamina = 100f;
    public Vector3 m_moveDir;
    public bool m_onGround = true;
    public bool m_dead, m_teleporting, m_intro, m_debugFly, m_swimming, m_attached, m_riding, m_inDodge, m_staggering;
    public Ship m_standingOnShip;

    public Skills GetSkills() => GetComponent<Skills>();

    public void RaiseSkill(Skills.SkillType type, float value) => GetSkills().RaiseSkill(type, value);

    public float GetMaxCarryWeight() => 300f;

    public bool IsEncumbered() => m_weight > GetMaxCarryWeight();
    public Vector3 GetMoveDir() => m_moveDir;
    public bool HaveStamina(float amount) => m_stamina > amount;
    public bool IsDead() => m_dead;
    public bool IsTeleporting() => m_teleporting;
    public bool InIntro() => m_intro;
    public bool IsDebugFlying() => m_debugFly;
    public bool IsOnGround() => m_onGround;
    public bool IsSwimming() => m_swimming;
    public bool IsAttached() => m_attached;
    public bool IsRiding() => m_riding;
    public bool InDodge() => m_inDodge;
    public bool IsStaggering() => m_staggering;
    public Ship GetStandingOnShip() => m_standingOnShip;
}

public class Ship : MonoBehaviour
{
}

public class StatusEffect : UnityEngine.Object
{
    public Sprite m_icon;
}

public static class SEMan
{
    /// ObjectDB indexes its effects by the same hash of their names.
    public static readonly int s_statusEffectEncumbered = "Encumbered".GetHashCode();
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; private set; }

    public List<StatusEffect> m_StatusEffects = new List<StatusEffect> {
        new StatusEffect { name = "Encumbered", m_icon = new Sprite { name = "EncumberedIcon" } }
    };
    private readonly Dictionary<int, StatusEffect> m_effectsByHash = new Dictionary<int, StatusEffect>();

    private void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    private void UpdateRegisters()
    {
        m_effectsByHash.Clear();
        foreach (var effect in m_StatusEffects) m_effectsByHash[effect.name.GetHashCode()] = effect;
    }

    public StatusEffect GetStatusEffect(int nameHash) => m_effectsByHash.TryGetValue(nameHash, out var effect) ? effect : null;
}

public class Localization
{
    /// The game sets its texts up in English when it starts.
    public static Localization instance { get; } = new Localization();

    private string m_language;
    private Dictionary<string, string> m_translations;

    private Localization() => SetLanguage("English");

    public string GetSelectedLanguage() => m_language;

    /// What the settings screen does when the player picks a language.
    public void SetLanguage(string language)
    {
        m_language = language;
        SetupLanguage(language);
    }

    /// The game loads the language's own words here; the stand-in has none.
    private void SetupLanguage(string language) => m_translations = new Dictionary<string, string>();

    public string Localize(string text)
        => text.StartsWith("$") && m_translations.TryGetValue(text.Substring(1), out var word) ? word : text;
}
