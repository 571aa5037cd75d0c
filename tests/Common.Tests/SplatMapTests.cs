/*
 * Checks the splat-map encoder, its decoder and SplatMapUtils on float maps that hold one weight
 * per texture in the third dimension. As with detail maps, a whole map round trips (and sets
 * Progress), and one patch diff is decoded four ways: whole map, clipped to bounds, as a region
 * and as a bounded region. Further cases check that equal or ill-fitting patches give no diff and
 * that texture removal on the receiving side renormalizes the remaining weights. The extend and
 * remove helpers are also tested. There is no layer index here, because all textures share one
 * array.
 */
using System;
using VALSANO.SceneFusion;
using Xunit;

public class SplatMapTests
{
    /// <summary>
    /// Each mix sums to one, and the small fixed set gives the encoder repeated mixes.
    /// </summary>
    static readonly float[][] Mixes = { new[] { 1f, 0, 0 }, new[] { 0, 1f, 0 }, new[] { 0, 0, 1f }, new[] { 0.5f, 0.25f, 0.25f }, new[] { 0, 0.75f, 0.25f } };

    static float[,,] RandomMap(int width, int height, int seed)
    {
        var random = new Random(seed);
        var map = new float[width, height, 3];
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
            {
                // Half of the cells take a random mix and the rest take mix x % 5, so whole
                // columns repeat.
                float[] mix = Mixes[random.Next(2) == 0 ? random.Next(Mixes.Length) : x % Mixes.Length];
                for (int k = 0; k < 3; k++) map[x, y, k] = mix[k];
            }
        return map;
    }

    static float[,,] Copy(float[,,] map) { return (float[,,])map.Clone(); }

    [Fact]
    public void WholeMapRoundTripsWithProgress()
    {
        float[,,] map = RandomMap(16, 16, 1);
        var encoder = new SplatMapEncoder();
        byte[] data = encoder.Encode(map);
        // Progress is 1 once the whole map is encoded.
        Assert.Equal(1f, encoder.Progress);
        Assert.Equal(map, new SplatMapDecoder().Decode(data, 16));
        // Cutting off the last 8 bytes must give null.
        Assert.Null(new SplatMapDecoder().Decode(data[..^8], 16));
    }

    [Fact]
    public void EditsApplyInAllFourForms()
    {
        float[,,] before = RandomMap(10, 10, 2);
        float[,,] patch = RandomMap(4, 3, 3);
        float[,,] after = Copy(before);
        for (int x = 0; x < 4; x++) for (int y = 0; y < 3; y++) for (int k = 0; k < 3; k++) after[x + 5, y + 6, k] = patch[x, y, k];

        float[,,] sender = Copy(before);
        // The offset (5, 6) puts the 4x3 patch at x 5..8, y 6..8, and sender is also updated.
        byte[] diff = new SplatMapEncoder().Encode(sender, patch, 5, 6);
        Assert.Equal(after, sender);

        var decoder = new SplatMapDecoder();
        float[,,] map = Copy(before);
        decoder.Decode(diff, map, new PaletteDiffQueue());
        Assert.Equal(after, map);

        var bounds = new IntBounds { X = 0, Y = 7, Width = 7, Height = 3 };
        map = Copy(before);
        // The bounds cover x 0..6, y 7..9, so only the patch cells with x 5..6 and y 7..8 change.
        decoder.Decode(diff, map, null, bounds);
        for (int x = 0; x < 10; x++)
            for (int y = 0; y < 10; y++)
                for (int k = 0; k < 3; k++)
                    Assert.Equal(bounds.Contains(x, y) ? after[x, y, k] : before[x, y, k], map[x, y, k]);

        // The region forms take the texture count, 3, to size the third dimension.
        float[,,] region = decoder.Decode(diff, 3, null, out int offsetX, out int offsetY);
        Assert.Equal((5, 6), (offsetX, offsetY));
        AssertRegion(region, 5, 6, before, after);

        // The bounds object is left as it was, with Y still 7.
        region = decoder.Decode(diff, 3, null, bounds);
        Assert.Equal(7, bounds.Y);
        AssertRegion(region, 0, 7, before, after);
    }

    // A decoded region holds the new mix where the map changed and -1 in texture 0 elsewhere.
    static void AssertRegion(float[,,] region, int offsetX, int offsetY, float[,,] before, float[,,] after)
    {
        for (int x = 0; x < region.GetLength(0); x++)
            for (int y = 0; y < region.GetLength(1); y++)
            {
                bool changed = Changed(before, after, x + offsetX, y + offsetY);
                for (int k = 0; k < 3; k++)
                    Assert.Equal(changed ? after[x + offsetX, y + offsetY, k] : k == 0 ? -1f : 0f, region[x, y, k]);
            }
    }

    [Fact]
    public void EqualOrMisfitMapsGiveNoDiff()
    {
        float[,,] map = RandomMap(4, 4, 4);
        var encoder = new SplatMapEncoder();
        Assert.Empty(encoder.Encode(Copy(map), Copy(map), 0, 0));
        // A patch at x = 2 that runs past the 4-wide map, or one with 2 textures instead of 3,
        // yields an empty array rather than null.
        Assert.Empty(encoder.Encode(Copy(map), RandomMap(3, 3, 5), 2, 0));
        Assert.Empty(encoder.Encode(Copy(map), new float[2, 2, 2], 0, 0));

        float[,,] sender = Copy(map);
        float[,,] changed = Copy(map);
        changed[1, 1, 0] = 0.5f;
        changed[1, 1, 1] = 0.5f;
        changed[1, 1, 2] = 0f;
        // With the last argument false, sender stays as it was.
        Assert.NotEmpty(encoder.Encode(sender, changed, 0, 0, false));
        Assert.Equal(map, sender);
    }

    [Fact]
    public void TexturesRemovedHereAreDroppedAndTheRestRenormalized()
    {
        float[,,] map = new float[3, 1, 3];
        for (int x = 0; x < 3; x++) map[x, 0, 0] = 1;
        float[,,] changed = new float[3, 1, 3];
        changed[0, 0, 0] = 0.5f; changed[0, 0, 1] = 0.25f; changed[0, 0, 2] = 0.25f;
        changed[1, 0, 2] = 1;
        changed[2, 0, 1] = 1;
        byte[] diff = new SplatMapEncoder().Encode(map, changed, 0, 0);

        var removed = new PaletteDiffQueue();
        // Local texture 2 is gone. Cell 0 (0.5, 0.25) renormalizes to (2/3, 1/3), cell 1 had all
        // its weight on texture 2 and falls back to texture 0, and cell 2 keeps (0, 1).
        removed.Enqueue(2); // texture 2 was removed here
        float[,,] local = new float[3, 1, 2];
        new SplatMapDecoder().Decode(diff, local, removed);

        Assert.Equal(new[] { 2f / 3, 1f / 3, 1, 0, 0, 1 }, new[] { local[0, 0, 0], local[0, 0, 1], local[1, 0, 0], local[1, 0, 1], local[2, 0, 0], local[2, 0, 1] });
    }

    [Fact]
    public void SplatLayers()
    {
        // Extending a map with no textures gives a weight of 1 to the new texture.
        float[,,] single = SplatMapUtils.Extend(new float[2, 2, 0], 0);
        Assert.Equal(1f, single[1, 1, 0]);

        float[,,] map = { { { 0.5f, 0.5f } } };
        // Inserting at 1 adds a zero-weight texture and keeps the others' weights.
        float[,,] extended = SplatMapUtils.Extend(map, 1);
        Assert.Equal(new float[,,] { { { 0.5f, 0f, 0.5f } } }, extended);
        Assert.Equal(map, SplatMapUtils.RemoveSplat(extended, 1));
        // Removing a texture renormalizes what is left, so (0.5, 0.5) becomes (1), and a remainder
        // that is all zero, as in (0, 1) minus texture 1, also becomes 1.
        Assert.Equal(new float[,,] { { { 1f } } }, SplatMapUtils.RemoveSplat(map, 0));
        Assert.Equal(new float[,,] { { { 1f } } }, SplatMapUtils.RemoveSplat(new float[,,] { { { 0f, 1f } } }, 1));
        Assert.Null(SplatMapUtils.RemoveSplat(null, 0));
    }

    static bool Changed(float[,,] a, float[,,] b, int x, int y)
    {
        // A cell counts as changed if any one of its texture weights differs.
        for (int k = 0; k < a.GetLength(2); k++) if (a[x, y, k] != b[x, y, k]) return true;
        return false;
    }
}
