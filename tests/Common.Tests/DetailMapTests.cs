/*
 * Exercises the detail-map encoder, the decoder and the layer helpers on seeded random int maps,
 * comparing decoded output with maps built by hand. The cases are whole-layer snapshots, truncated
 * input, and one patch diff decoded four ways: into a full layer array, clipped to bounds, and as
 * a region with or without bounds. Further cases cover equal maps, layers removed on the receiving
 * side and reported through a PaletteDiffQueue, and the extend, remove and checksum helpers. One
 * decoder instance decodes the same diff bytes several times in a row.
 */
using System;
using VALSANO.SceneFusion;
using Xunit;

public class DetailMapTests
{
    static int[,] RandomMap(int width, int height, int max, int seed)
    {
        var random = new Random(seed);
        var map = new int[width, height];
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                map[x, y] = random.Next(3) == 0 ? random.Next(max + 1) : x / 3;
        return map;
    }

    /// <summary>
    /// Clone of an int array yields a separate array, so editing the copy leaves the source
    /// unchanged.
    /// </summary>
    static int[,] Copy(int[,] map) { return (int[,])map.Clone(); }

    [Fact]
    public void WholeMapsRoundTrip()
    {
        // An ordinary layer, an all-zero layer and a layer with values up to 200 check the round
        // trip across differing value ranges.
        var maps = new[] { RandomMap(16, 16, 15, 1), new int[16, 16], RandomMap(16, 16, 200, 2) };
        int[][,] decoded = new DetailMapDecoder().Decode(new DetailMapEncoder().Encode(maps), 16);
        Assert.Equal(maps, decoded);
        // An empty layer array still encodes to data that decodes to an empty array rather than
        // null.
        Assert.Empty(new DetailMapDecoder().Decode(new DetailMapEncoder().Encode(new int[0][,]), 16));
    }

    [Fact]
    public void TruncatedDataGivesNull()
    {
        byte[] data = new DetailMapEncoder().Encode(new[] { RandomMap(8, 8, 15, 1) });
        Assert.Null(new DetailMapDecoder().Decode(new byte[0], 8));
        // data[..^4] drops the last four bytes, and short input is expected to give null rather
        // than a partial result.
        Assert.Null(new DetailMapDecoder().Decode(data[..^4], 8));
    }

    [Fact]
    public void EditsApplyInAllFourForms()
    {
        int[,] before = RandomMap(12, 12, 9, 3);
        int[,] patch = RandomMap(4, 5, 9, 4);
        int[,] after = Copy(before);
        for (int x = 0; x < 4; x++) for (int y = 0; y < 5; y++) after[x + 6, y + 2] = patch[x, y];

        int[,] sender = Copy(before);
        // Layer index 1 and offset (6, 2) place the 4x5 patch at x 6..9, y 2..6, and by default
        // the patch is also written into sender.
        byte[] diff = new DetailMapEncoder().Encode(sender, patch, 1, 6, 2);
        Assert.Equal(after, sender); // updateMap1

        var decoder = new DetailMapDecoder();
        var maps = new[] { new int[12, 12], Copy(before) };
        // Form one applies the diff to a whole layer array with an empty queue, so only maps[1]
        // changes.
        decoder.Decode(diff, maps, new PaletteDiffQueue());
        Assert.Equal(after, maps[1]);

        var bounds = new IntBounds { X = 7, Y = 0, Width = 5, Height = 4 };
        maps = new[] { new int[12, 12], Copy(before) };
        // Form two clips the patch to the bounds, so only cells the bounds contain take new values
        // and the rest keep their old values.
        decoder.Decode(diff, maps, null, bounds);
        for (int x = 0; x < 12; x++)
            for (int y = 0; y < 12; y++)
                Assert.Equal(bounds.Contains(x, y) ? after[x, y] : before[x, y], maps[1][x, y]);

        // Form three returns only the patch-sized region with its layer and offset, and a cell is
        // -1 wherever the patch value equals the old one.
        int[,] region = decoder.Decode(diff, null, out int index, out int offsetX, out int offsetY);
        Assert.Equal((1, 6, 2), (index, offsetX, offsetY));
        for (int x = 0; x < 4; x++)
            for (int y = 0; y < 5; y++)
                Assert.Equal(patch[x, y] == before[x + 6, y + 2] ? -1 : patch[x, y], region[x, y]);

        // Form four returns a region shaped like the bounds (5 wide, 4 high) and anchored at their
        // corner, with -1 for any cell the diff leaves unchanged.
        region = decoder.Decode(diff, null, bounds, out index);
        Assert.Equal(7, bounds.X);
        Assert.Equal(1, index);
        for (int x = 0; x < 5; x++)
            for (int y = 0; y < 4; y++)
            {
                bool changed = after[x + 7, y] != before[x + 7, y];
                Assert.Equal(changed ? after[x + 7, y] : -1, region[x, y]);
            }
    }

    [Fact]
    public void EqualMapsGiveNoDiffAndUpdateMap1CanBeOff()
    {
        int[,] map = RandomMap(6, 6, 5, 5);
        // Identical maps give null rather than an empty array.
        Assert.Null(new DetailMapEncoder().Encode(Copy(map), Copy(map), 0, 0, 0));

        int[,] sender = Copy(map);
        int[,] changed = Copy(map);
        changed[2, 3] = 99;
        // With the last argument false, sender stays as it was even though a diff is produced.
        Assert.NotNull(new DetailMapEncoder().Encode(sender, changed, 0, 0, 0, false));
        Assert.Equal(map, sender);
    }

    [Fact]
    public void DroppedOrShiftedLayers()
    {
        int[,] map = new int[4, 4];
        int[,] changed = new int[4, 4];
        changed[1, 1] = 3;
        byte[] diff = new DetailMapEncoder().Encode(Copy(map), changed, 1, 0, 0);
        var decoder = new DetailMapDecoder();

        var dropped = new PaletteDiffQueue();
        dropped.Enqueue(1); // layer 1 was removed here
        var maps = new[] { new int[4, 4], new int[4, 4] };
        // The queue says local layer 1 is gone, so the diff for layer 1 is discarded, both maps
        // stay zero, and the region forms return null with a negative index.
        decoder.Decode(diff, maps, dropped);
        Assert.Equal(new int[4, 4], maps[0]);
        Assert.Equal(new int[4, 4], maps[1]);
        Assert.Null(decoder.Decode(diff, dropped, out int index, out _, out _));
        Assert.Null(decoder.Decode(diff, dropped, new IntBounds { Width = 4, Height = 4 }, out index));
        Assert.True(index < 0);

        var shifted = new PaletteDiffQueue();
        shifted.Enqueue(0); // layer 0 was removed here, so layer 1 is now 0
        maps = new[] { new int[4, 4] };
        // After local layer 0 is removed, the sender's layer 1 maps to local index 0, so the
        // change at (1, 1) lands in maps[0].
        decoder.Decode(diff, maps, shifted, new IntBounds { Width = 4, Height = 4 });
        Assert.Equal(3, maps[0][1, 1]);
    }

    [Fact]
    public void DetailLayers()
    {
        int[,] a = RandomMap(2, 2, 15, 6), b = RandomMap(2, 2, 15, 7);
        // Extend inserts an all-zero layer of the given size at index 1, and with index 9, past
        // the end, b still sits at index 1 as the same object.
        int[][,] extended = DetailMapUtils.Extend(new[] { a, b }, 1, 2);
        Assert.Equal(new[] { a, new int[2, 2], b }, extended);
        Assert.Same(b, DetailMapUtils.Extend(new[] { a, b }, 9, 2)[1]);
        Assert.Equal(new[] { a, b }, DetailMapUtils.Remove(extended, 1));
        Assert.Null(DetailMapUtils.Extend(null, 0, 2));

        // The checksum is 16 bytes and depends on the content, not on which arrays are passed, and
        // flipping one bit in one cell changes it.
        byte[] checksum = DetailMapUtils.Checksum(new[] { a, b });
        Assert.Equal(16, checksum.Length);
        Assert.Equal(checksum, DetailMapUtils.Checksum(new[] { Copy(a), Copy(b) }));
        b[1, 1] ^= 1;
        Assert.NotEqual(checksum, DetailMapUtils.Checksum(new[] { a, b }));
    }
}
