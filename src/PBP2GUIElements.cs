/*
 * Bundles a rectangle, an active flag and a callback that is handed that rectangle, so one GUI
 * element can be stored and drawn later.
 */
using UnityEngine;

namespace PrecisionBuildingProject2
{
    public class PBP2GUIElements
    {
        public Rect myRect;
        public OnGUI onGUI;
        public bool active;

        public PBP2GUIElements(bool active, Rect myRect, OnGUI onGUI)
        {
            this.myRect = myRect;
            this.onGUI = onGUI;
            this.active = active;
        }

        public delegate void OnGUI(Rect myRect);
    }
}
