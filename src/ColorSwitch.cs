/*
 * Keeps a color for each block, keyed by its Guid, and carries it through saving, loading and
 * simulation. On machine load the colors are read from each block's "Color" entry, on save they
 * are written back to it, and AddColor sets one directly and paints the block at once. After a
 * load or a simulation toggle, FixedUpdate waits three steps and then paints every block that has
 * a stored color. The three event handlers are subscribed in OnEnable and removed in OnDisable.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace PrecisionBuildingProject2
{
    public class ColorSwitch : MonoBehaviour
    {
        public Dictionary<Guid, Color> colors;

        public void OnEnable()
        {
            if (colors == null) colors = new Dictionary<Guid, Color>();
            XmlLoader.OnLoad += OnLoad;
            XmlSaver.OnSave += OnSave;
            spaar.ModLoader.Game.OnSimulationToggle += OnSimulate;
        }

        public void OnSimulate(bool simulating)
        {
            waitFrames = 3;
        }

        public void OnDisable()
        {
            XmlLoader.OnLoad -= OnLoad;
            XmlSaver.OnSave -= OnSave;
            spaar.ModLoader.Game.OnSimulationToggle -= OnSimulate;
        }

        /// <summary>
        /// -1 means idle. Set to 3, it counts down one per FixedUpdate and the colors are painted
        /// on the third step, when it reaches 0, not inside the event that set it.
        /// </summary>
        private int waitFrames = -1;

        public void FixedUpdate()
        {
            if (waitFrames > 0)
            {
                waitFrames--;
                if (waitFrames == 0)
                {
                    // If no colors exist yet, this pass only creates the dictionary and paints
                    // nothing.
                    if (colors == null)
                    {
                        colors = new Dictionary<Guid, Color>();
                    }
                    else
                    {
                        if (StatMaster.isSimulating)
                        {
                            List<BlockBehaviour> blocks = Machine.Active().Blocks;
                            List<BlockBehaviour> bBlocks = Machine.Active().BuildingBlocks;
                            // In simulation, blocks and building blocks are paired by index and
                            // the color is looked up by the building block's Guid; the shorter
                            // list sets how many are painted.
                            for (int i = 0; i < blocks.Count && i < bBlocks.Count; i++)
                            {
                                if (blocks[i] != null)
                                {
                                    if (colors.ContainsKey(bBlocks[i].Guid))
                                    {
                                        Renderer[] renderers = blocks[i].GetComponentsInChildren<Renderer>();
                                        Color c = colors[bBlocks[i].Guid];
                                        for (int j = 0; j < renderers.Length; j++)
                                        {
                                            // Renderer.material gives each renderer its own
                                            // material instance, so only this block's renderers
                                            // change color.
                                            renderers[j].material.color = c;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            List<BlockBehaviour> blocks = Machine.Active().Blocks;
                            foreach (BlockBehaviour block in blocks)
                            {
                                if (colors.ContainsKey(block.Guid))
                                {
                                    Color c = colors[block.Guid];
                                    Renderer[] renderers = block.GetComponentsInChildren<Renderer>();
                                    for (int i = 0; i < renderers.Length; i++)
                                    {
                                        renderers[i].material.color = c;
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Stores or replaces the block's color and paints the renderers under the given transform
        /// right away.
        /// </summary>
        public void AddColor(Transform block, BlockBehaviour blockBehaviour, Color color)
        {
            if (colors == null) colors = new Dictionary<Guid, Color>();

            if (colors.ContainsKey(blockBehaviour.Guid))
            {
                colors[blockBehaviour.Guid] = color;
            }
            else
            {
                colors.Add(blockBehaviour.Guid, color);
            }
            Renderer[] renderers = block.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].material.color = color;
            }
        }

        public void OnLoad(MachineInfo machineInfo)
        {
            waitFrames = 3;
            // A fresh dictionary, so colors of the previously loaded machine are dropped; if two
            // blocks share a Guid the last one read wins.
            colors = new Dictionary<Guid, Color>();
            List<BlockInfo> blocks = machineInfo.Blocks;
            foreach (BlockInfo blockInfo in blocks)
            {
                if (blockInfo.BlockData.HasKey("Color"))
                {
                    // The stored Vector3 becomes a Vector4 with w = 0, so a loaded color has alpha
                    // 0; saving writes only r, g and b.
                    Color color = (Vector4)blockInfo.BlockData.ReadVector3("Color");

                    if (colors.ContainsKey(blockInfo.Guid))
                    {
                        colors[blockInfo.Guid] = color;
                    }
                    else
                    {
                        colors.Add(blockInfo.Guid, color);
                    }
                }
            }
        }

        public void OnSave(MachineInfo machineInfo)
        {
            if (colors == null)
            {
                colors = new Dictionary<Guid, Color>();
            }
            else
            {
                try
                {
                    // Only blocks with a stored color get a "Color" entry; an exception is logged
                    // here rather than passed to the caller, and the remaining blocks are skipped.
                    foreach (BlockInfo blockInfo in machineInfo.Blocks)
                    {
                        if (colors.ContainsKey(blockInfo.Guid))
                        {
                            blockInfo.BlockData.Write("Color", (Vector3)(Vector4)colors[blockInfo.Guid]);
                        }
                    }
                }
                catch (Exception e)
                {
                    spaar.ModLoader.ModConsole.AddMessage(LogType.Error, "保存颜色时出现错误!", e.ToString());
                }
            }
        }
    }
}
