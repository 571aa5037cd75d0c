// Does the engine's part through the UnityEngine stand-in, then uses the library as the plug-in does.
using System;
using System.Collections.Generic;
using System.IO;
using KS.Reactor;
using UnityEngine;
using VALSANO.SceneFusion;
using VALSANO.SceneFusion.Client;

class Program
{
    static void Main()
    {
        // As the engine
        var gameObject = new GameObject();
        // The stub's AddComponent calls the new component's OnEnable, so the flags printed next
        // are whatever adding the component left on the object.
        LockComponent lockComponent = gameObject.AddComponent<LockComponent>();
        Console.WriteLine("Locked object hide flags: " + gameObject.hideFlags);
        // DestroyImmediate takes the component off the object before calling its OnDestroy, so
        // this print shows the flags after that call.
        UnityEngine.Object.DestroyImmediate(lockComponent);
        Console.WriteLine("Unlocked object hide flags: " + gameObject.hideFlags);

        GUIHook hook = gameObject.AddComponent<GUIHook>();
        hook.OnDraw += () => Console.WriteLine("OnDraw called");
        // SendMessage calls OnGUI on each component still on the object; the LockComponent was
        // already removed above, so it gets no call.
        gameObject.SendMessage("OnGUI");

        MissingPrefab prefab = gameObject.AddComponent<MissingPrefab>();
        prefab.PrefabPath = "Prefabs/Crate";
        // This line prints only if MissingPrefab's OnDestroy, which DestroyImmediate below calls,
        // invokes the callback.
        prefab.DestroyCallback = script => Console.WriteLine("Missing prefab destroyed: " + script.PrefabPath);
        UnityEngine.Object.DestroyImmediate(prefab);

        gameObject.AddComponent<ksNote>();
        Console.WriteLine("Notes: " + ksNote.NoteList.Count);

        // As the library's caller
        float[,,] splat = new float[4, 4, 2];
        // Layer 0 is 1 for x of 0 and 1 and 0.25 for x of 2 and 3; layer 1 takes the rest, so the
        // two weights in every cell add up to 1.
        for (int x = 0; x < 4; x++)
            for (int y = 0; y < 4; y++)
            {
                splat[x, y, 0] = x < 2 ? 1 : 0.25f;
                splat[x, y, 1] = 1 - splat[x, y, 0];
            }
        byte[] splatData = new SplatMapEncoder().Encode(splat);
        float[,,] splatBack = new SplatMapDecoder().Decode(splatData, 4);
        // Cell (3, 0) went in as 0.25 and 0.75, so this print shows how closely the encoded bytes
        // keep those weights.
        Console.WriteLine("Splat map: " + splatData.Length + " bytes, cell (3, 0) back as " + splatBack[3, 0, 0] + " / " + splatBack[3, 0, 1]);

        int[,] detail = new int[4, 4];
        int[,] edit = { { 5, 5 }, { 5, 7 } };
        // A copy of the unedited map, standing for the receiver's map; Decode writes the diff into
        // it in place, which the print below shows.
        int[,] received = (int[,])detail.Clone();
        byte[] diff = new DetailMapEncoder().Encode(detail, edit, 0, 1, 1);
        new DetailMapDecoder().Decode(diff, new[] { received }, null);
        Console.WriteLine("Detail map after the edit: " + Rows(received));

        var trees = new List<TerrainTree>
        {
            new TerrainTree(new ksVector2(0.25f, 0.5f), new ksVector2(1, 1), 0, 128, 128, 128, 255, 0),
            new TerrainTree(new ksVector2(0.75f, 0.125f), new ksVector2(2, 3), 1.5f, 200, 100, 50, 255, 1),
        };
        // nextNum goes by ref, so Encode can change it and the caller keeps the new value for its
        // next call.
        uint nextNum = 1;
        byte[] treeData = new TreeEncoder().Encode(trees, 2, 42, ref nextNum);
        foreach (TerrainTree tree in new TreeDecoder().Decode(treeData, out int types))
        {
            Console.WriteLine("Tree " + tree.CreatorId + "/" + tree.Num + ": type " + tree.Type + " at (" + tree.Position.X + ", " + tree.Position.Y + "), scale " + tree.Scale.X + " x " + tree.Scale.Y);
        }

        var components = new List<ComponentInfo>
        {
            new ComponentInfo("Light") { ReferenceId = new ReferenceId(1, 2), Properties = new List<ComponentProperty> { new ComponentProperty { Value = new ksMultiType(7) } } },
            new ComponentInfo("Collider") { ReferenceId = new ReferenceId(1, 3), Properties = new List<ComponentProperty> { new ComponentProperty { Value = new ReferenceId(1, 2) } } },
        };
        var stream = new MemoryStream();
        // Deserialize must get the same transform id. Here (1, 2) and (1, 3) run on from (1, 1),
        // and ComponentTests shows that such ids take fewer bytes than ids that don't.
        new ComponentSerializer().Serialize(new BinaryWriter(stream), components, new ReferenceId(1, 1));
        // The writer left the position at the end, so it is rewound before reading back.
        stream.Position = 0;
        foreach (ComponentInfo info in new ComponentSerializer().Deserialize(new BinaryReader(stream), new ReferenceId(1, 1)))
        {
            ksMultiType value = info.GetValuePropertyAt(0).Value;
            // A ksMultiType that holds no reference converts to ReferenceId.None, so the type is
            // checked first, to print the Light's 7 as a number.
            string shown = value.Type == ksMultiType.Types.INT ? value.Int.ToString() : ((ReferenceId)value).ToString();
            Console.WriteLine("Component " + info.Name + " " + info.ReferenceId + ": property 0 = " + shown);
        }
    }

    /// <summary>
    /// Formats the map one first-index row at a time, cells joined by spaces and rows by " | "; for
    /// example {{1, 2}, {3, 4}} gives "1 2 | 3 4".
    /// </summary>
    static string Rows(int[,] map)
    {
        var rows = new List<string>();
        for (int x = 0; x < map.GetLength(0); x++)
        {
            var row = new List<string>();
            for (int y = 0; y < map.GetLength(1); y++) row.Add(map[x, y].ToString());
            rows.Add(string.Join(" ", row));
        }
        return string.Join(" | ", rows);
    }
}
