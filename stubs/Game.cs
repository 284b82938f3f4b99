// Stand-in for the building game's own classes (global namespace), written from what the mod
// calls: the placing tool, the machine with its blocks, undo steps and simulation copies, block
// prefabs with skins, and the block-key mapper.
using System;
using System.Collections.Generic;
using System.Linq;
using spaar.ModLoader;
using UnityEngine;

/// <summary>
/// The placing tool of the building scene.
/// </summary>
public class AddPiece : SingleInstance<AddPiece>
{
    /// <summary>
    /// Degrees about the placed block's forward axis.
    /// </summary>
    public float rotationAmount;

    public int BlockType { get; private set; }

    public void SetBlockType(int blockType)
    {
        BlockType = blockType;
    }

    /// <summary>
    /// Where a block sits relative to the point it is attached at.
    /// </summary>
    public static class PlacementOffset
    {
        internal static Vector3 position;
        internal static Quaternion rotation = Quaternion.identity;

        public static void Set(Vector3 position, Quaternion rotation)
        {
            PlacementOffset.position = position;
            PlacementOffset.rotation = rotation;
        }

        public static void Reset()
        {
            Set(Vector3.zero, Quaternion.identity);
        }
    }

    // Each R press turns by 90 degrees, or by the building tools' step when they are loaded.
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            rotationAmount += GameObject.Find(TheGuysYouDespise.BuildingTools.ObjectName) != null ? TheGuysYouDespise.BuildingTools.RotationKeyAmount : 90;
        }
    }
}

/// <summary>
/// The parent of the block objects.
/// </summary>
public class MachineObjectTracker : SingleInstance<MachineObjectTracker>
{
}

public class Machine : MonoBehaviour
{
    private bool ready;
    private readonly List<BlockBehaviour> buildingBlocks = new List<BlockBehaviour>();
    private readonly List<BlockBehaviour> simulationBlocks = new List<BlockBehaviour>();

    public UndoSystem UndoSystem { get; private set; }

    /// <summary>
    /// The building scene's machine, or null until its Start has run.
    /// </summary>
    public static Machine Active()
    {
        Machine machine = FindObjectOfType<Machine>();
        return machine != null && machine.ready ? machine : null;
    }

    public List<BlockBehaviour> Blocks
    {
        get { return StatMaster.isSimulating ? new List<BlockBehaviour>(simulationBlocks) : BuildingBlocks; }
    }

    public List<BlockBehaviour> BuildingBlocks
    {
        get { return new List<BlockBehaviour>(buildingBlocks); }
    }

    // A new machine holds its starting block at the origin.
    private void Awake()
    {
        UndoSystem = new UndoSystem(this);
        buildingBlocks.Add(Spawn(new BlockInfo(), transform));
    }

    private void Start()
    {
        ready = true;
    }

    /// <summary>
    /// Spawns the block under the tracker (the machine sits on its object); the game announces it
    /// at the start of the next frame.
    /// An unknown block ID throws.
    /// </summary>
    public BlockBehaviour AddBlock(BlockInfo blockInfo)
    {
        BlockBehaviour block = Spawn(blockInfo, transform);
        buildingBlocks.Add(block);
        Game.placedBlocks.Add(block.transform);
        return block;
    }

    public BlockBehaviour AddBlock(Vector3 position, Quaternion rotation, int blockType)
    {
        return AddBlock(new BlockInfo { ID = blockType, Position = position, Rotation = rotation });
    }

    public void RemoveBlock(Transform block)
    {
        buildingBlocks.RemoveAll(b => b.transform == block);
        Destroy(block.gameObject);
    }

    /// <summary>
    /// Puts the machine's blocks back as a machine file gives them; nothing is announced.
    /// </summary>
    internal void Rebuild(List<BlockInfo> blocks)
    {
        foreach (BlockBehaviour block in buildingBlocks) Destroy(block.gameObject);
        buildingBlocks.Clear();
        foreach (BlockInfo blockInfo in blocks) buildingBlocks.Add(Spawn(blockInfo, transform));
    }

    /// <summary>
    /// Starting spawns one copy per building block, in the same order and pose, with a new Guid
    /// and the default colour; stopping destroys them. Then the game tells the mods.
    /// </summary>
    internal void ToggleSimulation()
    {
        StatMaster.isSimulating = !StatMaster.isSimulating;
        foreach (BlockBehaviour copy in simulationBlocks) Destroy(copy.gameObject);
        simulationBlocks.Clear();
        if (StatMaster.isSimulating)
        {
            foreach (BlockInfo blockInfo in buildingBlocks.Select(BlockInfo.FromBlockBehaviour))
            {
                blockInfo.Guid = Guid.Empty;
                simulationBlocks.Add(Spawn(blockInfo, null));
            }
        }
        Game.RaiseSimulationToggle(StatMaster.isSimulating);
    }

    private static BlockBehaviour Spawn(BlockInfo blockInfo, Transform parent)
    {
        if (!PrefabMaster.BlockPrefabs.ContainsKey(blockInfo.ID)) throw new ArgumentException("There is no block with ID " + blockInfo.ID);
        GameObject go = new GameObject("Block " + blockInfo.ID);
        go.transform.parent = parent;
        go.transform.position = blockInfo.Position;
        go.transform.rotation = blockInfo.Rotation;
        go.transform.localScale = blockInfo.Scale;
        go.AddComponent<Renderer>();
        go.AddComponent<Collider>();
        BlockBehaviour block = go.AddComponent<BlockBehaviour>();
        block.blockID = blockInfo.ID;
        block.Guid = blockInfo.Guid == Guid.Empty ? Guid.NewGuid() : blockInfo.Guid;
        block.blockData = blockInfo.BlockData.Clone();
        return block;
    }
}

/// <summary>
/// Keeps the machine's blocks as one step each time it is asked.
/// </summary>
public class UndoSystem
{
    private readonly Machine machine;
    internal readonly List<List<BlockInfo>> steps = new List<List<BlockInfo>>();

    internal UndoSystem(Machine machine)
    {
        this.machine = machine;
    }

    public void Snapshot()
    {
        steps.Add(machine.BuildingBlocks.Select(BlockInfo.FromBlockBehaviour).ToList());
    }
}

public class BlockBehaviour : MonoBehaviour
{
    internal int blockID;
    internal BlockData blockData = new BlockData();

    public Guid Guid;
    public VisualController VisualController = new VisualController();

    public int GetBlockID()
    {
        return blockID;
    }
}

public class GenericBlock : BlockBehaviour
{
}

/// <summary>
/// A block's look: a prefab's selectedSkin is the skin the player chose for its type; a block
/// shows the skin last given to UpdateVis.
/// </summary>
public class VisualController
{
    public string selectedSkin = "Default";
    internal string shownSkin = "Default";

    public void UpdateVis(string skin)
    {
        shownSkin = skin;
    }
}

public class BlockPrefab
{
    public VisualController VisualController = new VisualController();
}

public static class PrefabMaster
{
    public static Dictionary<int, BlockPrefab> BlockPrefabs = NewPrefabs();

    // A handful of block types; 0 is the starting block.
    internal static Dictionary<int, BlockPrefab> NewPrefabs()
    {
        return Enumerable.Range(0, 6).ToDictionary(id => id, id => new BlockPrefab());
    }
}

public static class StatMaster
{
    public static bool isSimulating;
}

/// <summary>
/// The block-key mapper, open while CurrentInstance is set.
/// </summary>
public class BlockMapper : MonoBehaviour
{
    public static BlockMapper CurrentInstance;
}
