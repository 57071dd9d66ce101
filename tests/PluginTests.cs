/*
 * PluginTests loads the plugin onto a host object and drives it the way the game would, by sending
 * Unity messages to that host. LocalPlayer builds a player with a Rigidbody and Skills, facing +X.
 * Walk moves that player's body and then sends FixedUpdate, so the plugin measures each tick's
 * movement. Patches and game statics are shared, so Dispose sends OnDestroy to unload them.
 * WalkingProgressTests call the counter and CarryBonus directly.
 */
using System;
using System.IO;
using System.Linq;
using OverweightSkill;
using UnityEngine;
using Xunit;

/// Patches and the game's statics are shared: these run one at a time, each unloading its plugin.
public sealed class PluginTests : IDisposable
{
    /// <summary>
    /// The skill is an enum value with no name, so the same number also appears in its localization
    /// key.
    /// </summary>
    private const Skills.SkillType Overweight = (Skills.SkillType)476197535;
    private readonly GameObject host = new GameObject();

    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own host, and that host
    /// is unloaded here.
    /// </summary>
    public void Dispose() => host.SendMessage("OnDestroy");

    private void Load() => host.AddComponent<Plugin>();

    private static Player LocalPlayer(float weight)
    {
        var gameObject = new GameObject();
        gameObject.AddComponent<Rigidbody>();
        gameObject.AddComponent<Skills>();
        // Assigning the local player replaces any earlier one, and only the current local player
        // gains capacity.
        var player = Player.m_localPlayer = gameObject.AddComponent<Player>();
        player.m_weight = weight;
        player.m_moveDir = new Vector3(1f, 0f, 0f);
        return player;
    }

    /// Steps of 0.25 keep the sums exact.
    private float Walk(Player player, int ticks, float step = 0.25f)
    {
        var body = player.GetComponent<Rigidbody>();
        for (int tick = 0; tick < ticks; tick++) {
            // The body is moved before FixedUpdate, so a positive step goes along the +X input and
            // a negative step goes against it.
            body.position = new Vector3(body.position.x + step, 0f, 0f);
            host.SendMessage("FixedUpdate");
        }
        return player.GetSkills().GetSkillLevel(Overweight);
    }

    [Fact]
    public void Load_AppliesThePatchesAndLogs()
    {
        var log = new StringWriter();
        Console.SetOut(log);
        Load();
        Assert.Equal("OverweightSkill 1.0.2 loaded (fr.example.overweightskill).", log.ToString().Trim());
        Assert.Equal(5, new HarmonyLib.Harmony("fr.example.overweightskill").GetPatchedMethods().Count());
    }

    [Fact]
    public void Register_AddsTheSkillThatTheGameAccepts()
    {
        Load();
        Assert.Contains(new GameObject().AddComponent<Skills>().m_skills, s => s.m_skill == Overweight);
        Assert.True(Skills.IsSkillValid(Overweight));
        Assert.False(Skills.IsSkillValid((Skills.SkillType)5));
    }

    [Fact]
    public void Icon_IsTheEncumberedEffectsWhicheverAwakesFirst()
    {
        Load();
        var database = new GameObject().AddComponent<ObjectDB>();
        // The added skill is the last entry, and clearing its icon lets the next Skills or
        // ObjectDB to awake supply it.
        var definition = new GameObject().AddComponent<Skills>().m_skills.Last();
        definition.m_icon = null;
        new GameObject().AddComponent<Skills>();
        Assert.Same(database.m_StatusEffects[0].m_icon, definition.m_icon);
        definition.m_icon = null;
        database = new GameObject().AddComponent<ObjectDB>();
        Assert.Same(database.m_StatusEffects[0].m_icon, definition.m_icon);
    }

    [Fact]
    public void Texts_FollowTheLanguageSetUpBeforeOrAfterLoading()
    {
        var game = Localization.instance;
        game.SetLanguage("French");
        Load();
        // Start is sent after loading with French already chosen, and switching to English
        // afterwards changes the texts too.
        host.SendMessage("Start");
        Assert.Equal("Surcharge", game.Localize("$skill_476197535"));
        Assert.StartsWith("Marchez", game.Localize("$overweightskill_description"));
        game.SetLanguage("English");
        Assert.Equal("Overweight", game.Localize("$skill_476197535"));
        Assert.StartsWith("Walk while", game.Localize("$overweightskill_description"));
    }

    [Fact]
    public void Capacity_GainsTwoALevelForTheLocalPlayerAlone()
    {
        Load();
        var other = LocalPlayer(0f);
        var player = LocalPlayer(0f);
        other.RaiseSkill(Overweight, 6f);
        player.RaiseSkill(Overweight, 6f);
        // With a base of 300 and 2 per level, level 6 gives 306, while the earlier player, no
        // longer local, keeps 300.
        Assert.Equal(306f, player.GetMaxCarryWeight());
        Assert.Equal(300f, other.GetMaxCarryWeight());
        player.RaiseSkill(Overweight, 5050f);
        // The bonus stops at level 100, so 300 + 200 = 500.
        Assert.Equal(500f, player.GetMaxCarryWeight());
    }

    [Fact]
    public void Training_StartsOnTheSecondTickOverTheLimit()
    {
        Load();
        var player = LocalPlayer(100f);
        // Twenty quarter steps under the limit already cover five units, so the four-unit minimum
        // is met once the weight rises.
        Walk(player, 20);
        player.m_weight = 1000f;
        Assert.Equal(0f, Walk(player, 4));
        Assert.Equal(1f, Walk(player, 1));
    }

    [Theory]
    [InlineData(100f, 0.25f)]
    [InlineData(1000f, 0f)]
    [InlineData(1000f, -0.25f)]
    public void Training_NoneUnderTheLimitStandingOrAgainstTheInput(float weight, float step)
    {
        Load();
        // This covers being under the weight limit, standing still, and walking against the input
        // direction.
        Assert.Equal(0f, Walk(LocalPlayer(weight), 100, step));
    }

    [Fact]
    public void Training_AJumpOrANewLocalPlayerRestartsTheWindow()
    {
        Load();
        var player = LocalPlayer(1000f);
        Walk(player, 15);
        // A single 20-unit tick counts as a jump, so the next 15 quarter steps total only 3.75
        // units.
        Walk(player, 1, 20f);
        Assert.Equal(0f, Walk(player, 15));
        var next = LocalPlayer(1000f);
        next.GetComponent<Rigidbody>().position = player.GetComponent<Rigidbody>().position;
        // Sixteen quarter steps reach four units, yet the level stays at 0 because the new player
        // starts with an empty window.
        Assert.Equal(0f, Walk(next, 16));
    }

    [Fact]
    public void Unload_RemovesThePatches()
    {
        Load();
        var player = LocalPlayer(0f);
        player.RaiseSkill(Overweight, 1f);
        host.SendMessage("OnDestroy");
        Assert.Equal(300f, player.GetMaxCarryWeight());
        // After unloading, level 1 adds nothing to carry weight and the game rejects the skill.
        Assert.False(Skills.IsSkillValid(Overweight));
    }
}

public sealed class WalkingProgressTests
{
    [Fact]
    public void NothingBeforeFourUnitsOrWhenNotEligible()
    {
        var progress = new WalkingProgress();
        Assert.Equal(0.0, progress.Record(3.5, 0.0, true));
        Assert.Equal(0.0, progress.Record(1.0, 0.0, false));
        // The ineligible step adds no progress, and the eligible step after it returns its whole
        // unit.
        Assert.Equal(1.0, progress.Record(1.0, 0.0, true));
        progress.Reset();
        Assert.Equal(0.0, progress.Record(1.0, 0.0, true));
    }

    [Fact]
    public void DirectnessIsRescaledFromPointSixToOne()
    {
        var progress = new WalkingProgress();
        Assert.Equal(4.0, progress.Record(4.0, 0.0, true));
        // This step covers 5 units of path but ends 3 units from the start, a ratio of 0.6, which
        // rescales to nothing.
        Assert.Equal(0.0, progress.Record(-1.0, 0.0, true));
        // Here the walk ends 4 units out over 6 units of path, and (2/3 − 0.6) / 0.4 gives 1/6.
        Assert.Equal(1.0 / 6.0, progress.Record(1.0, 0.0, true), 9);
    }

    [Fact]
    public void WindowKeepsTheLastTwentyFourUnits()
    {
        var progress = new WalkingProgress();
        for (int step = 0; step < 47; step++) progress.Record(step < 24 ? 1.0 : 0.0, step < 24 ? 0.0 : 1.0, true);
        // Only the last 24 units of the 48 steps stay in the window, all of them along Z, so this
        // step counts in full.
        Assert.Equal(1.0, progress.Record(0.0, 1.0, true));
    }

    [Fact]
    public void CarryBonusIsTwoALevelFromZeroToAHundred()
    {
        Assert.Equal(0f, WalkingProgress.CarryBonus(-1f));
        Assert.Equal(20f, WalkingProgress.CarryBonus(10f));
        // Level −1 clamps to 0 and level 150 clamps to 100.
        Assert.Equal(200f, WalkingProgress.CarryBonus(150f));
    }
}
