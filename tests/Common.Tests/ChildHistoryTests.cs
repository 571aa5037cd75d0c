using System.Collections.Generic;
using System.Linq;
using VALSANO.SceneFusion;
using Xunit;

public class ChildHistoryTests
{
    // A move (from, to) removes at from and inserts at to; -1 for from is an insertion, for to a removal.
    static void Apply(List<string> children, int from, int to, string child)
    {
        if (from >= 0) { child = children[from]; children.RemoveAt(from); }
        if (to >= 0) children.Insert(to, child);
    }

    static void Replay(List<string> children, IEnumerable<ChildHistory.Operation> ops)
    {
        foreach (var op in ops) Apply(children, op.From, op.To, op.Child as string);
    }

    static List<ChildHistory.Operation> Ops(params (int from, int to, string child)[] ops)
    {
        return ops.Select(op => new ChildHistory.Operation(op.from, op.to, op.child)).ToList();
    }

    // Here the local history ran first and the remote change R is adjusted to it; on the other side R ran
    // first and the history, as adjusted, is replayed after it. Both must end alike.
    static void AssertConverges(string start, List<ChildHistory.Operation> local, int from, int to, bool winTies = false)
    {
        var here = start.Select(c => c.ToString()).ToList();
        var there = new List<string>(here);
        Replay(here, local);
        Apply(there, from, to, "R");

        var history = new ChildHistory(local);
        if (from >= 0 && to >= 0) history.AdjustMove(ref from, ref to);
        else if (from >= 0) from = history.AdjustRemoval(from);
        else to = history.AdjustInsertion(to, winTies);
        if (from >= 0 || to >= 0) Apply(here, from, to, "R");
        Replay(there, local);

        Assert.Equal(there, here);
    }

    [Fact]
    public void BothSidesOfAChangeAgree()
    {
        AssertConverges("AB", Ops((-1, 0, "x")), 1, 0);                 // a move lands where an insertion is
        AssertConverges("AB", Ops((1, 0, "B")), -1, 0);                 // an insertion where a move landed
        AssertConverges("ABC", Ops((0, 2, "A")), 2, 0);                 // two moves
        AssertConverges("ABC", Ops((-1, 1, "x")), -1, 1, true);         // insertions tie, remote wins
        AssertConverges("ABC", Ops((-1, 1, "x")), -1, 1, false);        // insertions tie, local wins
        AssertConverges("ABC", Ops((2, -1, "C")), 0, 2);                // a move after a removal
        AssertConverges("ABC", Ops((0, 2, "A")), 0, -1);                // the moved child is removed
        AssertConverges("ABC", Ops((0, -1, "A")), 0, 2);                // the removed child is moved
        AssertConverges("ABC", Ops((0, -1, "A")), 0, -1);               // both remove the same child
        AssertConverges("ABCD", Ops((-1, 1, "x"), (3, 0, "C"), (1, -1, "A")), 3, 1); // a history of three
    }

    [Fact]
    public void UndoGivesTheChildsPlaceBeforeTheHistory()
    {
        var ops = Ops((0, 1, "A"), (-1, 0, "x"));
        var history = new ChildHistory(ops);
        var children = new List<string> { "A", "B" };
        Replay(children, ops);                                            // x B A

        int index = history.Undo("A");
        Apply(children, children.IndexOf("A"), index, null);

        var replayed = new List<string> { "A", "B" };
        Replay(replayed, ops);
        Assert.Equal(replayed, children);
        Assert.Equal(new object[] { "x" }, history);

        history = new ChildHistory(Ops((0, 1, "A"), (1, 2, "A")));
        Assert.Equal(1, history.Undo("A", true));
        Assert.Equal(1, history.Count);
    }

    [Fact]
    public void OldIndexesAndStepping()
    {
        var history = new ChildHistory();
        history.AddInsertion(0, "x");
        history.AddMove(2, 1, "B");
        history.AddRemoval(3, "C");
        // A B C D E -> x A B C D E -> x B A C D E -> x B A D E
        Assert.Equal(new[] { -1, 1, 0, 3, 4 }, new[] { 0, 1, 2, 3, 4 }.Select(history.GetOldIndex));
        Assert.Equal(new object[] { "x", "B", "C" }, history);

        Assert.Equal(0, history.GetNextIndex());
        history.Advance();
        Assert.Equal(1, history.GetNextIndex());
        history.Clear();
        Assert.Equal(-1, history.GetNextIndex());
        history.Advance();
        Assert.Equal(0, history.Count);
    }
}
