/*
 * Builds the advanced options of the precision tools: Init creates five entries, each pairing a
 * keybinding that starts as None/None with a menu element that either opens a value pop-up or
 * toggles offset placing, and attaches the entries marked as displayed to the menu named
 * "Precision". Update tracks Ctrl chords outside simulation and hands each completed pair to
 * CheckKeys, which applies the matching elements. OnGUI draws a draggable window where each entry
 * is shown or hidden; a click only raises a flag, and the next Update adds or removes the element
 * from its menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using spaar.ModLoader;
using UnityEngine;

namespace PrecisionBuildingProject2
{
    static class AdvancedOptions
    {
        // All Advanced Options Entries
        public static List<AdvancedOptionEntry> entries;

        // Window Variables
        private static int windowID = Util.GetWindowID();
        private static Rect windowRect = new Rect(450, 400, 280, 200);

        // To Update State After Buttons Have Been Pressed
        private static bool update;

        // Keys
        private static KeyCode first;
        /// <summary>
        /// The last two non-Ctrl keys pressed while Ctrl was held, oldest in first; CheckKeys
        /// compares them to an entry's Modifier and Trigger.
        /// </summary>
        private static KeyCode second;

        // For Checking Key Presses
        private static float timer;

        public static void Init(ImprovedGUI improvedGUI)
        {
            PrecisionBuilding pbp = SingleInstance<PrecisionBuilding>.Instance;

            entries = new List<AdvancedOptionEntry>();

            // Get PBP Menu
            List<GUIMenu> guiMenuList = improvedGUI.guiMenuList;

            GUIMenu guiMenu = null;

            for (int i = 0; i < guiMenuList.Count; i++)
            {
                if (guiMenuList[i].name == "Precision")
                {
                    guiMenu = guiMenuList[i];
                    break;
                }
            }

            // If no menu is named "Precision", a new empty one is created and appended to the
            // list, so every entry below has a menu to attach to.
            if (guiMenu == null)
            {
                guiMenu = new GUIMenu("Precision", new GUIMenuElement[] { });
                guiMenuList.Add(guiMenu);
                improvedGUI.guiMenuList = guiMenuList;
            }

            // Clears whatever the menu held, so calling Init again rebuilds it from the new
            // entries rather than appending duplicates.
            guiMenu.guiMenuElements = new GUIMenuElement[] { };

            // Add Advanced Options

            // Rotational Amount
            entries.Add(new AdvancedOptionEntry("旋转量", Keybindings.AddKeybinding("Change Rotation Amount", new Key(KeyCode.None, KeyCode.None)),
                new GUIMenuElement("修改旋转量", false, delegate(GUIMenuElement g)
                {
                    // The pop-up shows the current value as its default text; its callback gets
                    // one float per field, in field order.
                    ImprovedGUI.popUp = new PopUp(new PopUpField[1]
                    {
                        new PopUpField("Rotational amount", PrecisionBuilding.rotationAmountString, new Rect(0f, 0f, 200f, 60f))
                    }, delegate(float[] v)
                    {
                        // The string copy is what the pop-up shows next time, while rotationAmount
                        // is the number used for placing.
                        PrecisionBuilding.rotationAmountString = v[0].ToString();
                        pbp.rotationAmount = v[0];
                        if (pbp.tgydBuildingToolsExists) pbp.tgydBuildingToolsAddOn.SetNewRotation(v[0]);
                    });
                }), guiMenu));

            // Rotation
            entries.Add(new AdvancedOptionEntry("旋转", Keybindings.AddKeybinding("Change Rotation", new Key(KeyCode.None, KeyCode.None)),
                new GUIMenuElement("修改旋转", false, delegate(GUIMenuElement g)
                {
                    ImprovedGUI.popUp = new PopUp(new PopUpField[1]
                    {
                        new PopUpField("Rotation", PrecisionBuilding.rotation, new Rect(0f, 0f, 200f, 60f))
                    }, delegate(float[] v)
                    {
                        PrecisionBuilding.rotation = v[0].ToString();
                        // Writes straight into the game's placement rotation; the string is kept
                        // only for the pop-up.
                        spaar.ModLoader.Game.AddPiece.rotationAmount = v[0];
                    });
                }), guiMenu));

            // Enable Offset Placing
            entries.Add(new AdvancedOptionEntry("开启偏移功能", Keybindings.AddKeybinding("Use Offset", new Key(KeyCode.None, KeyCode.None)),
                new GUIMenuElement("使用偏移", true, delegate(GUIMenuElement g)
                {
                    // Unlike the pop-up entries, this one just flips the flag on each apply,
                    // whether from the menu or the key chord.
                    PrecisionBuilding.offsetPlace = !PrecisionBuilding.offsetPlace;
                }), guiMenu));

            // Placement Offset
            entries.Add(new AdvancedOptionEntry("偏移", Keybindings.AddKeybinding("Change Placement Offset", new Key(KeyCode.None, KeyCode.None)),
                new GUIMenuElement("修改安装偏移量", false, delegate(GUIMenuElement g)
                {
                    ImprovedGUI.popUp = new PopUp(new PopUpField[3]
                    {
                        new PopUpField("X", PrecisionBuilding.offsetPlaceString[0], new Rect(0f, 0f, 80f, 60f)),
                        new PopUpField("Y", PrecisionBuilding.offsetPlaceString[1], new Rect(80f, 0f, 80f, 60f)),
                        new PopUpField("Z", PrecisionBuilding.offsetPlaceString[2], new Rect(160f, 0f, 80f, 60f))
                    }, delegate(float[] v)
                    {
                        // Placement offset uses slots 0 to 2 of offsetPlaceString for X, Y and Z;
                        // the rotation offset below uses slots 3 to 6.
                        for (int j = 0; j < 3; j++)
                        {
                            PrecisionBuilding.offsetPlaceString[j] = v[j].ToString();
                        }
                    });
                }), guiMenu));

            // Rotation offset
            entries.Add(new AdvancedOptionEntry("旋转偏移", Keybindings.AddKeybinding("Change Rotation Offset", new Key(KeyCode.None, KeyCode.None)),
                new GUIMenuElement("修改旋转偏移量", false, delegate(GUIMenuElement g)
                {
                    ImprovedGUI.popUp = new PopUp(new PopUpField[4]
                    {
                        new PopUpField("X", PrecisionBuilding.offsetPlaceString[3], new Rect(0f, 0f, 80f, 60f)),
                        new PopUpField("Y", PrecisionBuilding.offsetPlaceString[4], new Rect(80f, 0f, 80f, 60f)),
                        new PopUpField("Z", PrecisionBuilding.offsetPlaceString[5], new Rect(160f, 0f, 80f, 60f)),
                        new PopUpField("D", PrecisionBuilding.offsetPlaceString[6], new Rect(240f, 0f, 80f, 60f))
                    }, delegate(float[] v)
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            // Shifts pop-up field j into slot j + 3, so X, Y, Z and D land in
                            // slots 3, 4, 5 and 6.
                            PrecisionBuilding.offsetPlaceString[j + 3] = v[j].ToString();
                        }
                    });
                }), guiMenu));

            // Update GUI
            foreach (AdvancedOptionEntry entry in entries)
            {
                if (entry.displayed)
                {
                    GUIMenuElement[] elements = entry.guiMenu.guiMenuElements;
                    // Arrays can't grow, so the menu gets a copy one longer with the element at
                    // the end; with two elements present, the new array has length three and the
                    // element sits at index 2.
                    entry.guiMenu.guiMenuElements = new GUIMenuElement[elements.Length + 1];
                    elements.CopyTo(entry.guiMenu.guiMenuElements, 0);
                    entry.guiMenu.guiMenuElements[elements.Length] = entry.element;
                }
            }
        }

        public static void Update()
        {
            // Check Key Presses
            if (!StatMaster.isSimulating)
            {
                // Get Key Combinations
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    timer = 0;
                    // Scans every KeyCode value each frame Ctrl is held; both Ctrl keys are
                    // skipped so they never become part of the chord.
                    foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)))
                    {
                        if (keyCode != KeyCode.LeftControl && keyCode != KeyCode.RightControl)
                            if (Input.GetKeyDown(keyCode))
                            {
                                // Shifts the pair: with Ctrl held, pressing A then B gives first =
                                // A and second = B, which matches an entry bound as Modifier A,
                                // Trigger B. After only A, first still holds the older key, or
                                // None.
                                first = second;
                                second = keyCode;
                                CheckKeys();
                            }
                    }
                }
                else
                {
                    // Counts only while Ctrl is up, so a chord can be finished by pressing Ctrl
                    // again with one more key within 2.5 seconds.
                    timer += Time.deltaTime;

                    // Reset After 2.5 Seconds Of Inactivity
                    if (timer > 2.5f)
                    {
                        first = second = KeyCode.None;
                    }
                }
            }
            else
            {
                // While simulating, chords are cleared every frame and never fire.
                first = second = KeyCode.None;
            }

            // Update GUI
            if (update)
            {
                update = false;
                foreach (AdvancedOptionEntry entry in entries)
                {
                    if (entry.displayed)
                    {
                        if (!entry.guiMenu.guiMenuElements.Contains(entry.element))
                        {
                            GUIMenuElement[] elements = entry.guiMenu.guiMenuElements;
                            entry.guiMenu.guiMenuElements = new GUIMenuElement[elements.Length + 1];
                            elements.CopyTo(entry.guiMenu.guiMenuElements, 0);
                            entry.guiMenu.guiMenuElements[elements.Length] = entry.element;
                        }
                    }
                    else
                    {
                        if (entry.guiMenu.guiMenuElements.Contains(entry.element))
                        {
                            GUIMenuElement[] elements = entry.guiMenu.guiMenuElements;
                            // Builds an array one shorter and copies every element except this
                            // entry's, keeping the others in order.
                            entry.guiMenu.guiMenuElements = new GUIMenuElement[elements.Length - 1];
                            for (int j = 0, k = 0; j < elements.Length; j++)
                            {
                                if (elements[j] != entry.element)
                                {
                                    entry.guiMenu.guiMenuElements[k++] = elements[j];
                                }
                            }
                        }
                    }
                }
            }
        }

        // Check For If A Key Has Been Pressed
        private static void CheckKeys()
        {
            // Returns until two keys are recorded, so entries still bound to None/None can never
            // match.
            if (first == KeyCode.None || second == KeyCode.None) return;

            foreach (AdvancedOptionEntry advEntry in entries)
            {
                if (advEntry.key.Modifier == first && advEntry.key.Trigger == second)
                {
                    // Every entry with the matching pair is applied, not only the first one found.
                    advEntry.element.Apply(null);
                }
            }
        }

        // GUI
        public static void OnGUI()
        {
            if (entries != null)
            {
                windowRect = GUI.Window(windowID, windowRect, Window, "高级选项");
            }
        }

        private static void Window(int id)
        {
            foreach (AdvancedOptionEntry entry in entries)
            {
                GUILayout.BeginHorizontal();

                if (entry.displayed)
                {
                    GUI.color = Color.blue;
                }
                else
                {
                    GUI.color = Color.gray;
                }

                if (GUILayout.Button(entry.element.name))
                {
                    // The setter also stores the new state in the configuration; the menu itself
                    // changes on the next Update.
                    entry.displayed = !entry.displayed;
                    update = true;
                }

                GUILayout.FlexibleSpace();
                GUI.color = Color.red;
                GUILayout.Label(entry.key.Modifier + ", " + entry.key.Trigger);

                GUILayout.EndHorizontal();
            }

            GUI.DragWindow();
        }
    }

    /// <summary>
    /// Ties one option's label, key chord and menu element to the menu it belongs to, with the
    /// shown state kept in the mod configuration.
    /// </summary>
    class AdvancedOptionEntry
    {
        public GUIMenu guiMenu;
        public GUIMenuElement element;

        private bool _displayed;
        public spaar.ModLoader.Key key;

        private string name;

        public bool displayed
        {
            get { return _displayed; }
            set
            {
                _displayed = value;
                // The key is built from the label passed to the constructor, so changing an
                // entry's label loses its stored state.
                spaar.ModLoader.Configuration.SetBool("PBP2AdvancedOptionEntry" + name, value);
            }
        }

        public AdvancedOptionEntry(string name, Key key,
            GUIMenuElement element, GUIMenu guiMenu)
        {
            this.guiMenu = guiMenu;
            this.element = element;
            this.name = name;
            this.key = key;

            // Reads the stored state directly into the field, so construction writes nothing back
            // to the configuration; an entry never stored starts hidden.
            _displayed = spaar.ModLoader.Configuration.GetBool("PBP2AdvancedOptionEntry" + name, false);
        }
    }
}
