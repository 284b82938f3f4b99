// Stand-in for the game's mod loader (namespaces spaar.ModLoader and spaar.ModLoader.UI), written
// from what the mod calls: the mod base class, single instances, settings kept in a text file,
// key bindings, the console, the game's events, window IDs and the GUI skin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace spaar.ModLoader
{
    /// <summary>
    /// A mod: the host driver loads it by calling OnLoad and unloads it by OnUnload.
    /// </summary>
    public abstract class Mod
    {
        public abstract string Author { get; }
        public abstract string DisplayName { get; }
        public abstract string Name { get; }
        public abstract Version Version { get; }
        public abstract void OnLoad();
        public abstract void OnUnload();
        public virtual bool CanBeUnloaded { get { return false; } }
    }

    public class SingleInstance<T> : MonoBehaviour where T : MonoBehaviour
    {
        public virtual string Name { get { return typeof(T).Name; } }

        /// <summary>
        /// The live T; when there is none, one is made on a new GameObject named Name, but only for
        /// a mod's class: the game's own classes are never made this way.
        /// </summary>
        public static T Instance
        {
            get
            {
                T instance = FindObjectOfType<T>();
                if (instance == null && typeof(T).Assembly != typeof(SingleInstance<T>).Assembly)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    instance = go.AddComponent<T>();
                    go.name = (instance as SingleInstance<T>)?.Name ?? go.name;
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Settings by key, in &lt;dataPath&gt;/Config.txt: read at first use, written by Save.
    /// </summary>
    public static class Configuration
    {
        private static Dictionary<string, string> values;

        private static string FilePath { get { return Path.Combine(Application.dataPath, "Config.txt"); } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int equals = line.IndexOf('=');
                            if (equals > 0) values[line.Substring(0, equals)] = line.Substring(equals + 1);
                        }
                    }
                }
                return values;
            }
        }

        public static bool GetBool(string key, bool defaultValue)
        {
            return Values.TryGetValue(key, out string value) ? bool.Parse(value) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out string value) ? float.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out string value) ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetBool(string key, bool value) { Values[key] = value.ToString(); }
        public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", CultureInfo.InvariantCulture); }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(pair => pair.Key + "=" + pair.Value));
        }

        /// <summary>
        /// Forgets what was read, as a new process would.
        /// </summary>
        internal static void Reset()
        {
            values = null;
        }
    }

    /// <summary>
    /// A shortcut: Trigger went down this frame while Modifier, unless None, is held.
    /// </summary>
    public class Key
    {
        public Key(KeyCode modifier, KeyCode trigger)
        {
            Modifier = modifier;
            Trigger = trigger;
        }

        public KeyCode Modifier { get; internal set; }
        public KeyCode Trigger { get; internal set; }

        public bool Pressed()
        {
            return Input.GetKeyDown(Trigger) && (Modifier == KeyCode.None || Input.GetKey(Modifier));
        }
    }

    public static class Keybindings
    {
        internal static readonly Dictionary<string, Key> bindings = new Dictionary<string, Key>();

        /// <summary>
        /// The binding registered under the name: the default, unless the player rebound it.
        /// </summary>
        public static Key AddKeybinding(string name, Key defaultKey)
        {
            if (!bindings.ContainsKey(name)) bindings[name] = defaultKey;
            return bindings[name];
        }
    }

    public static class ModConsole
    {
        public static void AddMessage(LogType type, string message, string details)
        {
            Engine.Log(type, string.IsNullOrEmpty(details) ? message : message + "\n" + details);
        }
    }

    public static class Game
    {
        internal static readonly List<Transform> placedBlocks = new List<Transform>();

        public static global::AddPiece AddPiece { get { return SingleInstance<global::AddPiece>.Instance; } }
        public static global::MachineObjectTracker MachineObjectTracker { get { return SingleInstance<global::MachineObjectTracker>.Instance; } }

        public static event Action<Transform> OnBlockPlaced;
        public static event Action<bool> OnSimulationToggle;

        /// <summary>
        /// Every block that got into the machine last frame is announced at the start of this one.
        /// </summary>
        internal static void AnnouncePlacedBlocks()
        {
            List<Transform> blocks = placedBlocks.ToList();
            placedBlocks.Clear();
            foreach (Transform block in blocks) OnBlockPlaced?.Invoke(block);
        }

        internal static void RaiseSimulationToggle(bool simulating)
        {
            OnSimulationToggle?.Invoke(simulating);
        }

        internal static void Reset()
        {
            placedBlocks.Clear();
            OnBlockPlaced = null;
            OnSimulationToggle = null;
        }
    }

    public static class Util
    {
        private static int lastWindowID = 1000;

        public static int GetWindowID()
        {
            return ++lastWindowID;
        }
    }
}

namespace spaar.ModLoader.UI
{
    public static class ModGUI
    {
        public static GUISkin Skin { get; } = new GUISkin();
    }
}
