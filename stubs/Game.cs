// Stand-in for the game's own assembly: the local player, its skills and the game's plain rules
// for gaining experience: no level past 100, no gain at all at 100 while m_useSkillCap is set,
// and the skill factor clamped to 0..1.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class Game
{
    public static float m_skillGainRate = 1f;
}

public class Player
{
    public static Player m_localPlayer;

    private readonly Skills m_skills = new Skills();

    public Skills GetSkills() => m_skills;
}

public class Skills
{
    public enum SkillType { None = 0, Swords, Knives, Clubs, Bows, Run, Jump, All = 999 }

    public class SkillDef
    {
        public float m_increseStep = 1f;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Raise(float factor)
        {
            m_accumulator += m_info.m_increseStep * factor * Game.m_skillGainRate;
            if (m_accumulator < MathF.Pow(MathF.Floor(m_level + 1f), 1.5f) * 0.5f + 0.5f) return false;
            m_level = MathF.Min(m_level + 1f, 100f);
            m_accumulator = 0f;
            return true;
        }
    }

    public bool m_useSkillCap = true;

    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        Skill s = GetSkill(skillType);
        if (s == null || (m_useSkillCap && s.m_level >= 100f)) return;
        s.Raise(factor);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetSkillFactor(SkillType skillType) => Math.Clamp(GetSkillLevel(skillType) / 100f, 0f, 1f);

    public float GetSkillLevel(SkillType skillType) => GetSkill(skillType)?.m_level ?? 0f;

    private Skill GetSkill(SkillType skillType)
    {
        if (skillType == SkillType.None || skillType == SkillType.All) return null;
        if (!m_skillData.TryGetValue(skillType, out Skill s))
            m_skillData[skillType] = s = new Skill { m_info = new SkillDef() };
        return s;
    }
}
