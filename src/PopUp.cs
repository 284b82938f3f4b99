/*
 * Shows a centred window of labelled text fields and passes their contents, parsed as numbers, to
 * a callback from the caller. The constructor sizes the window from the field rectangles, and
 * OnGUI draws the fields on each GUI pass, moves focus on Enter and parses the values when the
 * button is pressed or Enter is hit on the last field. The public close flag is set after a
 * successful apply or on Escape, and OnGUI still draws while it is set.
 */
using System;
using spaar.ModLoader;
using spaar.ModLoader.UI;
using UnityEngine;

namespace PrecisionBuildingProject2
{
    class PopUp
    {
        apply Apply;
        PopUpField[] myValues;
        Rect myRect, applyRect;
        public bool close;
        public PopUp(PopUpField[] myValues, apply Apply)
        {
            this.myValues = myValues;
            this.Apply = Apply;
            // The window is centred and sized to the furthest field edges plus a 30-pixel button
            // row, so field rectangles are relative to the window; e.g. fields reaching xMax 200
            // and yMax 90 on a 1920×1080 screen give (860, 495, 200, 120) and a button row at (0,
            // 90, 200, 30).
            float x = Screen.width / 2, y = Screen.height / 2, xm = 0, ym = 0;
            for (int i = 0; i < myValues.Length; i++)
            {
                if (xm < myValues[i].rect.xMax) { xm = myValues[i].rect.xMax; }
                if (ym < myValues[i].rect.yMax) { ym = myValues[i].rect.yMax; }
            }
            myRect = new Rect(x - (xm / 2f), y - (ym / 2f), xm, ym + 30);
            applyRect = new Rect(0, ym, xm, 30);
            close = false;
        }
        public void OnGUI()
        {
            // When nothing has focus, as on the first draw, the cursor goes to the first field.
            if (GUI.GetNameOfFocusedControl() == "")
            {
                GUI.FocusControl("PopUp0");
            }
            GUI.skin = ModGUI.Skin;
            GUILayout.BeginArea(myRect, ModGUI.Skin.window);
            for (int i = 0; i < myValues.Length; i++)
            {
                GUILayout.BeginArea(myValues[i].rect);
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.Label(myValues[i].name);
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                // The names PopUp0, PopUp1 and so on let the Enter handling below find the focused
                // field by its index.
                GUI.SetNextControlName("PopUp" + i);
                myValues[i].value = GUILayout.TextField(myValues[i].value);
                GUILayout.EndArea();
            }
            bool nextLine = false;
            if (Event.current.type == EventType.KeyDown)
            {
                if (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter)
                {
                    string currentControl = GUI.GetNameOfFocusedControl();
                    // Longer names lose their five-letter prefix and are matched against field
                    // indices: Enter in a middle field moves to the next one, Enter in the last
                    // field submits, and a name matching no index does nothing.
                    if (currentControl.Length > 5)
                    {
                        currentControl = currentControl.Substring(5);
                        for (int l = 0; l < myValues.Length; l++)
                        {
                            if (currentControl == l.ToString())
                            {
                                if (l == myValues.Length - 1)
                                {
                                    nextLine = true;
                                }
                                else
                                {
                                    GUI.FocusControl("PopUp" + (l + 1));
                                }
                                break;
                            }
                        }
                    }
                    else if (currentControl == "")
                    {
                        // With no focused control, Enter submits directly.
                        nextLine = true;
                    }
                }
                else if (Event.current.keyCode == KeyCode.Escape)
                {
                    // Escape marks the window closed, which also blocks the apply step below in
                    // the same frame. Focus is cleared as when applying.
                    GUI.FocusControl("");
                    close = true;
                }
            }
            GUILayout.BeginArea(applyRect);
            if (GUILayout.Button("应用") || nextLine)
            {
                // Once Escape or an earlier apply has set close, further presses are ignored.
                if (!close)
                {
                    float[] values = new float[myValues.Length];
                    bool failed = false;
                    for (int i = 0; i < values.Length; i++)
                    {
                        try
                        {
                            values[i] = PrecisionBuilding.Parse(myValues[i].value);
                        }
                        catch (Exception e)
                        {
                            // Parsing stops at the first bad field and logs its text, and Apply is
                            // not called, so the window stays open for correction.
                            ModConsole.AddMessage(LogType.Exception, "在转换 " + myValues[i].value + " 时发生了以下错误：", e.ToString());
                            failed = true;
                            break;
                        }
                    }
                    if (!failed)
                    {
                        Apply(values);
                        GUI.FocusControl("");
                        close = true;
                    }
                }
            }
            GUILayout.EndArea();
            GUILayout.EndArea();
        }
        public delegate void apply(float[] values);
    }
    public struct PopUpField
    {
        public string name;
        public string value;
        public Rect rect;
        public PopUpField(string name, string value, Rect rect)
        {
            this.name = name;
            this.value = value;
            this.rect = rect;
        }
    }
}
