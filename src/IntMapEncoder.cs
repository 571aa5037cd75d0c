/*
 * Writes integer grids in the run-length format that IntMapDecoder reads, either whole or as the
 * difference between map2 and the region of map1 at the given offsets. A first pass replaces cells
 * that equal map1 with -1, tracks the maximum value, and records alternating start and end indices
 * of runs of equal values. A second pass folds runs shorter than a threshold into literal
 * stretches and writes each stretch or run. With updateMap1 set, map1 receives map2's values as
 * they are written, so afterwards the region matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KS.Reactor;

namespace VALSANO.SceneFusion
{
	internal class IntMapEncoder
	{
		public void Encode(int[,] map, ksBitOStream output)
		{
			Encode(null, map, 0, 0, output);
		}
		
		public void Encode(int[,] map1, int[,] map2, int offsetX, int offsetY, ksBitOStream output, bool updateMap1 = true)
		{
			int maxValue = 0;
			// Starts below the -1 marker so the first cell does not join a run with it; a run
			// start is recorded at total - 1, the first of the two equal cells.
			int previous = -2;
			int total = 0;
			bool isBlock = false;
			List<int> blockIndices = new List<int>();

			bool isSame = true;
			for (int i = 0; i < map2.GetLength(0); i++)
			{
				for (int j = 0; j < map2.GetLength(1); j++)
				{
					int value = map2[i, j];
					if (map1 != null && map1[i + offsetX, j + offsetY] == value)
					{
						value = -1;
					}
					else
					{
						isSame = false;
					}

					maxValue = Math.Max(maxValue, value);

					if (value == previous)
					{
	                    if (!isBlock)
	                    {
	                       // add block start
	                       blockIndices.Add(total - 1);
	                       isBlock = true;
	                    }
					}
					else if (isBlock)
					{
	                    // add block end
	                    blockIndices.Add(total);
	                    isBlock = false;
					}
                    previous = value;
					total++;
				}
			}
			
			if (map1 != null)
			{
				// A diff with no changed cell writes nothing at all, not even the header, and
				// maxValue is raised by one so it can serve as the unchanged sentinel that
				// GetValue emits and the decoder skips.
				if (isSame) return;
				output.WriteEncodedValue((uint)offsetX);
				output.WriteEncodedValue((uint)offsetY);
				output.WriteEncodedValue((uint)map2.GetLength(0));
				output.WriteEncodedValue((uint)map2.GetLength(1));
				maxValue++;
			}
			
			output.WriteEncodedValue((uint)maxValue);
			if (maxValue == 0) return;

			// The final index closes a run that is still open or, if none is open, ends the
			// trailing literal stretch.
			blockIndices.Add(total);
			
			int bits = EncoderUtils.GetBitsToEncode(maxValue);
			// Runs shorter than threshold are absorbed into literal stretches: 3 bits gives 2 + 6
			// = 8, and 1 bit gives 20.
			int threshold = 2 + 18 / bits;
			
			int startIndex = 0;
			isBlock = false;
			for (int i = 0; i < blockIndices.Count; i++)
			{
				if (!isBlock)
				{
					// Skips start and end pairs whose run is too short, landing on the start of
					// the next long run or on the trailing entries; a run still open at the end is
					// written as a run whatever its length, since its pair is never tested.
					for (; i + 2 < blockIndices.Count; i += 2)
					{
   	     				if (blockIndices[i + 1] - blockIndices[i] >= threshold) break;
					}
				}
					
				int delta = blockIndices[i] - startIndex;
				if (delta > 0)
				{
					output.WriteEncodedValue((uint)delta);
					
					if (isBlock)
					{
						output.WriteBits(1, 1);
						output.WriteBits((uint)GetValue(map1, map2, startIndex, offsetX, offsetY, maxValue, updateMap1), bits);
						if (updateMap1 && map1 != null)
						{
							// GetValue updates map1 only for the one cell it reads, so the
							// remaining cells of the run are copied here.
							for (int j = 1; j < delta; j++)
							{
								total = startIndex + j;
								int index1 = total / map2.GetLength(1);
								int index2 = total % map2.GetLength(1);
								map1[index1 + offsetX, index2 + offsetY] = map2[index1, index2];
							}
						}
					}
					else
					{
						output.WriteBits(0, 1);
						for (int j = 0; j < delta; j++)
						{
							uint value = (uint)GetValue(map1, map2, startIndex + j, offsetX, offsetY, maxValue, updateMap1);
							output.WriteBits(value, bits);
						}
					}
					
					startIndex = blockIndices[i];
				}
				
				isBlock = !isBlock;
			}
		}
		
		/// <summary>
		/// Turns the flat index into i, j using map2's second dimension and returns the cell, or
		/// sameValue when it equals map1, writing a changed value into map1 when updateMap1 is set.
		/// </summary>
		public int GetValue(int[,] map1, int[,] map2, int index, int offsetX, int offsetY, int sameValue, bool updateMap1)
		{
            int i = index / map2.GetLength(1);
            int j = index % map2.GetLength(1);
            int value = map2[i, j];
            if (map1 != null)
            {
            	if (value == map1[i + offsetX, j + offsetY])
            	{
            		value = sameValue;
            	}
            	else if (updateMap1)
            	{
					map1[i + offsetX, j + offsetY] = value;
            	}
			}
			return value;
		}
	}
}
