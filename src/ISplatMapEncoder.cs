/*
 * Encodes a 3D float map whole, or as a diff between two maps at an offset, and reports Progress.
 */
using System;
using KS.Reactor;

namespace VALSANO.SceneFusion
{
    internal interface ISplatMapEncoder
    {
        float Progress { get; }
        byte[] Encode(float[,,] map);
        byte[] Encode(float[,,] map1, float[,,] map2, int offsetX, int offsetY, bool updateMap1 = true);
    }
}
