/*
 * Tests the SoloLeveling plug-in against the stub game. One plug-in is created and woken for the
 * whole run, each test makes a fresh local player with Novo, and Pegar reads skills through the
 * private GetSkill. Config values are changed by binding the same Geral keys the plug-in reads.
 * Every test that changes Ligado, Vezes or Game.m_skillGainRate restores the default in a finally
 * block, because the plug-in, its config entries and the gain rate are static state shared by all
 * tests.
 */
using System;
using System.Reflection;
using SoloLeveling;
using Xunit;

// One class, so the tests never run in parallel over the plug-in's static state.
public class PluginTests
{
    private const BindingFlags Privado = BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// Initialized the first time PluginTests is used, before any test body runs, so every test
    /// sees a plug-in whose Awake has already run.
    /// </summary>
    private static readonly Plugin plugin = Carregar();

    // as the mod loader does, once for the whole run: a second Awake would patch twice
    private static Plugin Carregar()
    {
        Plugin p = new Plugin();
        typeof(Plugin).GetMethod("Awake", Privado).Invoke(p, null);
        return p;
    }

    private static Skills Novo()
    {
        // Replaces the static local player, so Skills from an earlier test no longer belong to the
        // local player.
        Player.m_localPlayer = new Player();
        return Player.m_localPlayer.GetSkills();
    }

    private static Skills.Skill Pegar(Skills h, Skills.SkillType t) =>
        (Skills.Skill)typeof(Skills).GetMethod("GetSkill", Privado).Invoke(h, new object[] { t });

    /// <summary>
    /// Bind returns the entry already bound for that key, so setting its Value changes what the
    /// plug-in reads; the default given here matters only if the key was never bound.
    /// </summary>
    private static BepInEx.Configuration.ConfigEntry<T> Geral<T>(string chave, T valor) =>
        plugin.Config.Bind("Geral", chave, valor, "");

    [Fact]
    public void Load_BindsLigadoAndVezes()
    {
        Assert.True(plugin.Ativo());
        // Vezes defaults to 2, and the RaiseSkill expectations below are built on that factor.
        Assert.Equal(2f, plugin.Multiplicador());
    }

    [Fact]
    public void Update_ClearsCapWhileOn_RestoresItWhenOff()
    {
        MethodInfo update = typeof(Plugin).GetMethod("Update", Privado);
        Skills h = Novo();
        // With Ligado on, Update clears the flag on the local player's Skills that Novo just made.
        update.Invoke(plugin, null);
        Assert.False(h.m_useSkillCap);
        try
        {
            Geral("Ligado", true).Value = false;
            update.Invoke(plugin, null);
            Assert.True(h.m_useSkillCap);
        }
        finally { Geral("Ligado", true).Value = true; }
    }

    [Fact]
    public void RaiseSkill_MultipliesAndSpreadsOnceToEveryOtherSkill()
    {
        Skills h = Novo();
        // 1 step x 0.25 x gain rate 1 x 2 = 0.5 into Swords. The loop expects the same 0.5 in
        // every other skill, so the spread is neither multiplied again nor repeated. Level 1 costs
        // 1^1.5 x 0.5 + 0.5 = 1, so nothing levels up.
        h.RaiseSkill(Skills.SkillType.Swords, 0.25f);
        foreach (Skills.SkillType t in Enum.GetValues<Skills.SkillType>())
        {
            if (t == Skills.SkillType.None || t == Skills.SkillType.All) continue;
            Assert.Equal(0f, Pegar(h, t).m_level);
            Assert.Equal(0.5f, Pegar(h, t).m_accumulator);
        }
    }

    [Fact]
    public void Raise_LevelsPastTheCapAtTheFlooredCostAndDropsTheSurplus()
    {
        Skills h = Novo();
        Skills.Skill s = Pegar(h, Skills.SkillType.Swords);
        s.m_info.m_increseStep = 0.5f;
        s.m_level = 100.5f;
        s.m_accumulator = 505f;
        Game.m_skillGainRate = 2f;
        try
        {
            // 0.5 x (1 x 2) x 2 = 2 a use; level 101 costs 101^1.5 x 0.5 + 0.5 = 508.02
            h.RaiseSkill(Skills.SkillType.Swords, 1f);
            // 505 + 2 = 507, short of 508.02, so the level holds. Novo never ran Update, so
            // m_useSkillCap is still true, yet the gain still counts.
            Assert.Equal(100.5f, s.m_level);
            Assert.Equal(507f, s.m_accumulator);
            h.RaiseSkill(Skills.SkillType.Swords, 1f);
            // 507 + 2 = 509 reaches 508.02, so the level goes a whole step past 100, and the
            // surplus 0.98 is dropped rather than carried.
            Assert.Equal(101.5f, s.m_level);
            Assert.Equal(0f, s.m_accumulator);
        }
        finally { Game.m_skillGainRate = 1f; }
    }

    [Fact]
    public void GetSkillFactor_HasNoUpperClamp()
    {
        Skills h = Novo();
        Pegar(h, Skills.SkillType.Swords).m_level = 150f;
        // 150 / 100 stays 1.5 instead of being clamped to 1. None has no skill, so its level and
        // factor are 0.
        Assert.Equal(1.5f, h.GetSkillFactor(Skills.SkillType.Swords));
        Assert.Equal(0f, h.GetSkillFactor(Skills.SkillType.None));
    }

    [Theory]
    [InlineData(0, 1f)]
    [InlineData(9, 5f)]
    public void Multiplicador_KeepsVezesInOneToFive(int vezes, float esperado)
    {
        try
        {
            Geral("Vezes", 2).Value = vezes;
            // Vezes 0 is raised to 1 and 9 is lowered to 5.
            Assert.Equal(esperado, plugin.Multiplicador());
        }
        finally { Geral("Vezes", 2).Value = 2; }
    }

    // another player's skills, or any skills with Ligado off, keep the game's own rules
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void GameRulesStay_ForAnotherPlayerOrWhenOff(bool outroJogador)
    {
        Skills local = Novo();
        // With outroJogador the plug-in stays on, but these Skills belong to a new Player that is
        // not m_localPlayer; otherwise they are the local player's, with Ligado off.
        Skills h = outroJogador ? new Player().GetSkills() : local;
        try
        {
            Geral("Ligado", true).Value = outroJogador;
            h.RaiseSkill(Skills.SkillType.Swords, 0.5f);
            // 1 x 0.5 x 1 = 0.5: no multiplier is applied, and Knives stays at 0, so nothing
            // spreads.
            Assert.Equal(0.5f, Pegar(h, Skills.SkillType.Swords).m_accumulator);
            Assert.Equal(0f, Pegar(h, Skills.SkillType.Knives).m_accumulator);
            Assert.True(h.m_useSkillCap);

            Pegar(h, Skills.SkillType.Swords).m_level = 150f;
            // Under the game's rules the factor is clamped back to 1.
            Assert.Equal(1f, h.GetSkillFactor(Skills.SkillType.Swords));
            if (outroJogador) return;
            // the game's Raise lets no level pass 100
            Pegar(h, Skills.SkillType.Swords).m_level = 100f;
            h.m_useSkillCap = false;
            // 1000 far exceeds the cost of level 101, but the Min in the stub's Raise holds the
            // level at 100 even with the flag off.
            h.RaiseSkill(Skills.SkillType.Swords, 1000f);
            Assert.Equal(100f, Pegar(h, Skills.SkillType.Swords).m_level);
        }
        finally { Geral("Ligado", true).Value = true; }
    }
}
