/*
 * Loads a saved machine as a list of blocks and spawns copies of them placed relative to a chosen
 * block's position, rotation and scale. One constructor takes the path of a machine file; the
 * other first saves the given blocks as a machine and copies that file into the BSGPasta folder
 * under SavedMachines. GetPaste reads the file once and caches the block list, PasteOn builds on
 * that list, and Kill drops the cache.
 */
using System;
using System.Collections.Generic;

using System.IO;

using UnityEngine;

namespace PrecisionBuildingProject2
{
    class BSGPaste
    {
        private string path;
        private string relativePath;

        private List<BlockInfo> spawn = null;

        public BSGPaste(string path)
        {
            spawn = null;
            this.path = path;
            this.relativePath = "BSGPasta/" + Path.GetFileNameWithoutExtension(path);
        }

        public BSGPaste(List<BlockInfo> blockInfo)
        {
            MachineInfo mi = new MachineInfo(Vector3.zero, Quaternion.identity, "PreviousBSGPastaMadeFromSelection", blockInfo);
            XmlSaver.Save(mi);
            path = Application.dataPath + "/SavedMachines/BSGPasta/PreviousBSGPastaMadeFromSelection.bsg";
            // XmlSaver.Save writes into SavedMachines; the file is then copied into the BSGPasta
            // folder, replacing any earlier copy with the same name.
            File.Copy(Application.dataPath + "/SavedMachines/PreviousBSGPastaMadeFromSelection.bsg", path, true);
            relativePath = "BSGPasta/PreviousBSGPastaMadeFromSelection";
        }

        public List<BlockBehaviour> PasteOn(Transform blockToPasteOn)
        {
            List<BlockInfo> blocks = GetPaste();
            List<BlockBehaviour> spawned = new List<BlockBehaviour>();
            if (blocks != null)
            {
                Machine active = Machine.Active();
                for (int i = 0; i < blocks.Count; i++)
                {
                    BlockInfo blockInfo = new BlockInfo();
                    blockInfo.ID = blocks[i].ID;
                    // BlockData is cloned so blocks added to the machine don't share data with the
                    // cached list that later pastes reuse.
                    blockInfo.BlockData = blocks[i].BlockData.Clone();
                    blockInfo.Position = blocks[i].Position;
                    blockInfo.Rotation = blocks[i].Rotation;
                    blockInfo.Scale = blocks[i].Scale;

                    BlockBehaviour spawnedBlock = null;
                    try
                    {
                        // A block that fails to add is logged and skipped; the rest of the paste
                        // goes on.
                        spawnedBlock = active.AddBlock(blockInfo);
                    }
                    catch (Exception e)
                    {
                        spaar.ModLoader.ModConsole.AddMessage(LogType.Exception, "安装模块时发生了错误: ", e + "");
                        continue;
                    }
                    if (spawnedBlock != null)
                    {
                        spawned.Add(spawnedBlock);
                        PrecisionBuilding.blocksToIgnore.Add(spawnedBlock.transform);
                    }
                }

                // A new GameObject sits at the origin with no rotation and unit scale, and
                // reparenting keeps world poses, so moving it makes the saved positions relative
                // to the target: a block saved at (0, 1, 0), pasted on one at (5, 0, 0) with scale
                // 2 and no rotation, ends at (5, 2, 0).
                Transform pivot = new GameObject("临时物体").transform;

                List<Transform> parents = new List<Transform>();
                for (int i = 0; i < spawned.Count; i++)
                {
                    parents.Add(spawned[i].transform.parent);
                    spawned[i].transform.parent = pivot;
                }
                pivot.position = blockToPasteOn.position;
                pivot.rotation = blockToPasteOn.rotation;
                pivot.localScale = blockToPasteOn.localScale;
                for (int i = 0; i < spawned.Count; i++)
                {
                    // Original parents are restored after the move, so the blocks keep their new
                    // world poses and the pivot can be destroyed.
                    spawned[i].transform.parent = parents[i];
                }

                UnityEngine.Object.Destroy(pivot.gameObject);
            }
            else
            {
                Debug.LogError("尝试粘贴时发生错误!");
            }

            return spawned;
        }

        public List<BlockInfo> GetPaste()
        {
            if (spawn != null) return spawn;

            bool isBsg = XmlSaver.IsBsgFormat(path);
            bool isXml = XmlSaver.IsXmlFormat(path);
            MachineInfo mi = null;
            if (isBsg)
            {
                mi = MachineFormatConverter.ConvertBsgToMachineInfo("PreviousBSGPastaMadeFromSelection", path);
            }
            else if (isXml)
            {
                mi = XmlLoader.LoadFullPath(path);
            }

            // A file in neither format, or one that fails to load, gives null, which PasteOn
            // reports as an error.
            if (mi == null)
            {
                return null;
            }

            spawn = mi.Blocks;

            return spawn;
        }

        public void Kill()
        {
            // Lets go of the loaded blocks; the next paste reads the file again.
            spawn = null;
        }
    }

}
