// The host driver: the stand-in host program around the mod, and the player's hands and eyes. It
// sets the data folder, loads mods, the building tools and scenes, runs frames, presses keys,
// moves the mouse, clicks and types, does the player's game actions and describes the screen, the
// machine's blocks and the world. Used by the example and the tests; the world is global state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Modding;
using spaar.ModLoader;
using TheGuysYouDespise;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    public class DrawnWindow
    {
        public readonly string Title;
        public readonly Rect Rect;
        public readonly List<DrawnControl> Controls = new List<DrawnControl>();

        internal DrawnWindow(string title, Rect rect)
        {
            Title = title;
            Rect = rect;
        }

        public override string ToString()
        {
            string head = Title == "" ? "screen" : "window \"" + Title.Replace("\n", " ") + "\" " + Rect;
            return head + string.Concat(Controls.Select(c => "\n  " + c));
        }
    }

    public class DrawnControl
    {
        public readonly string Kind, Label, Text;
        public readonly bool On;
        public readonly int Field;

        internal DrawnControl(string kind, string label, bool on, string text, int field)
        {
            Kind = kind;
            Label = label;
            On = on;
            Text = text;
            Field = field;
        }

        public override string ToString()
        {
            string label = (Label ?? "").Replace("\n", " ");
            if (Kind == "field") return "field " + Field + ": \"" + Text + "\"";
            if (Kind == "toggle") return "toggle [" + (On ? "x" : " ") + "] " + label;
            return Kind + " " + label;
        }
    }

    public class BlockView
    {
        public int ID;
        /// <summary>
        /// Euler angles are in degrees, 0 to 360.
        /// </summary>
        public Vector3 Position, Euler, Scale;
        public Color Color;
        public string Skin;

        public override string ToString()
        {
            return "ID " + ID + " at " + Position + " turned " + Euler + " scale " + Scale + " colour " + Color + " skin " + Skin;
        }
    }

    public class WorldView
    {
        public Vector3 Gravity, PlacementOffsetPosition, PlacementOffsetEuler;
        public float TimeScale, PlacementRotation, ToolsRotationStep, ToolsShownStep;
        public bool RunInBackground, ToolsSelecting;
        public int BlockType, UndoSteps;
        public List<string> ShownObjects;

        public override string ToString()
        {
            return "gravity " + Gravity + ", time scale " + TimeScale.ToString(CultureInfo.InvariantCulture) + ", run in background " + RunInBackground
                + "\nplacement rotation " + PlacementRotation.ToString(CultureInfo.InvariantCulture) + ", block type " + BlockType
                + ", placement offset " + PlacementOffsetPosition + " turned " + PlacementOffsetEuler + ", undo steps " + UndoSteps
                + "\nbuilding tools: R step " + ToolsRotationStep.ToString(CultureInfo.InvariantCulture) + ", step field shows " + ToolsShownStep.ToString(CultureInfo.InvariantCulture) + ", selecting " + ToolsSelecting
                + string.Concat(ShownObjects.Select(o => "\nshown: " + o));
        }
    }

    public static class Host
    {
        private static Mod mod;

        /// <summary>
        /// A new world with its data folder (made if missing), in the menu scene; settings are
        /// read again from that folder, as by a new process.
        /// </summary>
        public static void Reset(string dataFolder)
        {
            Engine.Clear();
            mod = null;
            Directory.CreateDirectory(dataFolder);
            Application.dataPath = Path.GetFullPath(dataFolder);
            Application.runInBackground = false;
            Physics.gravity = new Vector3(0, -32.81f, 0);
            Time.timeScale = 1;
            Input.Reset();
            GUI.Reset();
            Gui.lastFrame = new List<DrawnWindow>();
            Configuration.Reset();
            Keybindings.bindings.Clear();
            Game.Reset();
            XmlSaver.Reset();
            XmlLoader.Reset();
            SceneManager.Reset();
            StatMaster.isSimulating = false;
            BlockMapper.CurrentInstance = null;
            AddPiece.PlacementOffset.Reset();
            PrefabMaster.BlockPrefabs = PrefabMaster.NewPrefabs();
            BuildingTools.Reset();
        }

        public static void LoadMod(Mod loaded)
        {
            mod = loaded;
            mod.OnLoad();
            Engine.FlushDestroyed();
        }

        public static void UnloadMod()
        {
            mod?.OnUnload();
            mod = null;
            Engine.FlushDestroyed();
        }

        public static void LoadBuildingTools()
        {
            GameObject tools = new GameObject(BuildingTools.ObjectName);
            Object.DontDestroyOnLoad(tools);
            tools.AddComponent<BlockSelectionMode>();
            tools.AddComponent<StepNumberField>();
        }

        /// <summary>
        /// "build" is the building scene (placing tool, machine, camera); any other name an empty
        /// menu scene.
        /// </summary>
        public static void LoadScene(string name)
        {
            SceneManager.Load(name, () =>
            {
                if (name != "build") return;
                GameObject machine = new GameObject("Machine");
                machine.AddComponent<MachineObjectTracker>();
                machine.AddComponent<Machine>();
                new GameObject("AddPiece").AddComponent<AddPiece>();
                new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 5, -10);
            });
        }

        public static void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++) Engine.Frame();
        }

        /// <summary>
        /// Presses the keys together for one frame.
        /// </summary>
        public static void Press(params KeyCode[] keys)
        {
            Input.pending.AddRange(keys);
            Frames();
        }

        /// <summary>
        /// The key goes down in the next frame and stays held until released.
        /// </summary>
        public static void Hold(KeyCode key)
        {
            Input.held.Add(key);
            Input.pending.Add(key);
        }

        public static void Release(KeyCode key)
        {
            Input.held.Remove(key);
        }

        /// <summary>
        /// Pixels, origin bottom-left.
        /// </summary>
        public static void MoveMouse(float x, float y)
        {
            Input.mousePosition = new Vector3(x, y, 0);
        }

        /// <summary>
        /// The mouse button goes down (or up) in the next frame.
        /// </summary>
        public static void MouseButton(bool down)
        {
            if (down) Input.mouseDownPending = true;
            else Input.mouseUpPending = true;
        }

        /// <summary>
        /// Clicks the n-th button or toggle drawn with this label in the next frame, and runs it.
        /// </summary>
        public static void Click(string label, int n = 1)
        {
            Gui.clickLabel = label;
            Gui.clickNumber = n;
            RunAndCheck("no button or toggle number " + n + " labelled \"" + label + "\" was drawn");
        }

        /// <summary>
        /// Types the text into the n-th text field drawn in the next frame (it takes focus), and
        /// runs that frame.
        /// </summary>
        public static void Type(int field, string text)
        {
            Gui.typeField = field;
            Gui.typeText = text;
            RunAndCheck("no text field number " + field + " was drawn");
        }

        private static void RunAndCheck(string miss)
        {
            Gui.hit = false;
            Frames();
            if (!Gui.hit) throw new InvalidOperationException(miss);
        }

        public static void ChooseBlock(int blockType)
        {
            Game.AddPiece.SetBlockType(blockType);
        }

        /// <summary>
        /// The player places a block of the chosen type at a point on a surface turned by these
        /// Euler angles, then a frame runs. Rotation = surface * offset rotation * placement
        /// rotation about forward; position = point + surface * offset position.
        /// </summary>
        public static void Place(Vector3 point, Vector3 surfaceEuler = default(Vector3))
        {
            AddPiece addPiece = Game.AddPiece;
            Quaternion surface = Quaternion.Euler(surfaceEuler);
            Quaternion rotation = surface * AddPiece.PlacementOffset.rotation * Quaternion.AngleAxis(addPiece.rotationAmount, new Vector3(0, 0, 1));
            ActiveMachine.AddBlock(point + surface * AddPiece.PlacementOffset.position, rotation, addPiece.BlockType);
            Frames();
        }

        public static void Simulate()
        {
            ActiveMachine.ToggleSimulation();
        }

        /// <summary>
        /// The player's save: the building blocks as SavedMachines/NAME.bsg.
        /// </summary>
        public static void Save(string name)
        {
            XmlSaver.Save(new MachineInfo(Vector3.zero, Quaternion.identity, name, ActiveMachine.BuildingBlocks.Select(BlockInfo.FromBlockBehaviour).ToList()));
        }

        /// <summary>
        /// The player's load: the machine is rebuilt from the file, then the mods are told.
        /// </summary>
        public static void Load(string path)
        {
            MachineInfo machineInfo = XmlLoader.LoadFullPath(path) ?? throw new InvalidOperationException("could not read " + path);
            ActiveMachine.Rebuild(machineInfo.Blocks);
            Engine.FlushDestroyed();
            XmlLoader.RaiseOnLoad(machineInfo);
        }

        /// <summary>
        /// Selects the machine's blocks by index with the building tools, in this order.
        /// </summary>
        public static void Select(params int[] indices)
        {
            BuildingTools.Selection.Blocks.Clear();
            List<BlockBehaviour> blocks = ActiveMachine.BuildingBlocks;
            foreach (int i in indices) BuildingTools.Selection.SelectBlock(blocks[i].gameObject);
        }

        /// <summary>
        /// Opens the block-key mapper, or closes it when open.
        /// </summary>
        public static void ToggleMapper()
        {
            if (BlockMapper.CurrentInstance != null)
            {
                Object.Destroy(BlockMapper.CurrentInstance.gameObject);
                Engine.FlushDestroyed();
                BlockMapper.CurrentInstance = null;
            }
            else
            {
                BlockMapper.CurrentInstance = new GameObject("BlockMapper").AddComponent<BlockMapper>();
            }
        }

        public static void ChooseSkin(int blockType, string skin)
        {
            PrefabMaster.BlockPrefabs[blockType].VisualController.selectedSkin = skin;
        }

        public static void Rebind(string name, KeyCode modifier, KeyCode trigger)
        {
            Key key = Keybindings.AddKeybinding(name, new Key(modifier, trigger));
            key.Modifier = modifier;
            key.Trigger = trigger;
        }

        /// <summary>
        /// What the last frame drew: the screen itself first, then each window.
        /// </summary>
        public static List<DrawnWindow> Drawn { get { return Gui.lastFrame; } }

        public static List<BlockView> Blocks()
        {
            return ActiveMachine.Blocks.Select(b => new BlockView
            {
                ID = b.GetBlockID(),
                Position = b.transform.position,
                Euler = b.transform.rotation.eulerAngles,
                Scale = b.transform.localScale,
                Color = b.GetComponent<Renderer>().material.color,
                Skin = b.VisualController.shownSkin
            }).ToList();
        }

        public static WorldView World()
        {
            AddPiece addPiece = Game.AddPiece;
            Machine machine = Machine.Active();
            return new WorldView
            {
                Gravity = Physics.gravity,
                TimeScale = Time.timeScale,
                RunInBackground = Application.runInBackground,
                PlacementRotation = addPiece == null ? 0 : addPiece.rotationAmount,
                BlockType = addPiece == null ? 0 : addPiece.BlockType,
                PlacementOffsetPosition = AddPiece.PlacementOffset.position,
                PlacementOffsetEuler = AddPiece.PlacementOffset.rotation.eulerAngles,
                UndoSteps = machine == null ? 0 : machine.UndoSystem.steps.Count,
                ToolsRotationStep = BuildingTools.RotationKeyAmount,
                ToolsShownStep = Object.FindObjectOfType<StepNumberField>()?.shownStep ?? 0,
                ToolsSelecting = Object.FindObjectOfType<BlockSelectionMode>()?.selecting ?? false,
                ShownObjects = Engine.components.OfType<Renderer>()
                    .Where(r => r.enabled && r.GetComponent<BlockBehaviour>() == null)
                    .Select(r => r.name + " at " + r.transform.position).ToList()
            };
        }

        /// <summary>
        /// The console: what the mod and the engine logged, as "Type: text".
        /// </summary>
        public static List<string> Messages
        {
            get { return Engine.log.Select(m => m.Key + ": " + m.Value).ToList(); }
        }

        private static Machine ActiveMachine
        {
            get { return Machine.Active() ?? throw new InvalidOperationException("there is no machine: load the building scene and run a frame"); }
        }
    }
}
