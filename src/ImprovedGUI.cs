/*
 * Provides a menu overlay that works by keyboard and mouse. ImprovedGUI holds a list of GUIMenu
 * entries, each with GUIMenuElement actions, followed by a close entry at the end. Update reads
 * keys and moves between three states: hidden, focus on menus, and focus on the chosen menu's
 * elements. OnGUI draws the matching buttons and handles clicks. Both sides only request a new
 * menu selection through setCurrentMenuSelected, and Update applies it at the start of its next
 * call, while OnGUI skips drawing until then. A static pop-up, when set, suspends all of this, and
 * MultiModifier separately measures the extent of the machine's colliders.
 */
using spaar.ModLoader;
using spaar.ModLoader.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PrecisionBuildingProject2
{
    class ImprovedGUI : MonoBehaviour
    {
        /// <summary>
        /// While a pop-up is set it takes over: Update only watches its close flag and clears the
        /// field, and OnGUI draws the pop-up instead of the menus.
        /// </summary>
        private static PopUp _popUp = null;
        public static PopUp popUp {
            get {
                return _popUp;
            }
            set {
                _popUp = value;
            }
        }
        /// <summary>
        /// Mode of the overlay: 0 is hidden, 1 puts focus on the menu column, and 2 puts focus on
        /// the selected menu's elements.
        /// </summary>
        private int state = 0;
        private int currentMenuSelected = 0;
        /// <summary>
        /// Requested selection, which Update copies into currentMenuSelected on its next call; key
        /// handlers and button clicks only write this field, never currentMenuSelected.
        /// </summary>
        private int setCurrentMenuSelected = 0;
        private GUIMenu[] guiMenuArray = new GUIMenu[0];
        /// <summary>
        /// Number of selectable menu rows, one more than the menus because the last index is the
        /// close entry; it starts at 1 to match the empty array.
        /// </summary>
        private int guiMenuArrayLength = 1;
        /// <summary>
        /// The getter hands out a copy, so editing the returned list changes nothing until it is
        /// assigned back through the setter.
        /// </summary>
        public List<GUIMenu> guiMenuList {
            get {
                return new List<GUIMenu>(guiMenuArray);
            }
            set {
                guiMenuArray = value.ToArray();
                guiMenuArrayLength = guiMenuArray.Length + 1;
            }
        }

        /// <summary>
        /// Whether the element column is shown in state 1; Return on a menu flips it and clicking a
        /// menu sets it.
        /// </summary>
        private bool subMenuExpanded = false;
        /// <summary>
        /// Parallel arrays: index i is digit key i+1 on the top row and the numpad, with the 0 key
        /// at index 9.
        /// </summary>
        private KeyCode[] numberKeys = new KeyCode[] { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha0 };
        private KeyCode[] numpadKeys = new KeyCode[] { KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3, KeyCode.Keypad4, KeyCode.Keypad5, KeyCode.Keypad6, KeyCode.Keypad7, KeyCode.Keypad8, KeyCode.Keypad9, KeyCode.Keypad0 };
        /// <summary>
        /// selectedBackground marks the selection in the column that has focus,
        /// halfSelectedBackground the selection in the other column, so the two colours swap
        /// between states 1 and 2.
        /// </summary>
        private Color selectedBackground = new Color(1, 0.749f, 0);
        private Color halfSelectedBackground = new Color(0.831f, 0.49f, 0.274f);
        /// <summary>
        /// Assigned by Loader.OnLoad; while it is null, the plain Return key opens the overlay
        /// instead.
        /// </summary>
        public static Key returnKey;
        /// <summary>
        /// Handles the keyboard side of the overlay as a state machine and does nothing else while
        /// a pop-up is open.
        /// </summary>
        public void Update() {
            if (_popUp != null) {
                if (_popUp.close) {
                    _popUp = null;
                }
            } else {
                // Applies the requested selection and recomputes firstElementRow, the first row at
                // which element buttons are drawn beside the menu buttons. This centres the element
                // column on the selected menu. Example: menu 4 with 5 elements gives 4 - (4/2) =
                // 2. The close entry has no elements, so int.MaxValue keeps every row plain.
                if (setCurrentMenuSelected != currentMenuSelected) {
                    currentMenuSelected = setCurrentMenuSelected;
                    if (currentMenuSelected != guiMenuArray.Length) {
                        firstElementRow = currentMenuSelected - ((guiMenuArray[currentMenuSelected].guiMenuElements.Length - 1) / 2);
                    } else {
                        firstElementRow = int.MaxValue;
                    }
                }
                if (state == 0) {
                    if (PrecisionBuilding.improvedGUICanEnable) {
                        if ((returnKey != null) ? returnKey.Pressed() : Input.GetKeyDown(KeyCode.Return)) {
                            state = 1;
                            // Opening also collapses the element column, so nothing is drawn
                            // beside the menus until a menu is chosen.
                            setCurrentMenuSelected = guiMenuArray.Length; //Set last as close
                            subMenuExpanded = false;
                        }
                    }
                } else if (state == 1) {
                    if (Input.GetKeyDown(KeyCode.UpArrow)) {
                        // Wraps over the menus plus the close entry. Example: with 3 menus the
                        // length is 4, so Up from menu 0 gives (0 + 4 - 1) % 4 = 3, the close
                        // entry.
                        setCurrentMenuSelected = (currentMenuSelected + guiMenuArrayLength - 1) % guiMenuArrayLength;
                    }
                    if (Input.GetKeyDown(KeyCode.DownArrow)) {
                        setCurrentMenuSelected = (currentMenuSelected + 1) % guiMenuArrayLength;
                    }
                    // On the close entry Return hides the overlay; on a real menu it shows or
                    // hides the element column.
                    if (Input.GetKeyDown(KeyCode.Return)) {
                        if (currentMenuSelected == guiMenuArray.Length) {
                            state = 0;
                        } else {
                            subMenuExpanded = !subMenuExpanded;
                        }
                    }
                    // Right moves focus into the element column, except on the close entry, where
                    // it hides the overlay so state 2 is not entered with the close entry
                    // selected.
                    if (Input.GetKeyDown(KeyCode.RightArrow)) {
                        if (currentMenuSelected == guiMenuArray.Length) {
                            state = 0;
                        } else {
                            state = 2;
                        }
                    }
                    if (Input.GetKeyDown(KeyCode.LeftArrow)) {
                        state = 0;
                    }
                    // Digit keys jump straight to a menu and into its elements. The index wraps
                    // with the menu count, so with 3 menus key 5 (index 4) picks menu 4 % 3 = 1,
                    // and the new selection takes effect at the top of the next Update, before the
                    // state 2 keys are read.
                    for (int i = 0; i < numberKeys.Length; i++) {
                        if (Input.GetKeyDown(numberKeys[i]) || Input.GetKeyDown(numpadKeys[i])) {
                            setCurrentMenuSelected = i % (guiMenuArray.Length);
                            state = 2;
                            break;
                        }
                    }
                    if (Input.GetKeyDown(KeyCode.Escape)) {
                        state = 0;
                    }
                } else if (state == 2) {
                    // Up and Down wrap over the selected menu's elements. Example: with 4
                    // elements, Up from 0 gives (0 - 1 + 4) % 4 = 3.
                    if (Input.GetKeyDown(KeyCode.UpArrow)) {
                        guiMenuArray[currentMenuSelected].currentElement = ((guiMenuArray[currentMenuSelected].currentElement - 1) + guiMenuArray[currentMenuSelected].guiMenuElements.Length) % guiMenuArray[currentMenuSelected].guiMenuElements.Length;
                    }
                    if (Input.GetKeyDown(KeyCode.DownArrow)) {
                        guiMenuArray[currentMenuSelected].currentElement = (guiMenuArray[currentMenuSelected].currentElement + 1) % guiMenuArray[currentMenuSelected].guiMenuElements.Length;
                    }
                    // Each element's Apply delegate receives the element itself, so one handler
                    // can serve several elements and read their name or toggle flag.
                    if (Input.GetKeyDown(KeyCode.Return)) {
                        guiMenuArray[currentMenuSelected].guiMenuElements[guiMenuArray[currentMenuSelected].currentElement].Apply.Invoke(guiMenuArray[currentMenuSelected].guiMenuElements[guiMenuArray[currentMenuSelected].currentElement]);
                    }
                    // Right only runs elements whose toggle flag is set; the others need Return or
                    // a digit key.
                    if (Input.GetKeyDown(KeyCode.RightArrow)) {
                        if (guiMenuArray[currentMenuSelected].guiMenuElements[guiMenuArray[currentMenuSelected].currentElement].toggle) {
                            guiMenuArray[currentMenuSelected].guiMenuElements[guiMenuArray[currentMenuSelected].currentElement].Apply.Invoke(guiMenuArray[currentMenuSelected].guiMenuElements[guiMenuArray[currentMenuSelected].currentElement]);
                        }
                    }
                    if (Input.GetKeyDown(KeyCode.LeftArrow)) {
                        state = 1;
                    }
                    // A digit picks element i directly, but only among the first ten and within
                    // the element count; picking both applies the element and hides the overlay.
                    for (int i = 0; i < numberKeys.Length && i < guiMenuArray[currentMenuSelected].guiMenuElements.Count(); i++) {
                        if (Input.GetKeyDown(numberKeys[i]) || Input.GetKeyDown(numpadKeys[i])) {
                            guiMenuArray[currentMenuSelected].currentElement = i;
                            guiMenuArray[currentMenuSelected].guiMenuElements[guiMenuArray[currentMenuSelected].currentElement].Apply.Invoke(guiMenuArray[currentMenuSelected].guiMenuElements[guiMenuArray[currentMenuSelected].currentElement]);
                            state = 0;
                            break;
                        }
                    }
                    if (Input.GetKeyDown(KeyCode.Escape)) {
                        state = 0;
                    }
                }
            }
        }
        /// <summary>
        /// current is the running element index shared across one OnGUI pass: elements are drawn
        /// one per row beside menus from firstElementRow on, and any left over go in a column next
        /// to the close button.
        /// </summary>
        int firstElementRow = 0;
        int current = 0;
        /// <summary>
        /// Draws two columns with GUILayout: menu buttons 120 wide on the left and the selected
        /// menu's element buttons 300 wide beside them. Element clicks run Apply at once, and menu
        /// clicks only request a selection.
        /// </summary>
        public void OnGUI() {
            if (_popUp != null) {
                _popUp.OnGUI();
            } else {
                if (state != 0) {
                    // Skips drawing for a frame while a click-driven selection change waits for
                    // Update. Otherwise firstElementRow and currentMenuSelected would be out of
                    // step.
                    if (setCurrentMenuSelected != currentMenuSelected) {
                        return;
                    }
                    // Reset on every call because Unity calls OnGUI several times per frame, once
                    // per GUI event, and each pass must lay out the same controls in the same
                    // order.
                    current = 0;
                    GUI.skin = ModGUI.Skin;
                    if (state == 1) {
                        GUILayout.Space(100);
                        GUI.contentColor = Color.black;
                        for (int i = 0; i < guiMenuArray.Length; i++) {
                            if (i == currentMenuSelected) {
                                GUI.backgroundColor = selectedBackground;
                            } else {
                                GUI.backgroundColor = Color.grey;
                            }
                            // The same condition has to open and close the horizontal group, or
                            // GUILayout Begin/End calls become unbalanced, so it is tested once:
                            // a click on the button between them changes subMenuExpanded.
                            bool grouped = firstElementRow <= i && subMenuExpanded;
                            if (grouped) {
                                GUILayout.BeginHorizontal();
                            }
                            // Clicking a menu selects it and opens its element column; the pending
                            // selection makes later passes return early until Update applies it.
                            if (GUILayout.Button(guiMenuArray[i].name, GUILayout.Width(120))) {
                                setCurrentMenuSelected = i;
                                state = 1;
                                subMenuExpanded = true;
                            }
                            if (grouped) {
                                // Only as many grouped rows get an element as the menu has.
                                // Example: with 3 menus, menu 2 holding 4 elements gives
                                // firstElementRow 2 - 3/2 = 1, so rows 1 and 2 show elements 0 and
                                // 1, and elements 2 and 3 go beside the close button.
                                if (current < guiMenuArray[currentMenuSelected].guiMenuElements.Length) {
                                    if (current == guiMenuArray[currentMenuSelected].currentElement) {
                                        GUI.backgroundColor = halfSelectedBackground;
                                    } else {
                                        GUI.backgroundColor = Color.grey;
                                    }
                                    // A click applies the element at once, records it as the
                                    // menu's current element and moves focus to the element
                                    // column.
                                    if (GUILayout.Button(guiMenuArray[currentMenuSelected].guiMenuElements[current].name, GUILayout.Width(300))) {
                                        guiMenuArray[currentMenuSelected].guiMenuElements[current].Apply.Invoke(guiMenuArray[currentMenuSelected].guiMenuElements[current]);
                                        guiMenuArray[currentMenuSelected].currentElement = current;
                                        state = 2;
                                    }
                                    current++;
                                }
                                GUILayout.EndHorizontal();
                            }
                        }
                        // The close entry is drawn after all menus and gets the full highlight
                        // only when it is the selection.
                        if (guiMenuArray.Length == currentMenuSelected) {
                            GUI.backgroundColor = selectedBackground;
                            if (GUILayout.Button("关闭", GUILayout.Width(120))) {
                                state = 0;
                            }
                        } else {
                            // The same test guards BeginHorizontal here and the closing calls
                            // below, so the layout groups stay paired; neither current nor
                            // subMenuExpanded changes when the close button is clicked.
                            if (subMenuExpanded && current < guiMenuArray[currentMenuSelected].guiMenuElements.Length) {
                                GUILayout.BeginHorizontal();
                            }
                            GUI.backgroundColor = Color.grey;
                            if (GUILayout.Button("关闭", GUILayout.Width(120))) {
                                state = 0;
                            }
                            if (subMenuExpanded && current < guiMenuArray[currentMenuSelected].guiMenuElements.Length) {
                                GUILayout.BeginVertical();
                                // Elements that found no menu row are stacked in one vertical
                                // column beside the close button, continuing from where the row
                                // loop stopped.
                                for (; current < guiMenuArray[currentMenuSelected].guiMenuElements.Length; current++) {
                                    if (current == guiMenuArray[currentMenuSelected].currentElement) {
                                        GUI.backgroundColor = halfSelectedBackground;
                                    } else {
                                        GUI.backgroundColor = Color.grey;
                                    }
                                    if (GUILayout.Button(guiMenuArray[currentMenuSelected].guiMenuElements[current].name, GUILayout.Width(300))) {
                                        guiMenuArray[currentMenuSelected].guiMenuElements[current].Apply.Invoke(guiMenuArray[currentMenuSelected].guiMenuElements[current]);
                                        guiMenuArray[currentMenuSelected].currentElement = current;
                                        state = 2;
                                    }
                                }
                                GUILayout.EndVertical();
                                GUILayout.EndHorizontal();
                            }
                        }
                    } else if (state == 2) {
                        // Focus is on the elements here, so the selected menu gets the half colour
                        // and the current element the full one, the reverse of state 1.
                        GUILayout.Space(100);
                        GUI.contentColor = Color.black;
                        for (int i = 0; i < guiMenuArray.Length; i++) {
                            if (i == currentMenuSelected) {
                                GUI.backgroundColor = halfSelectedBackground;
                            } else {
                                GUI.backgroundColor = Color.grey;
                            }
                            // In state 2 the element column is always shown, so only
                            // firstElementRow controls the row grouping.
                            if (firstElementRow <= i) {
                                GUILayout.BeginHorizontal();
                            }
                            if (GUILayout.Button(guiMenuArray[i].name, GUILayout.Width(120))) {
                                setCurrentMenuSelected = i;
                                state = 1;
                                subMenuExpanded = true;
                            }
                            if (firstElementRow <= i) {
                                if (current < guiMenuArray[currentMenuSelected].guiMenuElements.Length) {
                                    if (current == guiMenuArray[currentMenuSelected].currentElement) {
                                        GUI.backgroundColor = selectedBackground;
                                    } else {
                                        GUI.backgroundColor = Color.grey;
                                    }
                                    // Unlike state 1, clicking an element applies it but leaves
                                    // focus in the element column.
                                    if (GUILayout.Button(guiMenuArray[currentMenuSelected].guiMenuElements[current].name, GUILayout.Width(300))) {
                                        guiMenuArray[currentMenuSelected].guiMenuElements[current].Apply.Invoke(guiMenuArray[currentMenuSelected].guiMenuElements[current]);
                                        guiMenuArray[currentMenuSelected].currentElement = current;
                                    }
                                    current++;
                                }
                                GUILayout.EndHorizontal();
                            }
                        }
                        // Leftover elements are placed beside the close button as in state 1, but
                        // without the subMenuExpanded condition.
                        if (current < guiMenuArray[currentMenuSelected].guiMenuElements.Length) {
                            GUILayout.BeginHorizontal();
                        }
                        GUI.backgroundColor = Color.grey;
                        if (GUILayout.Button("关闭", GUILayout.Width(120))) {
                            state = 0;
                        }
                        if (current < guiMenuArray[currentMenuSelected].guiMenuElements.Length) {
                            GUILayout.BeginVertical();
                            for (; current < guiMenuArray[currentMenuSelected].guiMenuElements.Length; current++) {
                                if (current == guiMenuArray[currentMenuSelected].currentElement) {
                                    GUI.backgroundColor = selectedBackground;
                                } else {
                                    GUI.backgroundColor = Color.grey;
                                }
                                if (GUILayout.Button(guiMenuArray[currentMenuSelected].guiMenuElements[current].name, GUILayout.Width(300))) {
                                    guiMenuArray[currentMenuSelected].guiMenuElements[current].Apply.Invoke(guiMenuArray[currentMenuSelected].guiMenuElements[current]);
                                    guiMenuArray[currentMenuSelected].currentElement = current;
                                }
                            }
                            GUILayout.EndVertical();
                            GUILayout.EndHorizontal();
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// One menu entry: its label, its element buttons, and currentElement, the highlighted index
    /// that Return and Right act on; ImprovedGUI keeps it inside the element count by wrapping or
    /// by bounded digit picks.
    /// </summary>
    class GUIMenu {
        public string name;
        public int currentElement;
        public GUIMenuElement[] guiMenuElements;
        public GUIMenu(string name, GUIMenuElement[] guiMenuElements) {
            this.name = name;
            this.guiMenuElements = guiMenuElements;
            this.currentElement = 0;
        }
    }
    /// <summary>
    /// One selectable action with a label; toggle marks elements that Right may also run while
    /// focus is on the element column.
    /// </summary>
    class GUIMenuElement {
        public string name;
        public delegate void apply(GUIMenuElement guiElement);
        public apply Apply;
        public bool toggle;
        public GUIMenuElement(string name, bool toggle, apply Apply) {
            this.name = name;
            this.toggle = toggle;
            this.Apply = Apply;
        }
    }
    class MultiModifier : MonoBehaviour
    {
        private bool _active = false;
        public bool active {
            get {
                return _active;
            }
            set {
                return;
            }
        }
        private float[] size = new float[6];
        private Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
        /// <summary>
        /// Only while Game.AddPiece is set, computes the axis-aligned extent of the machine: limits
        /// holds min x, y, z then max x, y, z, is seeded from the first collider's bounds and is
        /// widened by each later collider.
        /// </summary>
        public void CalculateSize(){
            if (Game.AddPiece != null) {
                // Fallback extents used when no collider is found: from -5 to 5 in x and z, and
                // from 0 to 10 in y.
                float[] limits = new float[] { -5f, 0f, -5f, 5f, 10f, 5f };
                // Passing true also collects colliders on inactive child objects.
                Collider[] allColliders = Game.MachineObjectTracker.GetComponentsInChildren<Collider>(true);
                if (allColliders.Length > 0) {
                    for (int i = 0; i < 3; i++) {
                        limits[i] = allColliders[0].bounds.min[i];
                        limits[3 + i] = allColliders[0].bounds.max[i];
                    }
                    for (int j = 1; j < allColliders.Length; j++) {
                        for (int i = 0; i < 3; i++) {
                            if (limits[i] > allColliders[j].bounds.min[i]) {
                                limits[i] = allColliders[j].bounds.min[i];
                            }
                            if (limits[3 + i] < allColliders[j].bounds.max[i]) {
                                limits[3 + i] = allColliders[j].bounds.max[i];
                            }
                        }
                    }
                }
            }
        }
    }
}
