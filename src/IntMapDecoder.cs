/*
 * Rebuilds integer grids from a run-length bit stream. The stream holds a maximum value, then
 * segments made of an encoded count and a one-bit flag. Flag 1 carries one value repeated count
 * times, and flag 0 carries count separate values, each in the bit width derived from the maximum.
 * The public overloads differ only in where the grid lives: a fresh resolution-square grid, a
 * region of an existing grid placed by a header of x and y offsets, width and height, or a new
 * grid sized to that region or to a bounds. All of them feed the private Decode, which walks cells
 * with y varying fastest.
 */
using System;
using System.Linq;
using KS.Reactor;

namespace VALSANO.SceneFusion
{
	internal class IntMapDecoder
	{
		private delegate bool Filter(int x, int y);
	
		/// <summary>
		/// Only this overload logs and then rethrows; the other overloads log and swallow the
		/// exception, returning null where they return a grid.
		/// </summary>
		public int[,] Decode(ksBitIStream input, int resolution)
		{
			int[,] map = new int[resolution, resolution];
			try
			{
				Decode(input, map, false, map.GetLength(0), map.GetLength(1));
			}
			catch (System.Exception e)
			{
				ksLog.Error(this, "Decoding Error", e);	
				throw;
			} 
			return map;
		}
		
		public void Decode(ksBitIStream input, int[,] map)
		{
		    try
		    {
		    	int offsetX = (int)input.ReadEncodedUInt();
		    	int offsetY = (int)input.ReadEncodedUInt();
                int width = (int)input.ReadEncodedUInt();
                int height = (int)input.ReadEncodedUInt();
		        Decode(input, map, true, width, height, offsetX, offsetY);
		    }
		    catch (System.Exception e)
		    {
		        ksLog.Error(this, "Decoding Error", e);	
		    }	
		}
		
		public void Decode(ksBitIStream input, int[,] map, IntBounds bounds)
		{
		    try
		    {
		    	int offsetX = (int)input.ReadEncodedUInt();
		    	int offsetY = (int)input.ReadEncodedUInt();
                int width = (int)input.ReadEncodedUInt();
                int height = (int)input.ReadEncodedUInt();
		        Decode(input, map, true, width, height, offsetX, offsetY, bounds.Contains);
		    }
		    catch (System.Exception e)
		    {
		        ksLog.Error(this, "Decoding Error", e);	
		    }
		}
		
		public int[,] Decode(ksBitIStream input, out int x, out int y)
		{
			x = 0;
			y = 0;
			try
			{
                x = (int)input.ReadEncodedUInt();
                y = (int)input.ReadEncodedUInt();
                int width = (int)input.ReadEncodedUInt();
                int height = (int)input.ReadEncodedUInt();

                // Cells start at -1 so that any cell the diff skips as unchanged can be told apart
                // from one the diff wrote.
                int[,] values = new int[width, height];
                for (int j = 0; j < width; j++)
                {
                    for (int k = 0; k < height; k++)
                    {
                        values[j, k] = -1;
                    }
                }
				
				Decode(input, values, true, width, height);
				return values;
			}
			catch (System.Exception e)
			{
				ksLog.Error(this, "Decoding Error", e);
			}
			return null;
		}
		
		public int[,] Decode(ksBitIStream input, IntBounds bounds)
		{
		    try
		    {
                int[,] values = new int[bounds.Width, bounds.Height];
                for (int i = 0; i < bounds.Width; i++)
                {
                    for (int j = 0; j < bounds.Height; j++)
                    {
                        values[i, j] = -1;
                    }
                }
				
		    	// Offsets are made relative to the bounds, and the bounds' origin is zeroed before
		    	// Contains is bound as the filter, so the filter tests cells of the new
		    	// bounds-sized grid; bounds at (10, 20) with a diff at (12, 25) write from local
		    	// cell (2, 5).
		    	int offsetX = (int)input.ReadEncodedUInt() - bounds.X;
		    	int offsetY = (int)input.ReadEncodedUInt() - bounds.Y;
                int width = (int)input.ReadEncodedUInt();
                int height = (int)input.ReadEncodedUInt();
				bounds.X = 0;
				bounds.Y = 0;
				
		        Decode(input, values, true, width, height, offsetX, offsetY, bounds.Contains);
				return values;
		    }
		    catch (System.Exception e)
		    {
		        ksLog.Error(this, "Decoding Error", e);	
		    }	
			return null;
		}

		/// <summary>
		/// Reads the body shared by every overload; a maximum of 0 ends decoding with no cell
		/// written, leaving the grid as the caller allocated it.
		/// </summary>
		private void Decode(ksBitIStream input, int[,] map, bool isDiff, int width, int height, int offsetX = 0, int offsetY = 0, Filter filter = null)
		{
            int maxValue = (int)input.ReadEncodedUInt();
			if (maxValue == 0) return;
			
			int bits = EncoderUtils.GetBitsToEncode(maxValue);
			
			int index = 0;
			int numValues = width * height;
            while (index < numValues)
            {
				int count = (int)input.ReadEncodedUInt();
				if (input.ReadBits(1) == 1)
				{
					int value = (int)input.ReadBits(bits);
					// In diff mode the maximum is the encoder's unchanged sentinel, one above
					// every sent value: changed values 3 and 5 give a maximum of 6, and unchanged
					// cells arrive as 6 and are skipped while the index still advances.
					if (isDiff && value == maxValue)
					{
						index += count;
						continue;
					}
					for (int i = 0; i < count; i++)
					{
						// x = index / height and y = index % height, so with height 4, index 9 is
						// cell (2, 1) before offsets; a cell the filter rejects is not written,
						// but the index still advances so later segments stay aligned.
						int x = index / height + offsetX;
						int y = index % height + offsetY;
						if (filter == null || filter(x, y))
						{
							map[x, y] = value;
						}
						index++;
					}
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						int value = (int)input.ReadBits(bits);
						if (isDiff && value == maxValue)
						{
							index++;
							continue;
						}
						int x = index / height + offsetX;
						int y = index % height + offsetY;
						if (filter == null || filter(x, y))
						{
							map[x, y] = value;
						}
						index++;
					}
				}
            }			
		}
	}
}
