/*
 * Serialization helpers shared by the codecs. Floats are written as raw IEEE 754 bits, trimmed to
 * 31 or 30 bits when the caller names a range whose top bits are known. Lists are run-length coded
 * as flagged blocks, each either one repeated value or a stretch of literals, using
 * caller-supplied element serializers. ksMultiType values go to a BinaryWriter as a type byte plus
 * payload and are read back by the mirror method. Each encode and decode pair must be called with
 * matching arguments, because the stream does not record the range or the element type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KS.Reactor;

namespace VALSANO.SceneFusion
{

class EncoderUtils
{
	/// <summary>
	/// Get the number of bits to represent an integer
	/// </summary>
	public static int GetBitsToEncode(int value)
	{
		// set a number of bits based on the largest label in the data 
		int bitCount = 1;
		// Each right shift adds one bit until the value reaches 1: 5 goes 5, 2, 1, giving 3. The
		// values 0 and 1, and any negative value, give 1.
		while (value > 1)
		{
			value >>= 1;
			++bitCount;
		}

		return bitCount;
	}

	/// <summary>
	/// DecodeFloat must be given the same Range that EncodeFloat used.
	/// </summary>
	public enum Range { ALL, POSITIVE, ZERO_TO_ONE, NEG_ONE_TO_ONE }

	public static void EncodeFloat(ksBitOStream output, float value, Range range = Range.ALL)
	{
		UInt32 rawData = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);

		switch (range)
		{
			case Range.POSITIVE:
				// A non-negative float has a 0 sign bit, so only the lower 31 bits are needed.
				output.WriteBits(rawData, 31);
				break;
			case Range.ZERO_TO_ONE:
				// In [0, 1] the sign bit and the top exponent bit are both 0 (1.0 is 0x3F800000),
				// leaving 30 bits.
				output.WriteBits(rawData, 30);
				break;
			case Range.NEG_ONE_TO_ONE:
				// The sign goes in its own bit and the top two bits are masked off. For -0.5
				// (0xBF000000) this gives flag 0 plus 0x3F000000, and DecodeFloat ORs 0x80000000
				// back in.
				output.WriteBits(value >= 0 ? 1u : 0u, 1);
				rawData &= 0x3FFFFFFF;
				output.WriteBits(rawData, 30);
				break;
			case Range.ALL:
			default:
				output.WriteBits(rawData, 32);
				break;
		}
	}

	public static float DecodeFloat(ksBitIStream input, Range range = Range.ALL)
	{
		UInt32 rawData;

		switch (range)
		{
			case Range.POSITIVE:
				rawData = input.ReadBits(31);
				break;
			case Range.ZERO_TO_ONE:
				rawData = input.ReadBits(30);
				break;
			case Range.NEG_ONE_TO_ONE:
				bool isPositive = input.ReadBits(1) == 1;
				rawData = input.ReadBits(30);
				if (!isPositive)
				{
					rawData |= 0x80000000;
				}
				break;
			case Range.ALL:
			default:
				rawData = input.ReadBits(32);
				break;
		}

		return BitConverter.ToSingle(BitConverter.GetBytes(rawData), 0);
	}

	// A function to run length encode a list of like objects
	public delegate void Serializer<T>(ksBitOStream output, T value);
	public static void RunLengthEncode<T>(ksBitOStream output, IList<T> data, Serializer<T> serializer)
	{
		int index = 0;
		bool encoding = false;

		// The loop runs one step past the end so that i == data.Count flushes any open block. For
		// example, [A,A,A,B,C] is written as 1,3,A then 0,2,B,C.
		for (int i = 0; i <= data.Count; i++)
		{
			if (encoding)
			{
				// A run closes at the first differing value, or at the end. It is written as flag
				// 1, its length, and the value once.
				if (i >= data.Count || !EqualityComparer<T>.Default.Equals(data[i], data[index]))
				{
					encoding = false;
					int delta = i - index;
					output.WriteBits(1, 1);
					output.WriteEncodedValue((uint)delta);
					serializer(output, data[index]);
					index = i;
				}
			}
			else if (i + 1 < data.Count && EqualityComparer<T>.Default.Equals(data[i], data[i + 1]) || i >= data.Count)
			{
				// Two equal neighbours, or the end, close the literal stretch begun at index. It
				// is written as flag 0, its length, and each value. A zero-length stretch writes
				// nothing.
				encoding = true;
				int delta = i - index;
				if (delta > 0)
				{
					output.WriteBits(0, 1);
					output.WriteEncodedValue((uint)delta);
					for (int j = index; j < index + delta; j++)
					{
						serializer(output, data[j]);
					}
					index = i;
				}
			}
		}
	}

	// A function to run length decode a list of like objects
	public delegate T Deserializer<T>(ksBitIStream input);
	public static List<T> RunLengthDecode<T>(ksBitIStream input, int numToDecode, Deserializer<T> deserializer)
	{
		List<T> decoded = new List<T>(numToDecode);

		while (decoded.Count < numToDecode)
		{
			// The flag bit chooses a run, which is one value added delta times, or a literal
			// stretch of delta separately read values. Counts are clamped to what remains, so the
			// list never grows past numToDecode.
			if (input.ReadBits(1) == 1)
			{
				uint delta = ClampRunLength(input.ReadEncodedUInt(), numToDecode - decoded.Count);
				T data = deserializer(input);
				for (int i = 0; i < delta; i++)
				{
					decoded.Add(data);
				}
			}
			else
			{
				uint delta = ClampRunLength(input.ReadEncodedUInt(), numToDecode - decoded.Count);
				for (int i = 0; i < delta; i++)
				{
					decoded.Add(deserializer(input));
				}
			}
		}

		if (decoded.Count != numToDecode)
		{
			ksLog.Error(typeof(EncoderUtils), "Expected " + numToDecode + " but decoded " + decoded.Count);
		}

		return decoded;
	}

	private static uint ClampRunLength(uint delta, int remaining)
	{
		// A negative remaining count is treated as 0. A longer delta is logged and cut: a run of
		// 10 with 4 left yields 4.
		if (remaining < 0) remaining = 0;
		if (delta > (uint)remaining)
		{
			ksLog.Error(typeof(EncoderUtils), "Run of " + delta + " exceeds the " + remaining + " values left to decode");
			return (uint)remaining;
		}
		return delta;
	}

	private static byte[] ReadData(BinaryReader reader, long count)
	{
		if (count < 0) throw new ArgumentOutOfRangeException("count");
		// Counts up to 64 KiB are read in one call. Larger ones are read in 64 KiB chunks, so
		// memory grows with the bytes actually read rather than with the declared count.
		if (count <= 65536) return reader.ReadBytes((int)count);

		MemoryStream buffer = new MemoryStream();
		while (count > 0)
		{
			byte[] chunk = reader.ReadBytes((int)Math.Min(count, 65536L));
			buffer.Write(chunk, 0, chunk.Length);
			count -= chunk.Length;
			// An empty chunk means the stream has ended, so the result can be shorter than count.
			if (chunk.Length == 0) break;
		}
		return buffer.ToArray();
	}

	public static void WriteMultiType(BinaryWriter writer, ksMultiType multiType)
	{
		// A null value is written as int 0 with a warning, so the reader still finds a valid
		// entry.
		if (multiType == null)
		{
			ksLog.Warning("Null multitype value detected. Defaulting to int = 0");
			multiType = new ksMultiType(0);
		}

		// Common between types that employ an array
		int arrayLength = multiType.ArrayLength;

		writer.Write((byte)multiType.Type);
		switch (multiType.Type)
		{
			case ksMultiType.Types.INT:
				writer.Write(multiType.Int);
				break;
			case ksMultiType.Types.INT_ARRAY:
				// Array cases write the element count, and then the raw Data bytes only when the
				// count is positive. ReadMultiType derives the byte length from that count.
				writer.Write(arrayLength);
				if (arrayLength > 0) writer.Write(multiType.Data);
				break;
			case ksMultiType.Types.FLOAT:
				writer.Write(multiType.Float);
				break;
			case ksMultiType.Types.FLOAT_ARRAY:
				writer.Write(arrayLength);
				if (arrayLength > 0) writer.Write(multiType.Data);
				break;
			case ksMultiType.Types.STRING:
				writer.Write(multiType.String);
				break;
			case ksMultiType.Types.STRING_ARRAY:
				writer.Write(arrayLength);
				if (arrayLength > 0)
				{
					// String arrays also write the byte length of Data, because the element count
					// alone does not tell the reader how many bytes follow.
					writer.Write(multiType.Data.Length);
					writer.Write(multiType.Data);
				}
				break;
			case ksMultiType.Types.BOOL:
				writer.Write(multiType.Bool);
				break;
			case ksMultiType.Types.BOOL_ARRAY:
				writer.Write(arrayLength);
				if (arrayLength <= 0) break;
				writer.Write(multiType.Data);
				break;
			case ksMultiType.Types.UINT:
				writer.Write(multiType.UInt);
				break;
			case ksMultiType.Types.UINT_ARRAY:
				writer.Write(arrayLength);
				if (arrayLength <= 0) break;
				writer.Write(multiType.Data);
				break;
			case ksMultiType.Types.BYTE:
				writer.Write(multiType.Byte);
				break;
			case ksMultiType.Types.BYTE_ARRAY:
				writer.Write(arrayLength);
				if (arrayLength <= 0) break;
				writer.Write(multiType.Data);
				break;
			case ksMultiType.Types.LONG:
				writer.Write(multiType.Long);
				break;
			case ksMultiType.Types.LONG_ARRAY:
				writer.Write(arrayLength);
				if (arrayLength > 0) writer.Write(multiType.Data);
				break;
			default:
				writer.Write(multiType.Data.Length);
				writer.Write(multiType.Data);
				break;
		}
	}

	public static ksMultiType ReadMultiType(BinaryReader reader)
	{
		ksMultiType multiType = new ksMultiType();
		multiType.Type = (ksMultiType.Types)reader.ReadByte();

		switch (multiType.Type)
		{
			case ksMultiType.Types.INT:
				multiType.Int = reader.ReadInt32();
				break;
			case ksMultiType.Types.INT_ARRAY:
				multiType.ArrayLength = reader.ReadInt32();
				// The count is widened to long before multiplying, so a large count cannot
				// overflow int.
				if (multiType.ArrayLength > 0) multiType.Data = ReadData(reader, (long)multiType.ArrayLength * sizeof(Int32));
				break;
			case ksMultiType.Types.FLOAT:
				multiType.Float = reader.ReadSingle();
				break;
			case ksMultiType.Types.FLOAT_ARRAY:
				multiType.ArrayLength = reader.ReadInt32();
				if (multiType.ArrayLength > 0) multiType.Data = ReadData(reader, (long)multiType.ArrayLength * sizeof(Single));
				break;
			case ksMultiType.Types.STRING:
				multiType.String = reader.ReadString();
				break;
			case ksMultiType.Types.STRING_ARRAY:
				multiType.ArrayLength = reader.ReadInt32();
				if (multiType.ArrayLength > 0)
				{
					int length = reader.ReadInt32();
					multiType.Data = ReadData(reader, length);
				}
				break;
			case ksMultiType.Types.BOOL:
				multiType.Bool = reader.ReadBoolean();
				break;
			case ksMultiType.Types.BOOL_ARRAY:
				multiType.ArrayLength = reader.ReadInt32();
				if (multiType.ArrayLength > 0)
				{
					// Bools take one bit each, rounded up to whole bytes: 8 bools need 1 byte and
					// 9 need 2.
					int byteCount = 1 + (multiType.ArrayLength - 1) / 8;
					multiType.Data = ReadData(reader, byteCount);
				}
				break;
			case ksMultiType.Types.UINT:
				multiType.UInt = reader.ReadUInt32();
				break;
			case ksMultiType.Types.UINT_ARRAY:
				multiType.ArrayLength = reader.ReadInt32();
				if (multiType.ArrayLength > 0) multiType.Data = ReadData(reader, (long)multiType.ArrayLength * sizeof(UInt32));
				break;
			case ksMultiType.Types.BYTE:
				multiType.Byte = reader.ReadByte();
				break;
			case ksMultiType.Types.BYTE_ARRAY:
				multiType.ArrayLength = reader.ReadInt32();
				if (multiType.ArrayLength > 0) multiType.Data = ReadData(reader, multiType.ArrayLength);
				break;
			case ksMultiType.Types.LONG:
				multiType.Long = reader.ReadInt64();
				break;
			case ksMultiType.Types.LONG_ARRAY:
				multiType.ArrayLength = reader.ReadInt32();
				if (multiType.ArrayLength > 0) multiType.Data = ReadData(reader, (long)multiType.ArrayLength * sizeof(Int64));
				break;
			default:
			{
				int length = reader.ReadInt32();
				multiType.Data = ReadData(reader, length);
				break;
			}
		}

		return multiType;
	}
}

}
