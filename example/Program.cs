// The start: does the game's and the BepInEx loader's part, and no more.
// dotnet run --project example -- LANGUAGE WEIGHT X,Z,SECONDS [X,Z,SECONDS...]
using System;
using System.Globalization;
using System.Linq;
using OverweightSkill;
using UnityEngine;

// A walking speed of 4 units a second.
var step = 4f * Time.fixedDeltaTime;
// Drives the plugin as the engine would: it gets Start once, then one FixedUpdate message per
// physics tick while the player's body is moved by hand along each X,Z,SECONDS argument.
// Afterwards it prints each skill's localized name, description, level and icon, and the carry
// weight before and after OnDestroy. Numbers parse with the invariant culture, so "1.5" works
// under any locale.
float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

var game = Localization.instance;
var plugin = new GameObject().AddComponent<Plugin>();
plugin.gameObject.SendMessage("Start");
new GameObject().AddComponent<ObjectDB>();
game.SetLanguage(args[0]);

var playerObject = new GameObject();
var body = playerObject.AddComponent<Rigidbody>();
var skills = playerObject.AddComponent<Skills>();
var player = playerObject.AddComponent<Player>();
Player.m_localPlayer = player;
player.m_weight = Number(args[1]);

foreach (var move in args.Skip(2).Select(m => m.Split(',').Select(Number).ToArray())) {
    player.m_moveDir = new Vector3(move[0], 0f, move[1]);
    // Each move lasts its seconds rounded to whole ticks: 1.5 seconds gives 75 ticks, each moving
    // X and Z times 0.08 units.
    for (int tick = 0; tick < (int)Math.Round(move[2] / Time.fixedDeltaTime); tick++) {
        body.position = new Vector3(body.position.x + move[0] * step, 0f, body.position.z + move[1] * step);
        plugin.gameObject.SendMessage("FixedUpdate");
    }
}

foreach (var skill in skills.m_skills) {
    Console.WriteLine($"{game.Localize("$skill_" + skill.m_skill.ToString().ToLowerInvariant())}: "
        + $"{game.Localize(skill.m_description)} Level {skills.GetSkillLevel(skill.m_skill)}, icon {skill.m_icon?.name}");
}
Console.WriteLine($"Max carry weight: {player.GetMaxCarryWeight()}");
// The carry weight is printed again after OnDestroy so it can be compared with the line above.
plugin.gameObject.SendMessage("OnDestroy");
Console.WriteLine($"After quitting, max carry weight: {player.GetMaxCarryWeight()}");
