/*
 * Checks TreeEncoder and TreeDecoder on local snapshots (which assign numbers), per-player
 * snapshots (which keep numbers), and add/remove diffs with local type removal. It also checks the
 * TreeUtils type shifts and conversion between TerrainTree and the engine's TreeInstance. Trees
 * are told apart by their creator and number, while Equals against a TreeInstance compares
 * position, scale and color.
 */
using System.Collections.Generic;
using System.Linq;
using KS.Reactor;
using UnityEngine;
using VALSANO.SceneFusion;
using Xunit;

public class TreeTests
{
    static TerrainTree Tree(float x, int type, uint num = 0, uint creator = 0, byte r = 10, byte g = 10, byte b = 10, byte a = 255, float height = 2)
    {
        return new TerrainTree(new ksVector2(x, 0.25f), new ksVector2(2, height), 1.5f, r, g, b, a, type, creator, num);
    }

    static void AssertSame(TerrainTree expected, TerrainTree actual)
    {
        Assert.Equal((expected.CreatorId, expected.Num, expected.Type), (actual.CreatorId, actual.Num, actual.Type));
        // Ids and type are compared directly, and geometry and color through CreateTreeInstance
        // and Equals.
        Assert.True(actual.Equals(expected.CreateTreeInstance()));
    }

    [Fact]
    public void LocalSnapshotNumbersTreesAndRoundTrips()
    {
        var trees = new List<TerrainTree> { Tree(0.5f, 1, r: 1, g: 2, b: 3, a: 4), Tree(0.75f, 0, height: 3), Tree(1f, 1) };
        uint nextNum = 1;
        // Each tree gets creator 7 and the next number, so the trees are numbered 1..3 and nextNum
        // ends at 4.
        byte[] data = new TreeEncoder().Encode(trees, 2, 7, ref nextNum);

        Assert.Equal(4u, nextNum);
        List<TerrainTree> decoded = new TreeDecoder().Decode(data, out int types);
        Assert.Equal(2, types);
        Assert.Equal(3, decoded.Count);
        foreach (TerrainTree tree in trees)
        {
            Assert.Equal(7u, tree.CreatorId);
            AssertSame(tree, decoded.Single(t => t.Num == tree.Num));
        }

        nextNum = 1;
        // An empty list round trips to an empty list.
        Assert.Empty(new TreeDecoder().Decode(new TreeEncoder().Encode(new List<TerrainTree>(), 2, 7, ref nextNum), out types));
    }

    [Fact]
    public void PlayerSnapshotKeepsNumsWhetherOrNotTheyRunOn()
    {
        var players = new Dictionary<uint, List<TerrainTree>>
        {
            [9] = new List<TerrainTree> { Tree(0.1f, 0, 5, 9), Tree(0.2f, 0, 6, 9), Tree(0.3f, 1, 7, 9) },
            [3] = new List<TerrainTree> { Tree(0.4f, 0, 4, 3), Tree(0.5f, 1, 2, 3), Tree(0.6f, 2, 8, 3) },
        };
        byte[] data = new TreeEncoder().Encode(players, 2);
        List<TerrainTree> decoded = new TreeDecoder().Decode(data, out int types);

        // Players come out in ascending creator order (3 before 9), each keeping its list order,
        // and both the non-consecutive numbers 4, 2 and the run 5, 6, 7 survive.
        Assert.Equal(new uint[] { 3, 3, 9, 9, 9 }, decoded.Select(t => t.CreatorId));
        Assert.Equal(new uint[] { 4, 2, 5, 6, 7 }, decoded.Select(t => t.Num));
        AssertSame(players[3][1], decoded[1]);
        // Truncated data gives an empty list rather than null.
        Assert.Empty(new TreeDecoder().Decode(data[..^4], out types));
    }

    [Fact]
    public void EditsRoundTripAndRemovedTypesAreDropped()
    {
        var added = new List<TerrainTree> { Tree(0.1f, 0), Tree(0.2f, 2) };
        var removed = new List<TerrainTree> { Tree(0, 0, 3, 4), Tree(0, 0, 8, 5) };
        uint nextNum = 10;
        // The added trees get numbers 10 and 11, and the removed ones are sent as (creator,
        // number) pairs, read back as 4, 3, 5, 8.
        byte[] diff = new TreeEncoder().Encode(added, removed, 3, 6, ref nextNum);

        new TreeDecoder().Decode(diff, null, 3, out List<TerrainTree> addedHere, out uint[] removedIds);
        Assert.Equal(new uint[] { 4, 3, 5, 8 }, removedIds);
        AssertSame(added[0], addedHere[0]);
        AssertSame(added[1], addedHere[1]);
        Assert.Equal(new uint[] { 10, 11 }, addedHere.Select(t => t.Num));

        var palette = new PaletteDiffQueue();
        palette.Enqueue(0); // type 0 was removed here
        // With local type 0 gone, the added tree of type 0 is dropped and the tree of type 2
        // becomes type 1.
        new TreeDecoder().Decode(diff, palette, 2, out addedHere, out removedIds);
        Assert.Equal((11u, 1), (addedHere.Single().Num, addedHere.Single().Type));

        diff = new TreeEncoder().Encode(new List<TerrainTree>(), new List<TerrainTree>(), 3, 6, ref nextNum);
        new TreeDecoder().Decode(diff, null, 3, out addedHere, out removedIds);
        Assert.Empty(addedHere);
        Assert.Empty(removedIds);
        // Empty input still gives an empty removedIds array.
        new TreeDecoder().Decode(new byte[0], null, 3, out addedHere, out removedIds);
        Assert.Empty(removedIds);
    }

    [Fact]
    public void TreeTypesAndEngineTrees()
    {
        var trees = new List<TerrainTree> { Tree(0, 0), Tree(0, 1), Tree(0, 2) };
        // Inserting type 1 moves types 1 and up by one, giving 0, 2, 3. Removing type 2 then drops
        // that tree and moves 3 down to 2.
        TreeUtils.InsertTreeType(trees, 1);
        Assert.Equal(new[] { 0, 2, 3 }, trees.Select(t => t.Type));
        TreeUtils.RemoveTreeType(trees, 2);
        Assert.Equal(new[] { 0, 2 }, trees.Select(t => t.Type));

        var instance = new TreeInstance
        {
            position = new Vector3(0.5f, 9, 0.25f), widthScale = 2, heightScale = 3, rotation = 1,
            color = new Color32(1, 2, 3, 4), lightmapColor = new Color32(0, 0, 0, 0), prototypeIndex = 5,
        };
        // The converted tree equals both the source (y = 9) and its own output (y = 0, lightmap
        // red 255), so Equals ignores y and lightmap color while a color change still counts.
        var tree = new TerrainTree(instance);
        Assert.True(tree.Equals(instance));
        TreeInstance back = tree.CreateTreeInstance();
        Assert.Equal((0.5f, 0f, 0.25f, 5), (back.position.x, back.position.y, back.position.z, back.prototypeIndex));
        Assert.Equal((byte)255, back.lightmapColor.r);
        Assert.True(tree.Equals(back));
        back.color.g = 9;
        Assert.False(tree.Equals(back));
    }
}
