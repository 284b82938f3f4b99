// Stand-in for the building-tools mod (namespaces TheGuysYouDespise and Modding), written from
// what the mod calls: the R step, the block selection, selection mode and the step field. The
// host driver loads it as a kept GameObject named BuildingTools.ObjectName holding the two
// components.
using System.Collections.Generic;
using UnityEngine;

namespace TheGuysYouDespise
{
    public static class BuildingTools
    {
        internal const string ObjectName = "TGYD's Building Tools";

        /// <summary>
        /// Degrees that each R press turns the placement rotation by.
        /// </summary>
        public static float RotationKeyAmount = 90;

        public static class Selection
        {
            /// <summary>
            /// The selected block objects, in selection order.
            /// </summary>
            public static List<GameObject> Blocks = new List<GameObject>();

            public static void SelectBlock(GameObject block)
            {
                if (!Blocks.Contains(block)) Blocks.Add(block);
            }
        }

        internal static void Reset()
        {
            RotationKeyAmount = 90;
            Selection.Blocks.Clear();
        }
    }
}

namespace Modding
{
    public class BlockSelectionMode : MonoBehaviour
    {
        internal bool selecting;

        /// <summary>
        /// Puts the tools into selection mode.
        /// </summary>
        public void OnExternal()
        {
            selecting = true;
        }
    }

    public class StepNumberField : MonoBehaviour
    {
        internal float shownStep = TheGuysYouDespise.BuildingTools.RotationKeyAmount;

        /// <summary>
        /// Refreshes the step shown from RotationKeyAmount.
        /// </summary>
        public void ChangeMode()
        {
            shownStep = TheGuysYouDespise.BuildingTools.RotationKeyAmount;
        }
    }
}
