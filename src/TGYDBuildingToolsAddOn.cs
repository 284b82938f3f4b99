/*
 * Forwards selection, rotation-step and copy requests to a TGYDBuildingToolsAddOnFix component,
 * which it adds to its own GameObject in Start, so these calls need Start to have run first. Start
 * also hands over the rotation step held by the PrecisionBuilding component on the same object.
 */
using System.Collections.Generic;
using UnityEngine;
using spaar.ModLoader;
using Modding;
using TheGuysYouDespise;

namespace PrecisionBuildingProject2
{
    class TGYDBuildingToolsAddOn : MonoBehaviour
    {
        TGYDBuildingToolsAddOnFix tgydBuildingToolsAddOnFix;
        public void Start()
        {
            tgydBuildingToolsAddOnFix = gameObject.AddComponent<TGYDBuildingToolsAddOnFix>();
            // The step restored from the settings goes to the tools at once.
            SetNewRotation(GetComponent<PrecisionBuilding>().rotationAmount);
        }

        public void AddBlocksToSelection(List<BlockBehaviour> blocks)
        {
            tgydBuildingToolsAddOnFix.AddBlocksToSelection(blocks);
        }

        public void SetNewRotation(float rotationAmount)
        {
            tgydBuildingToolsAddOnFix.SetNewRotation(rotationAmount);
        }

        public BSGPaste GetPastaFromSelectedBlocks()
        {
            return tgydBuildingToolsAddOnFix.GetPastaFromSelectedBlocks();
        }
    }
}
