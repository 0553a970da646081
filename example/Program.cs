// Host example: does the part of the mod loader (create the plug-in, call Awake), the engine
// (Update once a frame) and the local player, whose actions are read from the arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;

// Loads the plug-in the way a mod loader would and drives it like a frame loop. The one type
// carrying BepInPlugin is created by reflection, which lets the base constructor bind its config
// file. Its private Awake then runs once, and its private Update runs before the arguments and
// again after each one. Each argument either raises one skill of the local player or sets a Geral
// config value, and the end state of every skill is printed.
const BindingFlags privado = BindingFlags.NonPublic | BindingFlags.Instance;
Type tipo = typeof(SoloLeveling.Plugin).Assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
BaseUnityPlugin plugin = (BaseUnityPlugin)Activator.CreateInstance(tipo);
tipo.GetMethod("Awake", privado).Invoke(plugin, null);
MethodInfo update = tipo.GetMethod("Update", privado);

Player.m_localPlayer = new Player();
Skills skills = Player.m_localPlayer.GetSkills();
List<Skills.SkillType> tipos = Enum.GetValues<Skills.SkillType>()
    .Where(t => t != Skills.SkillType.None && t != Skills.SkillType.All).ToList();

update.Invoke(plugin, null);
foreach (string arg in args)
{
    // When no name matches, Find gives default(SkillType), which is None because None = 0, so None
    // here means the argument is not a skill.
    Skills.SkillType skill = tipos.Find(t => t.ToString() == arg);
    string[] par = arg.Split('=', 2);
    if (skill != Skills.SkillType.None) skills.RaiseSkill(skill, 1f);
    else if (par.Length == 2 && bool.TryParse(par[1], out bool sim)) plugin.Config.Bind("Geral", par[0], sim, "").Value = sim;
    else if (par.Length == 2 && int.TryParse(par[1], out int n)) plugin.Config.Bind("Geral", par[0], n, "").Value = n;
    else Console.WriteLine(arg + ": not a skill nor Key=value");
    update.Invoke(plugin, null);
}

MethodInfo pegar = typeof(Skills).GetMethod("GetSkill", privado);
foreach (Skills.SkillType t in tipos)
{
    // GetSkill creates a missing skill on demand, so every listed type prints, at level 0 if it
    // was never raised.
    Skills.Skill s = (Skills.Skill)pegar.Invoke(skills, new object[] { t });
    Console.WriteLine($"{t}: level {s.m_level}, accumulator {s.m_accumulator}, factor {skills.GetSkillFactor(t)}");
}
Console.WriteLine("m_useSkillCap: " + skills.m_useSkillCap);
