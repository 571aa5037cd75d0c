/*
 * Writes splat maps as the segment stream that SplatMapDecoder reads, either whole or as the
 * difference between map2 and the region of map1 at the given offsets. One pass over the cells,
 * with y varying fastest, drives a mode state machine. Unchanged cells accumulate, a changed cell
 * with some weight exactly 1 opens a single-texture segment, a changed cell equal to the one
 * before turns a block into a run, and other changed cells extend a block. Each segment is written
 * when a cell breaks it, with startIndex marking where the open segment began, and the last
 * segment is flushed after the loop.
 */
using System;
using System.Collections.Generic;
using KS.Reactor;

namespace VALSANO.SceneFusion
{
	internal class SplatMapEncoder : ISplatMapEncoder
	{
		private const float TOLERANCE = 0.000001f;
		
		// tracks progress compared to number of values in an encode array
		private float m_progress;
		
		/// <summary>
		/// Fraction of map2's rows visited by the current Encode; it is 1 after success and 0 after
		/// an exception.
		/// </summary>
		public float Progress { get { return m_progress; } }
		
		public byte[] Encode(float[,,] map)
		{
		    return Encode(null, map, 0, 0, false);
		}

		public byte[] Encode(float[,,] map1, float[,,] map2, int offsetX, int offsetY, bool updateMap1 = true)
		{
			try
			{
				m_progress = 0;
			
				if (map1 != null)
				{
					// map2 placed at the offsets must lie wholly inside map1 and have the same
					// texture count; otherwise an empty array is returned, the same result as a
					// diff with no changes.
					if (map1.GetLength(0) < map2.GetLength(0) + offsetX || map1.GetLength(1) < map2.GetLength(1) + offsetY || offsetX < 0 || offsetY < 0)
					{
						ksLog.Error(this, "map2 (x: " + offsetX + ", y: " + offsetY + "width: " + map2.GetLength(0) + ", height: " + map2.GetLength(1) + ") doesn't fit within the bounds of map1 (width: " + map1.GetLength(0) + ", height: " + map1.GetLength(1) + ")");
						return new byte[0];
					}
					if (map1.GetLength(2) != map2.GetLength(2))
					{
						ksLog.Error(this, "map1 and map2 have different texture counts (" + map1.GetLength(2) + " vs " + map2.GetLength(2) + ")");
						return new byte[0];
					}
				}

				List<byte> data = new List<byte>();
				ksBitOStream output = new ksBitOStream(data);

				int numTextures = map2.GetLength(2);
				int numTextureBits = EncoderUtils.GetBitsToEncode(numTextures - 1);

				if (map1 == null)
				{
					output.WriteEncodedValue((uint)numTextures);
				}
				else
				{
					output.WriteEncodedValue((uint)offsetX);
					output.WriteEncodedValue((uint)offsetY);
					output.WriteEncodedValue((uint)map2.GetLength(0));
					output.WriteEncodedValue((uint)map2.GetLength(1));
				}

				// With no textures a diff yields nothing, while a full encode still returns the
				// aligned texture-count header.
				if (numTextures <= 0)
				{
					if (map1 != null) return new byte[0];
					output.Align();
					return data.ToArray();
				}
				
				float[] values = new float[numTextures];
				// values holds the previous changed cell's weights for run detection, and setting
				// weight 0 to -1 means that, with two or more textures, no cell compares equal to
				// it.
				values[0] = -1;
				
				uint singleTexture = 0;
				uint mode = SplatMapUtils.UNCHANGED;  // 0 = unchanged, 1 = ones, 2 = run, 3 = block
				int startIndex = 0;
				int total = 0;
				bool noChanges = true;
				
				for (int i = 0; i < map2.GetLength(0); i++)
				{
					m_progress = (float)i / map2.GetLength(0);
					for (int j = 0; j < map2.GetLength(1); j++)
					{
						// In a full encode CompareAt returns false for every cell, so every cell
						// counts as changed.
						bool same = CompareAt(map1, i + offsetX, j + offsetY, map2, i, j, updateMap1);
						switch (mode)
						{
							case SplatMapUtils.UNCHANGED:
								if (same) continue;
								
								noChanges = false;
								total = i * map2.GetLength(1) + j;
								// Closes the stretch of unchanged cells that began at startIndex;
								// at index 0 there is nothing before the cell to write.
								if (total > 0) EncodeUnchanged(total - startIndex, output);
								break;
								
							case SplatMapUtils.ONES:
								if (!same && map2[i, j, singleTexture] == 1) continue;
								
							    total = i * map2.GetLength(1) + j;
								EncodeOnes(total - startIndex, singleTexture, numTextureBits, output);
								mode = SplatMapUtils.UNCHANGED;
								break;
								
							case SplatMapUtils.RUN:
								// A run grows while each changed cell matches the stored weights;
								// the first cell that does not match closes it, and the code below
								// starts a new segment for that cell in the same iteration.
								if (!same && Compare(map2, i, j, values)) continue;
								
								total = i * map2.GetLength(1) + j;
								EncodeRun(startIndex, total, numTextureBits, map2, output);
								mode = SplatMapUtils.UNCHANGED;
								break;
								
							case SplatMapUtils.BLOCK:
								if (same)
								{
									total = i * map2.GetLength(1) + j;
									EncodeBlock(startIndex, total, numTextureBits, map2, output);
									mode = SplatMapUtils.UNCHANGED;
								}
								else if (Compare(map2, i, j, values))
								{
									mode = SplatMapUtils.RUN;
									// The previous cell matches this one and becomes the run's
									// first cell, so the block is cut just before it; a block
									// starting at 10 with a match at 14 writes cells 10 to 12 and
									// starts the run at 13, and a block holding only that cell
									// writes nothing.
									total = i * map2.GetLength(1) + j - 1;
									if (total > startIndex) EncodeBlock(startIndex, total, numTextureBits, map2, output);
    								startIndex = total;
									continue;
								}
								break;
						}
						
						if (same)
						{
							values[0] = -1;
						}
						else
						{
							uint newMode = SplatMapUtils.BLOCK;
							for (int k = 0; k < numTextures; k++)
							{
								float value = map2[i, j, k];
								if (value == 1)
								{
									singleTexture = (uint)k;
									// A weight of exactly 1 makes this a single-texture cell, and
									// an open block ends just before it.
									total = i * map2.GetLength(1) + j;
									newMode = SplatMapUtils.ONES;
									if (mode == SplatMapUtils.BLOCK) EncodeBlock(startIndex, total, numTextureBits, map2, output);
								}
								values[k] = value;
							}
							mode = newMode;
						}
						
						// While a block continues, total is not advanced, so startIndex keeps the
						// block's first cell.
						startIndex = total;
					}
				}
				
				// A diff with no changed cell returns an empty array rather than a header.
				if (noChanges) return new byte[0];
				
				// need to catch any encoded at the end of the values array
				total = map2.GetLength(0) * map2.GetLength(1);
				// The decoder stops only once its index reaches width times height, so the open
				// segment must be written, trailing unchanged cells included.
				switch (mode)
				{
					case SplatMapUtils.UNCHANGED:
						EncodeUnchanged(total - startIndex, output);
						break;
					case SplatMapUtils.ONES:
						EncodeOnes(total - startIndex, singleTexture, numTextureBits, output);
						break;
					case SplatMapUtils.RUN:
						EncodeRun(startIndex, total, numTextureBits, map2, output);
						break;
					case SplatMapUtils.BLOCK:
						EncodeBlock(startIndex, total, numTextureBits, map2, output);
						break;
				}
				output.Align();
				m_progress = 1;
				return data.ToArray();
			}
			catch (System.Exception e)
			{
				m_progress = 0;			
				ksLog.Error(this, "Encoder Error", e);	
			}
			return null;
		}
					
		/// <summary>
		/// Only the first numTextures - 1 weights are compared within TOLERANCE, so with one
		/// texture every cell matches.
		/// </summary>
		private bool Compare(float[,,] map, int x, int y, float[] values)
		{
			for (int i = 0; i < values.Length - 1; i++)
			{
				if (Math.Abs(map[x, y, i] - values[i]) > TOLERANCE) return false;
			}
			return true;
		}
		
		/// <summary>
		/// With updateMap1 set, every differing weight is copied into map1 before returning, so
		/// map1 already holds map2's value when the cell is written; without it, the first
		/// difference returns at once.
		/// </summary>
		private bool CompareAt(float[,,] map1, int x1, int y1, float[,,] map2, int x2, int y2, bool updateMap1)
		{
			if (map1 == null) return false;

			bool same = true;
			for (int i = 0; i < map1.GetLength(2); i++)
			{
				float value = map2[x2, y2, i];
				if (Math.Abs(map1[x1, y1, i] - value) > TOLERANCE)
				{
					if (!updateMap1) return false;
					same = false;
					map1[x1, y1, i] = value;
				}
			}
			return same;
		}
				
		private void EncodeUnchanged(int length, ksBitOStream output)
		{
			output.WriteBits(SplatMapUtils.UNCHANGED, 2);
			output.WriteEncodedValue((uint)length);
		}
		
		private void EncodeOnes(int length, uint texture, int numTextureBits, ksBitOStream output)
		{
			output.WriteBits(SplatMapUtils.ONES, 2);
			output.WriteBits(texture, numTextureBits);
			output.WriteEncodedValue((uint)length);			
		}
		
		private void EncodeRun(int startIndex, int endIndex, int numTextureBits, float[,,] map, ksBitOStream output)
		{
			output.WriteBits(SplatMapUtils.RUN, 2);
			output.WriteEncodedValue((uint)(endIndex - startIndex));
			EncodeAt(startIndex, numTextureBits, map, output);
		}
		
		private void EncodeBlock(int startIndex, int endIndex, int numTextureBits, float[,,] map, ksBitOStream output)
		{
			output.WriteBits(SplatMapUtils.BLOCK, 2);
			output.WriteEncodedValue((uint)(endIndex - startIndex));
			for (int i = startIndex; i < endIndex; i++)
				EncodeAt(i, numTextureBits, map, output);
		}
		
		/// <summary>
		/// Writes the count of positive weights minus one, then each positive texture's index,
		/// adding its weight's low 30 float bits for all but the last; weights 0.25, 0 and 0.75
		/// write count 1, index 0, the bits of 0.25, then index 2.
		/// </summary>
		private void EncodeAt(int index, int numTextureBits, float[,,] map, ksBitOStream output)
		{
			int indexX = index / map.GetLength(1);
			int indexY = index % map.GetLength(1);
			uint numValues = 0;
			for (int k = 0; k < map.GetLength(2); k++)
			{
				if (map[indexX, indexY, k] > 0)
					numValues++;
			}
			output.WriteBits(numValues - 1, numTextureBits);
			for (uint k = 0; k < map.GetLength(2); k++)
			{
				float value = map[indexX, indexY, k];
				if (value > 0)
				{
					output.WriteBits(k, numTextureBits);
					if (numValues > 1)
					{
						output.WriteBits(BitConverter.ToUInt32(BitConverter.GetBytes(value), 0), 30);
						numValues--;
					}
					else return;
				}
			}
		}		
	}
}
