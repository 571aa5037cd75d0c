/*
 * Tests ComponentSerializer, EncoderUtils, ComponentInfo, ComponentProperty and ReferenceId by
 * building components, encoding them and checking what reads back. Whole lists go through a
 * BinaryWriter and BinaryReader with a shared transform id. Single components and array tails go
 * through byte arrays. The Value, Array and Named helpers build property trees whose order matches
 * the indexes that GetPropertyAt and its kin look up. Other cases cover truncated or bad input,
 * every ksMultiType kind, the order of syncer calls, and ReferenceId conversion and equality.
 */
using System.Collections.Generic;
using System.IO;
using KS.Reactor;
using VALSANO.SceneFusion;
using Xunit;

public class ComponentTests
{
    static ComponentProperty Value(ksMultiType value) { return new ComponentProperty { Value = value }; }

    /// <summary>
    /// ArraySize is set apart from the listed items, so an array can claim more slots than it
    /// holds, as the Light's array does with a size of 3 and two items.
    /// </summary>
    static ComponentProperty Array(int size, params ComponentProperty[] items)
    {
        return new ComponentProperty { ArraySize = size, Array = new List<ComponentProperty>(items) };
    }

    /// <summary>
    /// Properties keep the order given, and that order is the index that GetPropertyAt,
    /// GetValuePropertyAt and GetArrayPropertyAt use.
    /// </summary>
    static ComponentInfo Named(string name, ReferenceId id, params ComponentProperty[] properties)
    {
        return new ComponentInfo(name) { ReferenceId = id, Properties = new List<ComponentProperty>(properties) };
    }

    /// <summary>
    /// Both sides get the same transform id, because whether an id runs on is judged against it,
    /// and the stream is rewound between writing and reading.
    /// </summary>
    static List<ComponentInfo> RoundTrip(List<ComponentInfo> components, ReferenceId transform)
    {
        var stream = new MemoryStream();
        new ComponentSerializer().Serialize(new BinaryWriter(stream), components, transform);
        stream.Position = 0;
        return new ComponentSerializer().Deserialize(new BinaryReader(stream), transform);
    }

    [Fact]
    public void ComponentListRoundTripsOverAStream()
    {
        // No name, but an id and properties; the assertions expect such a component to come back
        // with IsInPrefab set.
        var prefab = new ComponentInfo { ReferenceId = new ReferenceId(5, 12), Properties = new List<ComponentProperty> { new ComponentProperty() } };
        var components = new List<ComponentInfo>
        {
            Named("Light", new ReferenceId(5, 11), Value(new ksMultiType(42)), Array(3, Value(new ksMultiType(1)), new ComponentProperty()), new ComponentProperty()),
            prefab,
            new ComponentInfo(), // destroyed
            new ComponentInfo(new ReferenceId(5, 13)), // no data, its id runs on across the destroyed one
            Named("Camera", new ReferenceId(7, 1)),
        };

        List<ComponentInfo> result = RoundTrip(components, new ReferenceId(5, 10));

        Assert.Equal(5, result.Count);
        Assert.Equal("Light", result[0].Name);
        Assert.Equal(new ReferenceId(5, 11), result[0].ReferenceId);
        Assert.Equal(42, result[0].GetValuePropertyAt(0).Value.Int);
        Assert.Equal(3, result[0].GetArrayPropertyAt(1).ArraySize);
        // The second argument indexes into the array property at index 1, so this reads the
        // array's first item.
        Assert.Equal(1, result[0].GetValuePropertyAt(1, 0).Value.Int);
        Assert.True(result[0].GetPropertyAt(1, 1).IsDefaultValue);
        Assert.True(result[0].GetPropertyAt(2).IsDefaultValue);
        Assert.True(result[1].IsInPrefab);
        Assert.Equal(new ReferenceId(5, 12), result[1].ReferenceId);
        Assert.True(result[2].IsDestroyed);
        // A component with an id but no data is not taken as destroyed; HasData and IsDestroyed
        // are told apart.
        Assert.False(result[3].HasData);
        Assert.False(result[3].IsDestroyed);
        Assert.Equal(new ReferenceId(5, 13), result[3].ReferenceId);
        Assert.Equal("Camera", result[4].Name);
        Assert.Equal(new ReferenceId(7, 1), result[4].ReferenceId);
    }

    [Fact]
    public void IdsThatRunOnAreNotWritten()
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        var components = new List<ComponentInfo> { Named("A", new ReferenceId(5, 11)) };
        new ComponentSerializer().Serialize(writer, components, new ReferenceId(5, 10));
        long runOn = stream.Length;
        // On a MemoryStream, SetLength(0) also moves the position back to 0, so the second write
        // starts afresh and the two lengths compare directly.
        stream.SetLength(0);
        new ComponentSerializer().Serialize(writer, components, new ReferenceId(6, 10));
        // With transform (5, 10) the id (5, 11) runs on, and with (6, 10) it does not; writing the
        // id that doesn't run on costs exactly 8 more bytes.
        Assert.Equal(runOn + 8, stream.Length);
    }

    [Fact]
    public void EmptyListAndTruncatedStream()
    {
        Assert.Empty(RoundTrip(new List<ComponentInfo>(), ReferenceId.None));

        var stream = new MemoryStream();
        new ComponentSerializer().Serialize(new BinaryWriter(stream), new List<ComponentInfo> { Named("A", new ReferenceId(1, 1), Value(new ksMultiType(3))) }, ReferenceId.None);
        // Cutting the last two bytes leaves the component unfinished, and Deserialize then gives
        // an empty list rather than throwing or returning a partial component.
        byte[] cut = stream.ToArray()[..^2];
        Assert.Empty(new ComponentSerializer().Deserialize(new BinaryReader(new MemoryStream(cut)), ReferenceId.None));
    }

    [Fact]
    public void EveryMultiTypeRoundTripsThroughEncoderUtils()
    {
        var values = new List<ksMultiType>
        {
            new ksMultiType(-7),
            new ksMultiType { Type = ksMultiType.Types.FLOAT, Float = 1.5f },
            new ksMultiType { Type = ksMultiType.Types.STRING, String = "héllo" },
            new ksMultiType { Type = ksMultiType.Types.BOOL, Bool = true },
            new ksMultiType { Type = ksMultiType.Types.UINT, UInt = 4000000000 },
            new ksMultiType { Type = ksMultiType.Types.BYTE, Byte = 200 },
            new ksMultiType { Type = ksMultiType.Types.LONG, Long = -5000000000 },
            new uint[] { 1, 2 },
            new ksMultiType { Type = ksMultiType.Types.INT_ARRAY, ArrayLength = 1, Data = new byte[] { 1, 2, 3, 4 } },
            new ksMultiType { Type = ksMultiType.Types.FLOAT_ARRAY, ArrayLength = 1, Data = new byte[] { 0, 0, 128, 63 } },
            new ksMultiType { Type = ksMultiType.Types.STRING_ARRAY, ArrayLength = 2, Data = new byte[] { 1, 65, 1, 66 } },
            new ksMultiType { Type = ksMultiType.Types.BOOL_ARRAY, ArrayLength = 9, Data = new byte[] { 0xFF, 1 } },
            new ksMultiType { Type = ksMultiType.Types.BYTE_ARRAY, ArrayLength = 3, Data = new byte[] { 7, 8, 9 } },
            new ksMultiType { Type = ksMultiType.Types.LONG_ARRAY, ArrayLength = 1, Data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 } },
            new ksMultiType { Type = (ksMultiType.Types)99, Data = new byte[] { 5, 6 } },
        };
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        foreach (ksMultiType value in values) EncoderUtils.WriteMultiType(writer, value);
        EncoderUtils.WriteMultiType(writer, null);
        stream.Position = 0;
        var reader = new BinaryReader(stream);
        foreach (ksMultiType value in values)
        {
            ksMultiType read = EncoderUtils.ReadMultiType(reader);
            Assert.Equal(value.Type, read.Type);
            // All scalar fields are compared as one tuple, so a value read back into the wrong
            // field fails even when its Type matches.
            Assert.Equal((value.Int, value.Float, value.String, value.Bool, value.UInt, value.Byte, value.Long),
                         (read.Int, read.Float, read.String, read.Bool, read.UInt, read.Byte, read.Long));
            Assert.Equal(value.Data, read.Data);
        }
        ksMultiType fromNull = EncoderUtils.ReadMultiType(reader);
        // A null written by WriteMultiType does not read back as null: ReadMultiType gives an INT
        // holding 0.
        Assert.Equal((ksMultiType.Types.INT, 0), (fromNull.Type, fromNull.Int));
        // The reader must end exactly at the end of the stream, so no value may leave unread bytes
        // behind.
        Assert.Equal(stream.Length, stream.Position);
    }

    [Fact]
    public void ComponentAndArrayTailRoundTripAsBits()
    {
        var serializer = new ComponentSerializer();
        ComponentInfo named = Named("Mesh", new ReferenceId(3, 9), Value(new ksMultiType(8)), Array(4, Value(new uint[] { 1 }), Value(new ksMultiType(2))), new ComponentProperty());

        // DeserializeComponent gets false here and true in the prefab test, matching the kind of
        // component being read.
        ComponentInfo read = serializer.DeserializeComponent(serializer.SerializeComponent(named), false);

        Assert.Equal("Mesh", read.Name);
        Assert.Equal(new ReferenceId(3, 9), read.ReferenceId);
        Assert.Equal(8, read.GetValuePropertyAt(0).Value.Int);
        Assert.Equal(4, read.GetArrayPropertyAt(1).ArraySize);
        Assert.Equal(new uint[] { 1 }, (uint[])read.GetValuePropertyAt(1, 0).Value);
        Assert.True(read.GetPropertyAt(2).IsDefaultValue);

        ComponentProperty received = Array(4, Value(new ksMultiType(0)));
        // SerializeArray gets a start of 1, so only the tail from item 1 is sent. The receiver
        // starts with one item and ends with two, and item 1 holds the sender's 2.
        serializer.DeserializeArray(serializer.SerializeArray(named.Properties[1], false, 1), false, received);
        Assert.Equal(2, received.Array.Count);
        Assert.Equal(2, received.Array[1].Value.Int);
    }

    [Fact]
    public void PrefabComponentsInBits()
    {
        var serializer = new ComponentSerializer();
        // The defaults sit at the top level and inside an array, next to a real value, so both
        // places are checked in prefab form.
        var prefab = new ComponentInfo { ReferenceId = new ReferenceId(1, 2), Properties = new List<ComponentProperty> { new ComponentProperty(), Array(1, new ComponentProperty()), Value(new ksMultiType(6)) } };

        ComponentInfo read = serializer.DeserializeComponent(serializer.SerializeComponent(prefab), true);
        Assert.True(read.IsInPrefab);
        Assert.True(read.GetPropertyAt(0).IsDefaultValue);
        Assert.True(read.GetPropertyAt(1, 0).IsDefaultValue);
        Assert.Equal(6, read.GetValuePropertyAt(2).Value.Int);

        // A parameterless ComponentInfo reads back as destroyed in prefab form too.
        ComponentInfo destroyed = serializer.DeserializeComponent(serializer.SerializeComponent(new ComponentInfo()), true);
        Assert.True(destroyed.IsDestroyed);
    }

    [Fact]
    public void BadBitDataGivesNullOrLeavesTheArray()
    {
        var serializer = new ComponentSerializer();
        byte[] data = serializer.SerializeComponent(Named("Mesh", new ReferenceId(3, 9), Value(new ksMultiType(8))));
        // Two bytes short, DeserializeComponent returns null rather than throwing.
        Assert.Null(serializer.DeserializeComponent(data[..^2], false));

        var value = Value(new ksMultiType(1));
        // The single byte is not a valid array, so DeserializeArray leaves the target's Array as
        // it was, which here is null.
        serializer.DeserializeArray(new byte[] { 1 }, false, value);
        Assert.Null(value.Array);
    }

    [Fact]
    public void PropertyLookupChecksKind()
    {
        ComponentInfo info = Named("Box", new ReferenceId(1, 1), Value(new ksMultiType(1)), Array(2, Value(new ksMultiType(2))));
        Assert.Equal(2, info.GetPropertyAt(1, 0).Value.Int);
        Assert.NotNull(info.GetArrayPropertyAt(1));
        // Each lookup checks the kind of property: a value lookup on an array gives null, as do an
        // array lookup on a value, an index into a value, an index past the end and a component
        // with no properties.
        Assert.Null(info.GetValuePropertyAt(1));
        Assert.Null(info.GetArrayPropertyAt(0));
        Assert.Null(info.GetPropertyAt(0, 0));
        Assert.Null(info.GetPropertyAt(5));
        Assert.Null(new ComponentInfo().GetPropertyAt(0));
    }

    /// <summary>
    /// Every call goes into a shared log, so the test can check the order of calls across parent
    /// and child.
    /// </summary>
    class Syncer : ISyncComponentProperty
    {
        public List<string> Log;
        public string Name;
        public void Sync(ComponentProperty property) { Log.Add("sync " + Name); }
        public void Commit(ComponentProperty property) { Log.Add("commit " + Name); }
        public void OnDestroy() { Log.Add("destroy " + Name); }
    }

    [Fact]
    public void PropertySyncingReachesTheSyncers()
    {
        var log = new List<string>();
        ComponentProperty child = Value(new ksMultiType(1));
        child.Syncer = new Syncer { Log = log, Name = "child" };
        ComponentProperty parent = Array(1, child);
        parent.Syncer = new Syncer { Log = log, Name = "parent" };

        parent.Sync();
        parent.Sync(true);
        parent.Commit();
        parent.OnDestroy();

        // Traced: Sync() reaches only the parent; Sync(true) goes on to the child after the
        // parent; Commit reaches only the parent; OnDestroy goes parent, then child.
        Assert.Equal(new[] { "sync parent", "sync parent", "sync child", "commit parent", "destroy parent", "destroy child" }, log);
    }

    [Fact]
    public void ReferenceIdsAsMultiTypes()
    {
        var id = new ReferenceId(4, 9);
        // A ReferenceId converts to a ksMultiType implicitly and back by an explicit cast; null,
        // or a value that holds no reference, casts back to None.
        ksMultiType value = id;
        Assert.Equal(id, (ReferenceId)value);
        Assert.Equal(ReferenceId.None, (ReferenceId)(ksMultiType)null);
        Assert.Equal(ReferenceId.None, (ReferenceId)new ksMultiType(3));

        var ids = new[] { new ReferenceId(1, 2), new ReferenceId(3, 4) };
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        // A filled array, an empty array and null are written in turn, and the reads below must
        // keep all three apart.
        EncoderUtils.WriteMultiType(writer, ReferenceId.ArrayToMultiType(ids));
        EncoderUtils.WriteMultiType(writer, ReferenceId.ArrayToMultiType(new ReferenceId[0]));
        EncoderUtils.WriteMultiType(writer, ReferenceId.ArrayToMultiType(null));
        stream.Position = 0;
        var reader = new BinaryReader(stream);
        Assert.Equal(ids, ReferenceId.ArrayFromMultiType(EncoderUtils.ReadMultiType(reader)));
        Assert.Empty(ReferenceId.ArrayFromMultiType(EncoderUtils.ReadMultiType(reader)));
        Assert.Null(ReferenceId.ArrayFromMultiType(EncoderUtils.ReadMultiType(reader)));

        Assert.True(new ReferenceId(1, 2) == ids[0]);
        // Equality and hash codes depend on the order of the two parts, so (2, 1) differs from (1,
        // 2), and Equals with an object of another type gives false.
        Assert.True(new ReferenceId(2, 1) != ids[0]);
        Assert.False(ids[0].Equals((object)"(1, 2)"));
        Assert.Equal(new ReferenceId(1, 2).GetHashCode(), ids[0].GetHashCode());
        Assert.NotEqual(new ReferenceId(2, 1).GetHashCode(), ids[0].GetHashCode());
    }
}
