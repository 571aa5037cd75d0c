/*
 * Rebuilds splat maps, which are grids of per-texture weights, from the segment stream that
 * SplatMapEncoder writes. A full stream starts with the texture count. A diff starts with x and y
 * offsets, width and height, and is applied to an existing map, to a map filtered by bounds, or to
 * a new region-sized map. Each segment begins with a 2-bit mode: unchanged cells to skip, cells
 * set wholly to one texture, a run sharing one encoded cell, or a block of separately encoded
 * cells. A PaletteDiffQueue, when given, remaps the sender's texture indices onto the local
 * texture list.
 */
using System;
using KS.Reactor;

namespace VALSANO.SceneFusion
{
	internal class SplatMapDecoder : ISplatMapDecoder
	{
		private delegate bool Filter(int x, int y);
	
		/// <summary>
		/// The grid size comes from resolution and the texture count from the stream; errors are
		/// logged and yield null.
		/// </summary>
		public float[,,] Decode(byte[] data, int resolution)
		{
			try
			{
				ksBitIStream input = new ksBitIStream(data);
				uint numTextures = input.ReadEncodedUInt();
				float[,,] map = new float[resolution, resolution, (int)numTextures];				
				Decode(map, input, false, map.GetLength(0), map.GetLength(1));
				return map;
			}
			catch (System.Exception e)
			{
				ksLog.Error(this, "Decoding Error", e);	
				return null;
			}
		}
		
		public void Decode(byte[] diff, float[,,] map, PaletteDiffQueue paletteDiff)
		{
		    try
		    {
			    ksBitIStream input = new ksBitIStream(diff);
		    	int offsetX = (int)input.ReadEncodedUInt();
		    	int offsetY = (int)input.ReadEncodedUInt();
                int width = (int)input.ReadEncodedUInt();
                int height = (int)input.ReadEncodedUInt();
		        Decode(map, input, true, width, height, paletteDiff, offsetX, offsetY);
		    }
		    catch (System.Exception e)
		    {
		        ksLog.Error(this, "Decoding Error", e);	
		    }	
		}
		
		public void Decode(byte[] diff, float[,,] map, PaletteDiffQueue paletteDiff, IntBounds bounds)
		{
		    try
		    {
			    ksBitIStream input = new ksBitIStream(diff);
		    	int offsetX = (int)input.ReadEncodedUInt();
		    	int offsetY = (int)input.ReadEncodedUInt();
                int width = (int)input.ReadEncodedUInt();
                int height = (int)input.ReadEncodedUInt();
		        Decode(map, input, true, width, height, paletteDiff, offsetX, offsetY, bounds.Contains);
		    }
		    catch (System.Exception e)
		    {
		        ksLog.Error(this, "Decoding Error", e);	
		    }
		}
		
		public float[,,] Decode(byte[] diff, int numTextures, PaletteDiffQueue paletteDiff, out int offsetX, out int offsetY)
		{
			offsetX = 0;
			offsetY = 0;
			try
			{
				ksBitIStream input = new ksBitIStream(diff);
                offsetX = (int)input.ReadEncodedUInt();
                offsetY = (int)input.ReadEncodedUInt();
                int width = (int)input.ReadEncodedUInt();
                int height = (int)input.ReadEncodedUInt();

                float[,,] values = new float[width, height, numTextures];
                for (int j = 0; j < width; j++)
                {
                    for (int k = 0; k < height; k++)
                    {
                        // Only weight 0 of each cell is set to -1, marking cells the diff leaves
                        // untouched; every segment that writes a cell overwrites or clears that
                        // weight.
                        values[j, k, 0] = -1f;
                    }
                }

				Decode(values, input, true, values.GetLength(0), values.GetLength(1), paletteDiff);
				return values;
			}
			catch (System.Exception e)
			{
				ksLog.Error(this, "Decoding Error", e);
			}
			return null;
		}
		
		public float[,,] Decode(byte[] diff, int numTextures, PaletteDiffQueue paletteDiff, IntBounds bounds)
		{
		    try
		    {
                float[,,] values = new float[bounds.Width, bounds.Height, numTextures];
                for (int i = 0; i < bounds.Width; i++)
                {
                    for (int j = 0; j < bounds.Height; j++)
                    {
                        values[i, j, 0] = -1f;
                    }
                }
                
                ksBitIStream input = new ksBitIStream(diff);
		    	// Offsets are taken relative to the bounds, and the origin is zeroed before
		    	// Contains becomes the filter, so the filter tests local cells of the new grid.
		    	int offsetX = (int)input.ReadEncodedUInt() - bounds.X;
		    	int offsetY = (int)input.ReadEncodedUInt() - bounds.Y;
                int width = (int)input.ReadEncodedUInt();
                int height = (int)input.ReadEncodedUInt();
				bounds.X = 0;
				bounds.Y = 0;
				
		        Decode(values, input, true, width, height, paletteDiff, offsetX, offsetY, bounds.Contains);
				return values;
		    }
		    catch (System.Exception e)
		    {
		        ksLog.Error(this, "Decoding Error", e);	
		    }
			return null;
		}

		private void Decode(float[,,] map, ksBitIStream input, bool isDiff, int width, int height, PaletteDiffQueue paletteDiff = null, int offsetX = 0, int offsetY = 0, Filter filter = null)
		{
			int numTextures = map.GetLength(2);
            if (numTextures <= 0) return;

			// The sender's texture count is the local count minus the queue's Delta, and index
			// widths are derived from it so the same bits are read that were written; 4 local
			// textures with a Delta of 1 give 3 indices.
			int numTextureIndices = paletteDiff == null ? numTextures : numTextures - paletteDiff.Delta();
			if (numTextureIndices <= 0) return;
            int numTextureBits = EncoderUtils.GetBitsToEncode(numTextureIndices - 1);

			int index = 0;
			int numValues = width * height;
            while (index < numValues)
            {
				uint mode = input.ReadBits(2);
				switch (mode)
				{
					case SplatMapUtils.UNCHANGED:
						index += (int)input.ReadEncodedUInt();
						break;
						
					case SplatMapUtils.ONES:
						{
							uint textureIndex = input.ReadBits(numTextureBits);
							if (paletteDiff != null)
								textureIndex = (uint)Math.Max(0, paletteDiff.AdjustIndex((int)textureIndex));
							int end = index + (int)input.ReadEncodedUInt();
							for (; index < end; index++) 
							{
								int x = index / height + offsetX;
								int y = index % height + offsetY;
								if (filter == null || filter(x, y))
								{
									// In diff mode the cell still holds old weights, so they are
									// cleared before the single weight is set; a full decode
									// starts from a zeroed map.
									if (isDiff)
										FillZeros(map, x, y);
									map[x, y, textureIndex] = 1;
								}
							}
						}
						break;

					case SplatMapUtils.RUN:
						{
							int end = index + (int)input.ReadEncodedUInt();
							// The shared cell is decoded once into a scratch cell with no filter,
							// so its bits are consumed exactly once, and then all its weights,
							// zeros included, are copied to each accepted cell.
							float[,,] data = new float[1, 1, numTextures];
							DecodeAt(0, 0, numTextureBits, data, paletteDiff, input, null);
							for (; index < end; index++)
							{
								int x = index / height + offsetX;
								int y = index % height + offsetY;
								if (filter == null || filter(x, y))
								{
									for (int i = 0; i < numTextures; i++)
									{
										map[x, y, i] = data[0, 0, i];
									}
								}
							}
						}
						break;
						
					case SplatMapUtils.BLOCK:
						{
							int end = index + (int)input.ReadEncodedUInt();
							for (; index < end; index++)
							{
								int x = index / height + offsetX;
								int y = index % height + offsetY;
								if (isDiff)
								{
									if (filter == null || filter(x, y))
									{
										FillZeros(map, x, y);
									}
								}
								// DecodeAt runs even for cells the filter rejects because their
								// bits must still be read to keep the stream aligned; it checks
								// the filter itself before writing.
								DecodeAt(x, y, numTextureBits, map, paletteDiff, input, filter);								
							}
						}
						break;
				}
            }		
        }
		
		/// <summary>
		/// Array.Clear treats the 3D array as flat in row-major order, so cell (x, y) starts at
		/// numTextures * (x * height + y); in a 4 by 4 map with 3 textures, cell (1, 2) clears flat
		/// entries 18 to 20.
		/// </summary>
		private void FillZeros(float[,,] map, int x, int y)
		{
			int numTextures = map.GetLength(2);
			int i = numTextures * (x * map.GetLength(1) + y);
			Array.Clear(map, i, numTextures);
		}
		
		/// <summary>
		/// Reads a count minus one, then that many texture indices, each but the last followed by a
		/// weight stored as the low 30 bits of its float; the last weight is 1 minus the sum of the
		/// others, so 0.25 followed by a final index gives it 0.75.
		/// </summary>
		private void DecodeAt(int x, int y, int numTextureBits, float[,,] map, PaletteDiffQueue paletteDiff, ksBitIStream input, Filter filter)
	    {
            uint numValues = input.ReadBits(numTextureBits) + 1;
            float sum = 0;
            float adjustedSum = 0;
            bool diffValueAdded = false;
	        for (; numValues > 0; numValues--)
	        {
                uint textureIndex = input.ReadBits(numTextureBits);
                float value;
                if (numValues == 1)
                {
                    value = 1 - sum;
                }
                else
                {
    	            // The two dropped high bits are the sign bit and the top exponent bit, both
    	            // zero for weights from 0 up to just below 2, so those weights round-trip
    	            // exactly.
    	            value = BitConverter.ToSingle(BitConverter.GetBytes(input.ReadBits(30)), 0);
                    sum += value;
				}
	            if (filter == null || filter(x, y))
	            {
					if (paletteDiff != null)
					{
						int adjusted = paletteDiff.AdjustIndex((int)textureIndex);
						if (adjusted >= 0)
						{
		                    map[x, y, adjusted] = value;
						    adjustedSum += value;
						}
						else
						   // the last value has been deleted
						   diffValueAdded = true;
					}
					else
					{
						map[x, y, textureIndex] = value;
					}
				}
            }
			// When a remapped index had no local slot its weight is lost and the kept weights are
			// rescaled, so kept 0.3 and 0.2 with a sum of 0.5 become 0.6 and 0.4; if less than
			// SUM_THRESHOLD remains, texture 0 is set to 1.
			if (diffValueAdded)
			{
				if (adjustedSum < SplatMapUtils.SUM_THRESHOLD)
					// if the last texture was removed, set the first value to 1 and the rest will be 0
					map[x, y, 0] = 1;
				else
				{
					// normalize values
					for (int i = 0; i < map.GetLength(2); i++)
						map[x, y, i] = map[x, y, i] / adjustedSum;
				}
			}
		}
	}
}
