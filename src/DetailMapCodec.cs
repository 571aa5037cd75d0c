/*
 * Converts per-layer integer detail maps to and from bit streams and fingerprints them.
 * DetailMapEncoder writes either a full snapshot, which is the layer count and then each map, or a
 * one-layer diff prefixed by its layer index. DetailMapDecoder reads these layouts back, first
 * remapping a diff's index through an optional PaletteDiffQueue. DetailMapUtils hashes the layers
 * and inserts or removes a layer slot.
 */
using System;
using System.Collections.Generic;
using KS.Reactor;

namespace VALSANO.SceneFusion
{

class DetailMapDecoder
{
	private IntMapDecoder m_decoder = new IntMapDecoder();

	/// <summary>
	/// Reads the layer count, then decodes that many resolution-sized maps in order. Any exception
	/// is logged and the result is null, not a partial array.
	/// </summary>
	public int[][,] Decode(byte[] data, int resolution)
	{
		try
		{
			ksBitIStream input = new ksBitIStream(data);

			uint count = input.ReadEncodedUInt();
			List<int[,]> maps = new List<int[,]>();
			for (uint i = 0; i < count; i++)
			{
				maps.Add(m_decoder.Decode(input, resolution));
			}

			return maps.ToArray();
		}
		catch (Exception e)
		{
			ksLog.Error(this, "Decoding Error", e);
			return null;
		}
	}

	public void Decode(byte[] diff, int[][,] maps, PaletteDiffQueue paletteDiff)
	{
		try
		{
			ksBitIStream input = new ksBitIStream(diff);
			int detailIndex = (int)input.ReadEncodedUInt();

			if (paletteDiff != null)
			{
				// The layer index written by the sender can be remapped by pending palette
				// changes. A negative result drops the diff without touching any map.
				detailIndex = paletteDiff.AdjustIndex(detailIndex, false);
				if (detailIndex < 0) return;
			}

			// Applies the diff in place, so maps must already hold that layer. An out-of-range
			// index throws and is logged by the catch.
			m_decoder.Decode(input, maps[detailIndex]);
		}
		catch (Exception e)
		{
			ksLog.Error(this, "Decoding Error", e);
		}
	}

	public void Decode(byte[] diff, int[][,] maps, PaletteDiffQueue paletteDiff, IntBounds bounds)
	{
		try
		{
			ksBitIStream input = new ksBitIStream(diff);
			int detailIndex = (int)input.ReadEncodedUInt();

			if (paletteDiff != null)
			{
				detailIndex = paletteDiff.AdjustIndex(detailIndex, false);
				if (detailIndex < 0) return;
			}

			m_decoder.Decode(input, maps[detailIndex], bounds);
		}
		catch (Exception e)
		{
			ksLog.Error(this, "Decoding Error", e);
		}
	}

	/// <summary>
	/// Returns the decoded patch and its x, y instead of writing into a map. When the diff is
	/// dropped or fails, the result is null and x, y are 0.
	/// </summary>
	public int[,] Decode(byte[] diff, PaletteDiffQueue paletteDiff, out int detailIndex, out int x, out int y)
	{
		try
		{
			ksBitIStream input = new ksBitIStream(diff);
			detailIndex = (int)input.ReadEncodedUInt();

			if (paletteDiff != null)
			{
				detailIndex = paletteDiff.AdjustIndex(detailIndex, false);
				if (detailIndex < 0)
				{
					x = 0; y = 0;
					return null;
				}
			}

			return m_decoder.Decode(input, out x, out y);
		}
		catch (Exception e)
		{
			ksLog.Error(this, "Decoding Error", e);
			detailIndex = 0;
			x = 0;
			y = 0;
			return null;
		}
	}

	public int[,] Decode(byte[] diff, PaletteDiffQueue paletteDiff, IntBounds bounds, out int detailIndex)
	{
		try
		{
			ksBitIStream input = new ksBitIStream(diff);
			detailIndex = (int)input.ReadEncodedUInt();

			if (paletteDiff != null)
			{
				detailIndex = paletteDiff.AdjustIndex(detailIndex, false);
				// When the diff is dropped, detailIndex keeps the negative remapped value, whereas
				// the catch resets it to 0.
				if (detailIndex < 0) return null;
			}

			return m_decoder.Decode(input, bounds);
		}
		catch (Exception e)
		{
			ksLog.Error(this, "Decoding Error", e);
			detailIndex = 0;
			return null;
		}
	}

}

class DetailMapEncoder
{
	private IntMapEncoder m_encoder = new IntMapEncoder();

	public byte[] Encode(int[][,] maps)
	{
		try
		{
			List<byte> output = new List<byte>();
			ksBitOStream stream = new ksBitOStream(output);

			stream.WriteEncodedValue((uint)maps.Length);
			foreach (int[,] map in maps)
			{
				m_encoder.Encode(map, stream);
			}

			stream.Align();
			return output.ToArray();
		}
		catch (Exception e)
		{
			ksLog.Error(this, "Encoding Error", e);
			return null;
		}
	}

	public byte[] Encode(int[,] map1, int[,] map2, int detailIndex, int offsetX, int offsetY, bool updateMap1 = true)
	{
		List<byte> output = new List<byte>();
		ksBitOStream stream = new ksBitOStream(output);
		stream.WriteEncodedValue((uint)detailIndex);

		// Recording the position just after the index lets the check below tell whether
		// IntMapEncoder wrote any diff bits. Unlike the snapshot overload, exceptions here reach
		// the caller.
		int currentBitPosition = stream.GetBitPosition();
		m_encoder.Encode(map1, map2, offsetX, offsetY, stream, updateMap1);

		if (stream.GetBitPosition() <= currentBitPosition)
		{
			// No change in diff so serializing is pointless
			return null;
		}

		stream.Align();
		return output.ToArray();
	}

}

class DetailMapUtils
{
	/// <summary>
	/// Construct a byte array with the labels of the map data
	/// </summary>
	public static byte[] Checksum(int[][,] maps)
	{
		int resolution = maps.Length > 0 ? maps[0].GetLength(0) : 0;
		// The buffer is sized for square maps with the first map's side, two labels per byte,
		// rounded up. For side 2 and 3 layers, 12 labels need 6 bytes. An empty array gives an
		// empty buffer.
		byte[] data = new byte[(resolution * resolution * maps.Length + 1) / 2];

		int index = 0;
		bool firstNybble = true;

		for (int i = 0; i < maps.Length; i++)
		{
			int[,] map = maps[i];

			int boundsWidth = map.GetUpperBound(0);
			int boundsLength = map.GetUpperBound(1);

			for (int x = map.GetLowerBound(0); x <= boundsWidth; ++x)
			{
				for (int z = map.GetLowerBound(1); z <= boundsLength; ++z)
				{
					int label = map[x, z];

					// Labels alternate between the low and high four bits of a byte. The packing
					// carries across layers, so one byte can end one layer and start the next.
					if (firstNybble)
					{
						data[index] = (byte)label;
					}
					else
					{
						data[index] |= (byte)(label << 4);
						index++;
					}
					firstNybble = !firstNybble;
				}
			}
		}

		return System.Security.Cryptography.MD5.Create().ComputeHash(data);
	}

	public static int[][,] Extend(int[][,] maps, int index, int resolution)
	{
		if (maps == null) return null;

		int[][,] extended = new int[maps.Length + 1][,];
		// An index past the end is clamped so the new map is appended: with 3 maps, index 5
		// becomes 3.
		index = Math.Min(index, extended.Length - 1);

		for (int i = 0; i < maps.Length; i++)
		{
			// Maps at or after index move up one slot. With index 1, maps 0, 1 and 2 land in slots
			// 0, 2 and 3, leaving slot 1 for the zero-filled map.
			extended[i >= index ? i + 1 : i] = maps[i];
		}

		extended[index] = new int[resolution, resolution];
		return extended;
	}

	public static int[][,] Remove(int[][,] maps, int index)
	{
		if (maps == null) return null;

		int[][,] removed = new int[maps.Length - 1][,];
		for (int i = 0; i < removed.Length; i++)
		{
			// Maps after index move down one slot: removing index 1 from 4 maps keeps maps 0, 2
			// and 3. An index at or past the end drops the last map.
			removed[i] = maps[i >= index ? i + 1 : i];
		}
		return removed;
	}
}

}
