/*
 * Adds a custom skill that grows while the local player walks overencumbered and raises that
 * player's maximum carry weight by 2 per level. Harmony patches do the setup: they register the
 * skill definition, mark its id valid, add its translated name and description, and borrow the
 * encumbered status icon. Each physics tick, FixedUpdate reads the player's horizontal rigidbody
 * position and filters out ticks where the player is not walking forward under load. It passes
 * each movement delta to WalkingProgress, whose returned credit is sent to RaiseSkill.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace OverweightSkill
{
    [BepInPlugin(Guid, "OverweightSkill", Version)]
    public sealed class Plugin : BaseUnityPlugin
    {
        private const string Guid = "fr.example.overweightskill";
        private const string Version = "1.0.2";
        /// <summary>
        /// Custom skill id; its integer value also forms NameKey.
        /// </summary>
        private const Skills.SkillType Overweight = (Skills.SkillType)476197535;

        [HarmonyPatch(typeof(ObjectDB), "UpdateRegisters")]
        static class LoadEncumberedIcon
        {
            /// <summary>
            /// Retries the icon whenever the object registers update, so it is set once the
            /// database holds the encumbered effect.
            /// </summary>
            static void Postfix(ObjectDB __instance) => SetEncumberedIcon(__instance);
        }

        [HarmonyPatch(typeof(Skills), "Awake")]
        static class RegisterSkill
        {
            static void Postfix(Skills __instance)
            {
                // Skills may wake before the icon is set, so the icon is fetched here as a
                // fallback.
                if (!SkillDefinition.m_icon) SetEncumberedIcon(ObjectDB.instance);
                __instance.m_skills.Add(SkillDefinition);
            }
        }

        [HarmonyPatch(typeof(Skills), nameof(Skills.IsSkillValid))]
        static class ValidateSkill
        {
            /// <summary>
            /// Keeps the original answer and also accepts the custom id, so skill calls for it are
            /// treated as valid.
            /// </summary>
            static void Postfix(Skills.SkillType __0, ref bool __result) => __result = __result || __0 == Overweight;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.GetMaxCarryWeight))]
        static class IncreaseCapacity
        {
            static void Postfix(Player __instance, ref float __result)
            {
                // Only the local player gets the bonus; other players' capacity is unchanged.
                if (__instance != Player.m_localPlayer) return;
                var skills = __instance.GetSkills();
                // For example, level 12.5 adds 25 to the result.
                if (skills) __result += WalkingProgress.CarryBonus(skills.GetSkillLevel(Overweight));
            }
        }

        private const string DescriptionKey = "overweightskill_description";
        private static readonly string NameKey = "skill_" + ((int)Overweight).ToString(CultureInfo.InvariantCulture);

        private static readonly Skills.SkillDef SkillDefinition = new Skills.SkillDef {
            m_skill = Overweight, m_description = "$" + DescriptionKey, m_increseStep = 1f
        };

        [HarmonyPatch(typeof(Localization), "SetupLanguage")]
        static class LocalizeSkill
        {
            static void Postfix(string __0, Dictionary<string, string> ___m_translations)
                => SetTranslations(__0, ___m_translations);
        }

        static void SetTranslations(string language, Dictionary<string, string> words)
        {
            // Only the exact name "French" gets French text; any other language falls back to
            // English.
            bool french = language == "French";
            words[NameKey] = french ? "Surcharge" : "Overweight";
            words[DescriptionKey] = french
                ? "Marchez en étant surchargé pour progresser. Chaque niveau ajoute 2 à votre capacité de portage."
                : "Walk while overencumbered to gain experience. Each level adds 2 to your carrying capacity.";
        }

        private readonly WalkingProgress progress = new WalkingProgress();
        private Harmony harmony;
        private Player trackedPlayer;
        private Rigidbody body;
        private Vector2 previousPosition;
        private bool hasPreviousPosition;
        private bool wasWalkingOverweight;

        private void Awake()
        {
            // Uses the plugin guid as the Harmony id, so UnpatchSelf in OnDestroy removes only
            // these patches.
            harmony = new Harmony(Guid);
            harmony.PatchAll(typeof(Plugin).Assembly);
            Logger.LogInfo(
                $"OverweightSkill {Info.Metadata.Version} loaded ({Info.Metadata.GUID}).");
        }

        private void Start()
        {
            // Covers a language already set up before the SetupLanguage patch existed.
            var localization = Localization.instance;
            SetTranslations(localization.GetSelectedLanguage(),
                AccessTools.FieldRefAccess<Localization, Dictionary<string, string>>(
                    localization, "m_translations"));
        }

        private void OnDestroy() => harmony?.UnpatchSelf();

        private static void SetEncumberedIcon(ObjectDB database)
        {
            if (!database) return;
            // If the effect or its icon is missing, the icon stays unset and later calls try
            // again.
            var effect = database.GetStatusEffect(SEMan.s_statusEffectEncumbered);
            if (effect) SkillDefinition.m_icon = effect.m_icon;
        }

        private void FixedUpdate()
        {
            var player = Player.m_localPlayer;
            // Compares references, so a new player object or a lost one restarts tracking from
            // scratch.
            if (!ReferenceEquals(player, trackedPlayer)) {
                trackedPlayer = player;
                body = player ? player.GetComponent<Rigidbody>() : null;
                ResetTracking();
            }
            // A null body also covers a null player, so the player calls after it are never
            // reached then.
            if (!body || player.IsDead() || player.IsTeleporting() || player.InIntro() || player.IsDebugFlying()) {
                ResetTracking(); return;
            }

            var current = body.position;
            // Only horizontal movement counts; height changes are ignored.
            var position = new Vector2(current.x, current.z);
            var delta = position - previousPosition;
            var move = player.GetMoveDir();
            var direction = new Vector2(move.x, move.z);
            bool canWalk = direction.sqrMagnitude > 0.01f
                && player.IsOnGround() && !player.IsSwimming() && !player.IsAttached()
                && !player.IsRiding() && !player.InDodge() && !player.IsStaggering()
                && !player.GetStandingOnShip() && player.HaveStamina(0f) && player.IsEncumbered();

            if (hasPreviousPosition) {
                float distance = delta.magnitude;
                float interval = Time.fixedDeltaTime;
                // More than 15 units per second is treated as a jump in position and clears the
                // window, while less than 0.1 units per second is not recorded.
                if (distance > 15f * interval) progress.Reset();
                else if (distance >= 0.1f * interval) {
                    // Forward means the actual movement is within 60 degrees of the input
                    // direction, since cos 60° is 0.5.
                    bool forward = Vector2.Dot(delta, direction) >= 0.5f * distance * direction.magnitude;
                    double gain = progress.Record(
                        delta.x, delta.y, canWalk && wasWalkingOverweight && forward);
                    if (gain > 0.0) player.RaiseSkill(Overweight, (float)gain);
                }
            }
            previousPosition = position;
            hasPreviousPosition = true;
            wasWalkingOverweight = canWalk;
        }

        private void ResetTracking()
        {
            // Clears the window only when a position had been recorded.
            if (hasPreviousPosition) progress.Reset();
            hasPreviousPosition = false;
            wasWalkingOverweight = false;
        }
    }
}
