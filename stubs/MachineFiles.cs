// Stand-in for the building game's machine descriptions and machine files (global namespace),
// written from what the mod calls. The files are one plain XML format of this stand-in's own:
// the machine's name, and per block its ID, Guid, position, rotation, scale and data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// Named vectors that mods keep on a block.
/// </summary>
public class BlockData
{
    private readonly Dictionary<string, Vector3> values = new Dictionary<string, Vector3>();

    public BlockData Clone()
    {
        BlockData copy = new BlockData();
        foreach (KeyValuePair<string, Vector3> pair in values) copy.values[pair.Key] = pair.Value;
        return copy;
    }

    public bool HasKey(string key) { return values.ContainsKey(key); }
    public Vector3 ReadVector3(string key) { return values[key]; }
    public void Write(string key, Vector3 value) { values[key] = value; }

    internal IEnumerable<KeyValuePair<string, Vector3>> All { get { return values; } }
}

public class BlockInfo
{
    public int ID;
    public Guid Guid;
    public Vector3 Position;
    public Quaternion Rotation = Quaternion.identity;
    public Vector3 Scale = new Vector3(1, 1, 1);
    public BlockData BlockData = new BlockData();

    public static BlockInfo FromBlockBehaviour(BlockBehaviour block)
    {
        return new BlockInfo
        {
            ID = block.GetBlockID(),
            Guid = block.Guid,
            Position = block.transform.position,
            Rotation = block.transform.rotation,
            Scale = block.transform.localScale,
            BlockData = block.blockData.Clone()
        };
    }
}

public class MachineInfo
{
    internal readonly string name;

    public MachineInfo(Vector3 position, Quaternion rotation, string name, List<BlockInfo> blocks)
    {
        this.name = name;
        Blocks = blocks;
    }

    public List<BlockInfo> Blocks;
}

public static class XmlSaver
{
    /// <summary>
    /// Raised before the file is written, so mods can add data to the blocks.
    /// </summary>
    public static event Action<MachineInfo> OnSave;

    /// <summary>
    /// Writes &lt;dataPath&gt;/SavedMachines/&lt;name&gt;.bsg.
    /// </summary>
    public static void Save(MachineInfo machineInfo)
    {
        OnSave?.Invoke(machineInfo);
        string folder = Path.Combine(Application.dataPath, "SavedMachines");
        Directory.CreateDirectory(folder);
        new XElement("Machine", new XAttribute("name", machineInfo.name),
            machineInfo.Blocks.Select(b => new XElement("Block",
                new XAttribute("id", b.ID), new XAttribute("guid", b.Guid),
                new XAttribute("position", Join(b.Position.x, b.Position.y, b.Position.z)),
                new XAttribute("rotation", Join(b.Rotation.x, b.Rotation.y, b.Rotation.z, b.Rotation.w)),
                new XAttribute("scale", Join(b.Scale.x, b.Scale.y, b.Scale.z)),
                b.BlockData.All.Select(d => new XElement("Data", new XAttribute("key", d.Key), new XAttribute("value", Join(d.Value.x, d.Value.y, d.Value.z)))))))
            .Save(Path.Combine(folder, machineInfo.name + ".bsg"));
    }

    internal static void Reset()
    {
        OnSave = null;
    }

    public static bool IsBsgFormat(string path) { return Path.GetExtension(path) == ".bsg"; }
    public static bool IsXmlFormat(string path) { return Path.GetExtension(path) == ".xml"; }

    private static string Join(params float[] values)
    {
        return string.Join(" ", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// Reads a machine file; a file that cannot be read is logged and gives null.
    /// </summary>
    internal static MachineInfo Read(string name, string path)
    {
        try
        {
            XElement machine = XElement.Load(path);
            List<BlockInfo> blocks = machine.Elements("Block").Select(e =>
            {
                float[] p = Split(e, "position"), r = Split(e, "rotation"), s = Split(e, "scale");
                BlockInfo block = new BlockInfo
                {
                    ID = (int)e.Attribute("id"),
                    Guid = Guid.Parse((string)e.Attribute("guid")),
                    Position = new Vector3(p[0], p[1], p[2]),
                    Rotation = new Quaternion(r[0], r[1], r[2], r[3]),
                    Scale = new Vector3(s[0], s[1], s[2])
                };
                foreach (XElement data in e.Elements("Data"))
                {
                    float[] v = Split(data, "value");
                    block.BlockData.Write((string)data.Attribute("key"), new Vector3(v[0], v[1], v[2]));
                }
                return block;
            }).ToList();
            return new MachineInfo(Vector3.zero, Quaternion.identity, name ?? (string)machine.Attribute("name"), blocks);
        }
        catch (Exception e)
        {
            Debug.LogError("Could not read the machine file " + path + ": " + e.Message);
            return null;
        }
    }

    private static float[] Split(XElement element, string attribute)
    {
        return ((string)element.Attribute(attribute)).Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
    }
}

public static class XmlLoader
{
    /// <summary>
    /// Raised after a machine has been loaded into the building scene.
    /// </summary>
    public static event Action<MachineInfo> OnLoad;

    public static MachineInfo LoadFullPath(string path)
    {
        return XmlSaver.Read(null, path);
    }

    internal static void RaiseOnLoad(MachineInfo machineInfo)
    {
        OnLoad?.Invoke(machineInfo);
    }

    internal static void Reset()
    {
        OnLoad = null;
    }
}

public static class MachineFormatConverter
{
    public static MachineInfo ConvertBsgToMachineInfo(string name, string path)
    {
        return XmlSaver.Read(name, path);
    }
}
