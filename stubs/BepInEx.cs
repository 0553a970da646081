// Stand-in for the BepInEx mod loader: the plug-in attribute, the plug-in base class with its
// config file and logger, and config entries bound from BepInEx/config/<guid>.cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected LogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            // Real BepInEx puts this file under Paths.ConfigPath in the game folder; this stub's
            // path is relative to the current directory.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new LogSource(info.Name);
        }
    }

    public class LogSource
    {
        private readonly string nome;

        public LogSource(string nome) => this.nome = nome;

        public void LogInfo(object data) => Console.WriteLine("[Info   :" + nome + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only changes memory; in BepInEx the setter raises SettingChanged and,
        /// with SaveOnConfigSet on by default, writes the file.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        private readonly string caminho;
        private readonly Dictionary<string, object> entradas = new Dictionary<string, object>();

        public ConfigFile(string caminho) => this.caminho = caminho;

        // The value comes from a "Key = value" line under [section]; a missing key is written
        // there with its description and default value.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string id = section + "\n" + key;
            if (entradas.TryGetValue(id, out object velha)) return (ConfigEntry<T>)velha;
            ConfigEntry<T> entrada = new ConfigEntry<T> { Value = defaultValue };
            entradas[id] = entrada;

            List<string> linhas = File.Exists(caminho) ? new List<string>(File.ReadAllLines(caminho)) : new List<string>();
            string secao = null;
            int fim = -1;
            for (int i = 0; i < linhas.Count; i++)
            {
                string l = linhas[i].Trim();
                if (l.StartsWith("[")) secao = l.Trim('[', ']');
                if (secao != section) continue;
                if (l.Length > 0) fim = i + 1;

                int igual = l.IndexOf('=');
                if (l.StartsWith("#") || igual < 0 || l.Substring(0, igual).Trim() != key) continue;
                entrada.Value = (T)Convert.ChangeType(l.Substring(igual + 1).Trim(), typeof(T), CultureInfo.InvariantCulture);
                return entrada;
            }

            if (fim < 0)
            {
                linhas.Add("[" + section + "]");
                fim = linhas.Count;
            }
            linhas.InsertRange(fim, new[] { "# " + description, key + " = " + Convert.ToString(defaultValue, CultureInfo.InvariantCulture) });
            Directory.CreateDirectory(Path.GetDirectoryName(caminho));
            File.WriteAllLines(caminho, linhas);
            return entrada;
        }
    }
}
