/*
 * Checks PaletteDiffQueue's index bookkeeping, ByteBuffer's bounded writes and reads, and
 * SendTaskQueue's byte budget per ProcessTasks call, which a scripted ISendTask stub drives. It
 * also pins the fixed user-facing strings from AuthCodes, Permissions and TerrainType.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using VALSANO.SceneFusion;
using Xunit;

public class QueueAndMessageTests
{
    [Fact]
    public void PaletteDiffQueue()
    {
        var queue = new PaletteDiffQueue();
        // Dequeue on an empty queue returns 0 instead of throwing.
        Assert.Equal(0, queue.Dequeue());
        foreach (int diff in new[] { 2, -1, 5 }) queue.Enqueue(diff);
        Assert.Equal(-1, queue.Delta());

        // With 2, -1 and 5 queued, index 2 maps to -1 (dropped), 1 is unchanged and 7 becomes 5.
        Assert.Equal(-1, queue.AdjustIndex(2));
        Assert.Equal(1, queue.AdjustIndex(1));
        Assert.Equal(5, queue.AdjustIndex(7));
        // With the flag set, the entry 5 above index 4 drops to 4 in the queue, and the index
        // itself becomes 3.
        Assert.Equal(3, queue.AdjustIndex(4, true)); // the entry above it shifts down
        Assert.Equal(new[] { 2, -1, 4 }, queue.ToArray());
        // With the flag set, an index equal to an entry returns -1 and that entry leaves the
        // queue.
        Assert.Equal(-1, queue.AdjustIndex(2, true)); // the entry is acknowledged
        Assert.Equal(new[] { -1, 4 }, queue.ToArray());

        var copy = new PaletteDiffQueue();
        copy.Enqueue(7);
        // AppendTo adds this queue's entries after the target's own entries, so 7 stays first and
        // is the next one dequeued.
        queue.AppendTo(copy);
        Assert.Equal(new[] { 7, -1, 4 }, copy.ToArray());
        Assert.Equal(7, copy.Dequeue());
        Assert.Equal(2, copy.Count);
    }

    [Fact]
    public void ByteBufferWritesAndReadsInSegments()
    {
        var buffer = new ByteBuffer(5);
        buffer.Write(new byte[] { 1, 2, 3 });
        // Progress is bytes written over capacity: 3 / 5 = 0.6.
        Assert.Equal(0.6f, buffer.Progress);
        buffer.Write(new byte[] { 4, 5, 6 }); // overflow is logged and cut
        Assert.True(buffer.EndReached);
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, buffer.Data);

        buffer.Offset = 0;
        Assert.Equal(new byte[] { 1, 2 }, buffer.Read(2));
        // Read returns at most the bytes left, so asking for 9 yields the last 3 and a further
        // read yields none.
        Assert.Equal(new byte[] { 3, 4, 5 }, buffer.Read(9));
        Assert.Empty(buffer.Read(1));
        // After Clear, the buffer reports that its end is reached and that its progress is zero.
        buffer.Clear();
        Assert.True(buffer.EndReached);
        Assert.Equal(0f, buffer.Progress);
    }

    /// <summary>
    /// SendSegment returns the bytes sent, 0 on the call numbered Stall and -1 when Fail is set,
    /// and Finished is true only when the task is not failing and nothing is left.
    /// </summary>
    class Task : ISendTask
    {
        public int Left;
        public int Calls;
        public int Stall = -1; // the call on which nothing is sent
        public bool Fail;
        public bool Finished { get { return !Fail && Left <= 0; } }
        public void Cancel() { }
        public int SendSegment(int maxSize)
        {
            if (++Calls == Stall) return 0;
            if (Fail) return -1;
            int sent = System.Math.Min(maxSize, Left);
            Left -= sent;
            return sent;
        }
    }

    [Fact]
    public void SendQueueSendsUpToTheSegmentSize()
    {
        var queue = new SendTaskQueue(100);
        var first = new Task { Left = 150 };
        var second = new Task { Left = 80 };
        queue.Add(first);
        queue.Add(second);

        // The budget is 100 per call, so first uses all of it, keeps 50 bytes, and second is not
        // called.
        queue.ProcessTasks();
        Assert.Equal((50, 0), (first.Left, second.Calls));
        // On the second call first sends its last 50 and is removed, then second gets the
        // remaining 50 of the budget and keeps 30.
        queue.ProcessTasks();
        Assert.Equal(new ISendTask[] { second }, queue);
        Assert.Equal(30, second.Left);
        queue.Clear();
        Assert.Equal(0, queue.Count);
    }

    [Fact]
    public void TaskThatSendsNothingEndsTheCallAndStaysQueued()
    {
        var queue = new SendTaskQueue(100);
        var task = new Task { Left = 10, Stall = 1 };
        queue.Add(task);
        // Returning 0 ends the call with the task still queued, and the next call sends all 10
        // bytes and removes it.
        queue.ProcessTasks();
        Assert.Equal((1, 1), (task.Calls, queue.Count));
        queue.ProcessTasks();
        Assert.Equal(0, queue.Count);

        var failing = new Task { Fail = true };
        queue.Add(failing);
        // A task returning -1 is called once and stays in the queue.
        queue.ProcessTasks();
        Assert.Equal((1, 1), (failing.Calls, queue.Count));
    }

    [Fact]
    public void UserMessages()
    {
        Assert.Equal("Authentication success.", AuthCodes.GetAuthMessage(AuthCodes.SUCCESS));
        Assert.Equal("Authentication failed.", AuthCodes.GetAuthMessage(AuthCodes.FAILURE));
        Assert.Contains("already connected", AuthCodes.GetAuthMessage(AuthCodes.DUPLICATE_USER));
        Assert.Contains("shutting down", AuthCodes.GetAuthMessage(AuthCodes.SHUTTING_DOWN));
        Assert.Contains("version does not match", AuthCodes.GetAuthMessage(AuthCodes.WRONG_VERSION));
        Assert.Contains("host has not finished", AuthCodes.GetAuthMessage(AuthCodes.MISSING_HOST));
        // An unknown code falls back to the generic failure text.
        Assert.Equal("Authentication failed.", AuthCodes.GetAuthMessage(99));

        // The feature name is capitalized at the start and the tier name appears in the text.
        string tier = Permissions.GetDisabledMessage(PermissionLevel.TIER_RESTRICTED, "terrain", "Pro");
        Assert.StartsWith("Terrain is not available in the ", tier);
        Assert.Contains(" Pro Tier.", tier);
        // An empty feature name leaves the message starting with a space.
        Assert.StartsWith(" is not available", Permissions.GetDisabledMessage(PermissionLevel.TIER_RESTRICTED, "", "Pro"));
        Assert.EndsWith(" project manager has not given you permission to use chat.", Permissions.GetDisabledMessage(PermissionLevel.USER_RESTRICTED, "chat", "Pro"));
        Assert.Equal("You have permission to use chat.", Permissions.GetDisabledMessage(PermissionLevel.ALLOWED, "chat", "Pro"));
        // A level outside the known values falls back to a generic refusal.
        Assert.Equal("You do not have permission to use chat.", Permissions.GetDisabledMessage((PermissionLevel)9, "chat", "Pro"));

        // Indices 0 to 3 have names, and 4, past the end, gives "invalid".
        Assert.Equal(new[] { "heightmap", "texture", "trees", "detail", "invalid" }, new[] { 0, 1, 2, 3, 4 }.Select(TerrainType.GetName));
    }
}
