/*
 * Checks EncoderUtils' range-limited float coding, its generic run-length coding and its bit-width
 * helper. Every helper writes through a ksBitOStream that wraps a List<byte>, and the bits are
 * read back with a ksBitIStream over that list's array.
 */
using System.Linq;
using System.Collections.Generic;
using KS.Reactor;
using VALSANO.SceneFusion;
using Xunit;

public class EncoderUtilsTests
{
    static float RoundTrip(float value, EncoderUtils.Range range)
    {
        var data = new List<byte>();
        EncoderUtils.EncodeFloat(new ksBitOStream(data), value, range);
        return EncoderUtils.DecodeFloat(new ksBitIStream(data.ToArray()), range);
    }

    [Fact]
    public void FloatsRoundTripInTheirRange()
    {
        Assert.Equal(-123.456f, RoundTrip(-123.456f, EncoderUtils.Range.ALL));
        Assert.Equal(1e20f, RoundTrip(1e20f, EncoderUtils.Range.POSITIVE));
        // The POSITIVE range keeps no sign, so -2.5 comes back as 2.5.
        Assert.Equal(2.5f, RoundTrip(-2.5f, EncoderUtils.Range.POSITIVE));
        Assert.Equal(0.3f, RoundTrip(0.3f, EncoderUtils.Range.ZERO_TO_ONE));
        // The upper endpoint 1 of the bounded ranges is expected to round trip exactly.
        Assert.Equal(1f, RoundTrip(1f, EncoderUtils.Range.ZERO_TO_ONE));
        Assert.Equal(-0.75f, RoundTrip(-0.75f, EncoderUtils.Range.NEG_ONE_TO_ONE));
        Assert.Equal(1f, RoundTrip(1f, EncoderUtils.Range.NEG_ONE_TO_ONE));
    }

    [Fact]
    public void EachRangeTakesItsBits()
    {
        var data = new List<byte>();
        var output = new ksBitOStream(data);
        EncoderUtils.EncodeFloat(output, 0.5f, EncoderUtils.Range.ZERO_TO_ONE);
        EncoderUtils.EncodeFloat(output, 0.5f, EncoderUtils.Range.POSITIVE);
        EncoderUtils.EncodeFloat(output, -0.5f, EncoderUtils.Range.NEG_ONE_TO_ONE);
        EncoderUtils.EncodeFloat(output, 0.5f, EncoderUtils.Range.ALL);
        // The assertion fixes the cost per range: ZERO_TO_ONE 30 bits, POSITIVE 31, NEG_ONE_TO_ONE
        // 31 and ALL 32, for 124 in total.
        Assert.Equal(30 + 31 + 31 + 32, output.GetBitPosition());
    }

    static List<T> RunLengthRoundTrip<T>(List<T> values, EncoderUtils.Serializer<T> write, EncoderUtils.Deserializer<T> read, int count)
    {
        var data = new List<byte>();
        EncoderUtils.RunLengthEncode(new ksBitOStream(data), values, write);
        return EncoderUtils.RunLengthDecode(new ksBitIStream(data.ToArray()), count, read);
    }

    [Fact]
    public void RunLengthRoundTrips()
    {
        // Each value takes exactly 8 bits, so these lambdas only handle values 0..255.
        EncoderUtils.Serializer<int> write = (o, v) => o.WriteBits((uint)v, 8);
        EncoderUtils.Deserializer<int> read = i => (int)i.ReadBits(8);
        // The list holds runs of 5s, 3s and 7s as well as single values, so both cases of the
        // coding are used.
        var values = new List<int> { 5, 5, 5, 1, 2, 3, 3, 4, 7, 7 };
        Assert.Equal(values, RunLengthRoundTrip(values, write, read, values.Count));
        Assert.Empty(RunLengthRoundTrip(new List<int>(), write, read, 0));

        var uniform = new List<int> { 9, 9, 9, 9 };
        var output = new ksBitOStream(new List<byte>());
        EncoderUtils.RunLengthEncode(output, uniform, write);
        // Four equal values must take fewer than 16 bits, less than two raw values, so a run is
        // expected to be stored as one value plus a length.
        Assert.True(output.GetBitPosition() < 2 * 8);
    }

    [Fact]
    public void RunLengthDecodeStopsAtTheCount()
    {
        EncoderUtils.Serializer<int> write = (o, v) => o.WriteBits((uint)v, 8);
        EncoderUtils.Deserializer<int> read = i => (int)i.ReadBits(8);
        // Decoding stops after count values, both inside a run and when unread values remain.
        Assert.Equal(new List<int> { 4, 4 }, RunLengthRoundTrip(new List<int> { 4, 4, 4, 4, 4 }, write, read, 2));
        Assert.Equal(new List<int> { 1, 2 }, RunLengthRoundTrip(new List<int> { 1, 2, 3 }, write, read, 2));
    }

    [Fact]
    public void BitsToEncode()
    {
        // GetBitsToEncode gives 1 for both 0 and 1, 3 for 4, 8 for 255 and 9 for 256.
        Assert.Equal(new[] { 1, 1, 2, 2, 3, 8, 9 }, new[] { 0, 1, 2, 3, 4, 255, 256 }.Select(EncoderUtils.GetBitsToEncode));
    }
}
