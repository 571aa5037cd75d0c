namespace VALSANO.SceneFusion
{
	internal class SplatMapUtils
	{
		public const float SUM_THRESHOLD = 0.01f;
		public const uint UNCHANGED = 0;
		public const uint ONES = 1;
		public const uint RUN = 2;
		public const uint BLOCK = 3;
		
		/// <summary>
		/// Returns a copy with a zero-weight texture inserted at index, and older textures from
		/// index up move up one. Inserting at 1 into 3 textures moves 1 to 2 and 2 to 3.
		/// </summary>
		public static float[,,] Extend(float[,,] map, int index)
		{
			// Adds a new zero to the texture count at the given index
			if (map == null) return null;
			
			float[,,] output = new float[map.GetLength(0), map.GetLength(1), map.GetLength(2) + 1];
			// A lone texture must carry the full weight.
			if (output.GetLength(2) == 1)
			{
				// set every spot to have full on the first texture
				for (int i = 0; i < map.GetLength(0); i++)
				{
					for (int j = 0; j < map.GetLength(1); j++)
					{
						output[i, j, 0] = 1;
					}
				}				
			}
			else
			{
				for (int i = 0; i < map.GetLength(0); i++)
				{
					for (int j = 0; j < map.GetLength(1); j++)
					{
						for (int k = 0; k < map.GetLength(2); k++)
						{
							int m = (k >= index) ? k + 1 : k;
							output[i, j, m] = map[i, j, k];
						}
					}
				}
			}
			return output;
		}

		/// <summary>
		/// Weights (0.5, 0.3, 0.2) with index 0 removed become (0.3, 0.2) with sum 0.5, then (0.6,
		/// 0.4). Rescaling happens only if the removed texture had weight and the rest sum below 1.
		/// </summary>
		public static float[,,] RemoveSplat(float[,,] map, int index)
		{
			// Computes a new splat map resulting in removing the given texture from the original
			if (map == null) return null;
			
			float[,,] output = new float[map.GetLength(0), map.GetLength(1), map.GetLength(2) - 1];
			// Removing the only texture leaves cells with no weights.
			if (output.GetLength(2) <= 0) return output;

			for (int i = 0; i < output.GetLength(0); i++)
			{
				for (int j = 0; j < output.GetLength(1); j++)
				{
					// Remove the specified texture, shift everything down by 1 past index, and scale by remaining sum
					float sum = 0;
					for (int k = 0; k < output.GetLength(2); k++)
					{
						int k2 = (k >= index) ? k + 1 : k;
						float value = map[i, j, k2];
						output[i, j, k] = value;
						sum += value;
					}

					if (sum < SplatMapUtils.SUM_THRESHOLD)
					{
						// If the weight removed was mostly all of it, start over.   Set first texture to 1
						output[i, j, 0] = 1;
					}
					else if (sum < 1 && map[i, j, index] > 0)
					{
						// Normalize all the textures to sum to 1 again
						for (int k = 0; k < output.GetLength(2); k++)
							output[i, j, k] = output[i, j, k] / sum;
					}
				}
			}
			return output;
		}
	}
}
