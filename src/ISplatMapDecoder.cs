/*
 * Decoding contract for 3D float maps: whole maps from data and a resolution, or diffs that are
 * applied to an existing map or returned as a new one, using a palette diff and optional bounds.
 */
using KS.Reactor;
using UnityEngine;

namespace VALSANO.SceneFusion 
{
    internal interface ISplatMapDecoder
    {
        float[,,] Decode(byte[] data, int resolution);
        void Decode(byte[] diff, float[,,] map, PaletteDiffQueue paletteDiff);
        void Decode(byte[] diff, float[,,] map, PaletteDiffQueue paletteDiff, IntBounds bounds);
        float[,,] Decode(byte[] diff, int numTextures, PaletteDiffQueue paletteDiff, out int offsetX, out int offsetY);
        float[,,] Decode(byte[] diff, int numTextures, PaletteDiffQueue paletteDiff, IntBounds bounds);
    }
}
