/*
 * Registers the mod with the spaar mod loader. On load it creates the keybinding that opens
 * ImprovedGUI and a persistent PrecisionBuilding singleton hooked to scene changes; on unload it
 * tears these down and saves the configuration.
 */
using System;
using UnityEngine.SceneManagement;
using spaar.ModLoader;
using UnityEngine;

namespace PrecisionBuildingProject2
{
    public class Loader : Mod
    {
        public override string Author {
            get {
                return "Example Author";
            }
        }
        public override string DisplayName {
            get {
                return "精确建造Mod2";
            }
        }
        public override string Name {
            get {
                return "精确建造Mod2";
            }
        }
        public override void OnLoad() {
            // The binding's default key is Return, and ImprovedGUI reads it through its static
            // returnKey when deciding whether to open.
            ImprovedGUI.returnKey = Keybindings.AddKeybinding("PBP2改进版界面设置 默认回车打开", new Key(KeyCode.None, KeyCode.Return));
            // DontDestroyOnLoad keeps the instance alive across scene loads, so the scene-change
            // handler attached next keeps pointing at a live object.
            UnityEngine.Object.DontDestroyOnLoad(precisionBuilding = SingleInstance<PrecisionBuilding>.Instance);
            SceneManager.activeSceneChanged += precisionBuilding.OnSceneWasLoaded;
        }
        private PrecisionBuilding precisionBuilding;
        public override void OnUnload() {
            // Undoes OnLoad: the handlers are detached before the object is destroyed so neither the
            // scene event nor a placed block reaches a destroyed component. Settings are then saved.
            if (precisionBuilding != null) {
                precisionBuilding.OnDestroyDoesNotWork();
                SceneManager.activeSceneChanged -= precisionBuilding.OnSceneWasLoaded;
                Game.OnBlockPlaced -= precisionBuilding.NewBlockPlaced;
                UnityEngine.Object.Destroy(precisionBuilding.gameObject);
                Configuration.Save();
            }
        }
        /// <summary>
        /// Returning true lets the loader call OnUnload.
        /// </summary>
        public override bool CanBeUnloaded {
            get {
                return true;
            }
        }
        public override Version Version {
            get {
                return new Version(1, 0, 0);
            }
        }
    }
}
