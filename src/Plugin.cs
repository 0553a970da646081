/*
 * Makes each experience gain on the local player's skills count several times, spreads it to every
 * other skill, and removes the level ceiling. Update keeps the skill cap flag off while Ligado is
 * on and restores the value it first saw otherwise. The RaiseSkill prefix multiplies the factor
 * and stores it in shared static fields, and its postfix then raises every other skill type by
 * that stored amount. While enabled, Raise and GetSkillFactor are replaced, so levels keep
 * climbing and the factor grows linearly with level.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SoloLeveling
{
    /*
     * Solo Leveling
     *
     *   Cada vez que uma habilidade do personagem ganha experiência, todas
     *   as outras sobem junto, e a experiência entra multiplicada (2 vezes
     *   por padrão). O nível das habilidades não tem mais teto.
     */
    [BepInPlugin("renrivo.SoloLeveling", "Solo Leveling", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake; the static patches read settings through it and do nothing while it is
        /// null.
        /// </summary>
        public static Plugin Inst;

        // se o jogo está dentro da volta de subir uma habilidade
        public static bool Espalhando;

        // se dá pra mexer no que o jogo mandou subir
        public static bool Aplicar;

        // quanto o jogo mandou subir, já multiplicado
        public static float Quanto;

        private ConfigEntry<bool> Ligado;
        private ConfigEntry<int> Vezes;

        /// <summary>
        /// capOriginal is read on the first frame that a local player with skills exists, so
        /// switching Ligado off later puts back that value.
        /// </summary>
        private bool guardouCap;
        private bool capOriginal;

        /// <summary>
        /// Cached lookup of the non-public GetSkill on Skills, filled on first use in Pegar.
        /// </summary>
        private static MethodInfo pegarSkill;

        // --------------------------- config ---------------------------

        private void Awake()
        {
            Inst = this;

            Ligado = Config.Bind("Geral", "Ligado", true,
                "Cada acao sobe todas as habilidades ao mesmo tempo, com experiencia multiplicada. Sem limite de nivel. So no seu jogo.");
            Vezes = Config.Bind("Geral", "Vezes", 2,
                "Quantas vezes a experiencia entra. O padrao e 2.");

            Harmony harmony = new Harmony("renrivo.SoloLeveling");
            // Applies the three nested patch classes of this assembly.
            harmony.PatchAll(typeof(Plugin).Assembly);

            Logger.LogInfo("Solo Leveling 1.0.0");
        }

        private void Update()
        {
            Player p = Player.m_localPlayer;
            if (p == null) return;

            Skills h = p.GetSkills();
            if (h == null) return;

            if (!guardouCap)
            {
                capOriginal = h.m_useSkillCap;
                guardouCap = true;
            }

            // Re-applied every frame, so changing Ligado at runtime takes effect without
            // restarting.
            if (Ligado.Value) h.m_useSkillCap = false;
            else h.m_useSkillCap = capOriginal;
        }

        public bool Ativo()
        {
            return Ligado.Value;
        }

        // quantas vezes o ganho de experiência acontece — por padrão 2
        public float Multiplicador()
        {
            int n = Vezes.Value;
            // Clamped to 1..5, so a setting of 0 gives 1, 9 gives 5 and 3 stays 3.
            if (n < 1) n = 1;
            if (n > 5) n = 5;
            return n;
        }

        // ------------------------- patches -------------------------

        // em volta do que o jogo faz quando o personagem usa uma habilidade
        [HarmonyPatch(typeof(Skills), "RaiseSkill")]
        private static class AoSubir
        {
            private static void Prefix(Skills __instance, ref float factor)
            {
                // Cleared first, so any early return leaves the postfix with nothing to spread.
                Aplicar = false;

                if (Espalhando) return;     // é a volta que espalha, não mexe
                if (Inst == null || !Inst.Ativo()) return;
                // Only the local player's skills are touched; other characters keep the game's
                // behaviour.
                if (!EhMeu(__instance)) return;

                __instance.m_useSkillCap = false;

                // For example, a factor of 1 with Vezes at 2 becomes 2, which is used for this
                // skill and, through Quanto, for every other skill.
                factor = factor * Inst.Multiplicador();
                Quanto = factor;
                Aplicar = true;
            }

            // sobe todas as outras habilidades no mesmo tanto
            private static void Postfix(Skills __instance, Skills.SkillType skillType)
            {
                if (!Aplicar || Espalhando) return;
                Aplicar = false;

                // The flag makes the prefix and postfix stand aside during the loop, and finally
                // resets it even if a raise throws.
                Espalhando = true;
                try
                {
                    // Walks every enum value, skipping the skill already raised as well as None
                    // and All.
                    Array tipos = Enum.GetValues(typeof(Skills.SkillType));
                    for (int i = 0; i < tipos.Length; i++)
                    {
                        Skills.SkillType t = (Skills.SkillType)tipos.GetValue(i);
                        if (t == skillType) continue;       // essa já subiu
                        if (t == Skills.SkillType.None) continue;
                        if (t == Skills.SkillType.All) continue;

                        Skills.Skill s = Pegar(__instance, t);
                        if (s == null || s.m_info == null) continue;

                        // Goes through the SemTeto prefix, so these gains also use the uncapped
                        // curve and the global gain rate.
                        s.Raise(Quanto);
                    }
                }
                finally
                {
                    Espalhando = false;
                }
            }
        }

        // na hora de somar a experiência na habilidade
        [HarmonyPatch(typeof(Skills.Skill), "Raise")]
        private static class SemTeto
        {
            private static bool Prefix(Skills.Skill __instance, float factor, ref bool __result)
            {
                if (Inst == null || !Inst.Ativo()) return true;
                if (__instance == null || __instance.m_info == null) return true;

                // Gain is step times factor times the global rate, added to what earlier calls
                // left in the accumulator.
                float quanto = __instance.m_info.m_increseStep * factor * Game.m_skillGainRate;
                __instance.m_accumulator += quanto;

                float prox = Proxima(__instance.m_level);
                // Below the threshold the experience only accumulates, and the call reports no
                // level-up.
                if (__instance.m_accumulator < prox)
                {
                    __result = false;
                    return false;
                }

                // Only one level is gained per call, and any excess over the threshold is lost
                // when the accumulator resets to 0.
                __instance.m_level += 1f;
                if (__instance.m_level < 0f) __instance.m_level = 0f;
                __instance.m_accumulator = 0f;

                __result = true;
                // Returning false skips the game's own Raise; __result tells the caller that a
                // level was gained.
                return false;
            }

            private static float Proxima(float nivel)
            {
                // The threshold is based on the next whole level: level 3 gives 4, then 4^1.5 = 8,
                // times 0.5 is 4, plus 0.5 is 4.5. Level 0 needs 1.
                float n = Mathf.Floor(nivel + 1f);
                return Mathf.Pow(n, 1.5f) * 0.5f + 0.5f;
            }
        }

        // o jogo não deixa o nível passar de 100 — tira esse teto
        [HarmonyPatch(typeof(Skills), "GetSkillFactor")]
        private static class SemTrava
        {
            /// <summary>
            /// Replaces the factor with level / 100 without clamping it to 1, so level 150 gives
            /// 1.5; None gives 0 and negative values become 0.
            /// </summary>
            private static bool Prefix(Skills __instance, Skills.SkillType skillType, ref float __result)
            {
                if (Inst == null || !Inst.Ativo()) return true;
                if (!EhMeu(__instance)) return true;

                if (skillType == Skills.SkillType.None)
                {
                    __result = 0f;
                    return false;
                }

                float nivel = __instance.GetSkillLevel(skillType);
                __result = nivel / 100f;
                if (__result < 0f) __result = 0f;

                return false;
            }
        }

        public static bool EhMeu(Skills habilidades)
        {
            Player p = Player.m_localPlayer;
            if (p == null || habilidades == null) return false;
            // Compares by reference against the local player's own Skills object.
            return p.GetSkills() == habilidades;
        }

        private static Skills.Skill Pegar(Skills habilidades, Skills.SkillType tipo)
        {
            if (pegarSkill == null)
                pegarSkill = typeof(Skills).GetMethod("GetSkill",
                    BindingFlags.NonPublic | BindingFlags.Instance);

            // If the method cannot be found, every lookup returns null, so the postfix raises
            // nothing.
            if (pegarSkill == null) return null;
            return (Skills.Skill)pegarSkill.Invoke(habilidades, new object[] { tipo });
        }
    }
}
