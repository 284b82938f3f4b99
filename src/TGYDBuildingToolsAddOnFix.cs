/*
 * Connects the mod to the building tools' static selection and rotation settings and to their
 * menu. Start finds the ImprovedGUI on the same GameObject and adds a toggle for selecting blocks
 * after pasting to a named menu, creating that menu if it is absent. The other methods act on
 * request: they add given blocks to the tools' selection, set the rotation key step and refresh
 * its number field, and build a paste whose blocks are placed relative to the last selected block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using spaar.ModLoader;
using Modding;

namespace PrecisionBuildingProject2
{
    class TGYDBuildingToolsAddOnFix : MonoBehaviour
    {
        ImprovedGUI improvedGUI;
        StepNumberField stepNumberField;
        public void Start()
        {
            improvedGUI = GetComponent<ImprovedGUI>();
            List<GUIMenu> guiMenuList = improvedGUI.guiMenuList;
            GUIMenu myGUIMenu = null;
            for (int i = 0; i < guiMenuList.Count; i++)
            {
                if (guiMenuList[i].name == "其他")
                {
                    myGUIMenu = guiMenuList[i];
                    break;
                }
            }
            if (myGUIMenu == null)
            {
                myGUIMenu = new GUIMenu("其他", new GUIMenuElement[] { });
                guiMenuList.Add(myGUIMenu);
            }
            List<GUIMenuElement> elements = new List<GUIMenuElement>(myGUIMenu.guiMenuElements);
            elements.Add(new GUIMenuElement("Enable Select Blocks After Paste", true, delegate (GUIMenuElement g)
            {
                // The assignment flips the static flag first, and the label then names the
                // opposite action, so true shows Disable and false shows Enable.
                if (!(PrecisionBuilding.selectBlocksAfterPasting = !PrecisionBuilding.selectBlocksAfterPasting))
                {
                    g.name = "Enable Select Blocks After Paste";
                }
                else
                {
                    g.name = "Disable Select Blocks After Paste";
                }
            }));
            myGUIMenu.guiMenuElements = elements.ToArray();
            improvedGUI.guiMenuList = guiMenuList;
        }

        public void AddBlocksToSelection(List<BlockBehaviour> blocks)
        {
            // With no BlockSelectionMode in the scene, nothing is selected; OnExternal runs before
            // any blocks are added.
            BlockSelectionMode blockSelectionMode = FindObjectOfType<BlockSelectionMode>();
            if (blockSelectionMode == null) { return; }
            blockSelectionMode.OnExternal();
            string s = "";
            int errors = 0;
            for (int i = 0; i < blocks.Count; i++)
            {
                try
                {
                    TheGuysYouDespise.BuildingTools.Selection.SelectBlock(blocks[i].gameObject);
                }
                catch (Exception e)
                {
                    // A failing block is skipped and recorded with its index, and one message
                    // listing all failures is logged after the loop.
                    errors++;
                    s += "\n" + i + ": " + e;
                }
            }
            if (s != "")
            {
                ModConsole.AddMessage(LogType.Exception, "Tried adding Pasted blocks to selection, but failed at " + errors + " of " + blocks.Count + "!", s);
            }
        }

        public void SetNewRotation(float rotationAmount)
        {
            TheGuysYouDespise.BuildingTools.RotationKeyAmount = rotationAmount;
            // The field is looked up lazily and cached; while none exists, the search repeats on
            // each call, and the step is still set.
            if (stepNumberField == null)
            {
                stepNumberField = FindObjectOfType<StepNumberField>();
            }
            if (stepNumberField != null)
            {
                stepNumberField.ChangeMode();
            }
        }

        public BSGPaste GetPastaFromSelectedBlocks()
        {
            List<BlockInfo> blockInfo = new List<BlockInfo>();
            GameObject[] gameObjects = TheGuysYouDespise.BuildingTools.Selection.Blocks.ToArray();
            // The last selected object is the reference, so at least one block must be selected;
            // objects without a BlockBehaviour are skipped but can still serve as the reference.
            Transform lastBlockTransform = gameObjects[gameObjects.Length - 1].transform;
            for (int i = 0; i < gameObjects.Length; i++)
            {
                BlockBehaviour bb = gameObjects[i].GetComponent<BlockBehaviour>();
                if (bb != null)
                {
                    BlockInfo bi = BlockInfo.FromBlockBehaviour(bb);
                    // InverseTransformPoint undoes the reference block's position, rotation and
                    // scale, so the copy keeps its layout around the block it is pasted on.
                    bi.Position = lastBlockTransform.InverseTransformPoint(bi.Position);
                    // Rotation becomes relative to the reference, so a block turned the same way
                    // as the reference gets the identity rotation.
                    bi.Rotation = Quaternion.Inverse(lastBlockTransform.rotation) * bi.Rotation;
                    Vector3 scale = new Vector3();
                    // Each scale axis is divided by the reference block's local scale on the same
                    // axis, e.g. 2 over 0.5 gives 4, since pasting multiplies it back.
                    for (int j = 0; j < 3; j++)
                    {
                        scale[j] = bi.Scale[j] / lastBlockTransform.localScale[j];
                    }
                    bi.Scale = scale;
                    blockInfo.Add(bi);
                }
            }
            return new BSGPaste(blockInfo);
        }
    }
}
