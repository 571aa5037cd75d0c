/*
 * Reads tree data in the bit layout TreeEncoder writes. The first Decode reads a full snapshot:
 * the tree-type count, the player count, then each player's creator id and tree groups. The second
 * reads a diff: two flag bits, the added trees of one creator, then (creator, num) pairs for
 * removed trees. In the diff, type indices are remapped through a PaletteDiffQueue. Both methods
 * catch any exception, log it and return empty results instead of partial ones.
 */
using System;
using System.Collections.Generic;
using KS.Reactor;
using UnityEngine;

namespace VALSANO.SceneFusion
{
    internal class TreeDecoder
    {
        public List<TerrainTree> Decode(byte[] data, out int numTreeTypes)
        {
            // Assigned before the try so the out parameter is always set. If reading fails after
            // the first value, numTreeTypes keeps the value already read while the list comes back
            // empty.
            numTreeTypes = 0;
            try
            {
                ksBitIStream input = new ksBitIStream(data);
                numTreeTypes = (int)input.ReadEncodedUInt();
                uint numPlayers = input.ReadEncodedUInt();
                List<TerrainTree> trees = new List<TerrainTree>();
                for (uint i = 0; i < numPlayers; i++)
                {
                    uint creatorId = input.ReadEncodedUInt();
                    DecodeTrees(input, trees, numTreeTypes, creatorId);
                }
                return trees;
            }
            catch (Exception e)
            {
                ksLog.Error(this, "Decoding Error", e);
                return new List<TerrainTree>();
            }
        }

        public void Decode(byte[] diff, PaletteDiffQueue paletteDiff, int numTreeTypes, 
                           out List<TerrainTree> addedTrees, out uint[] removedIds)
        {
            try
            {
                ksBitIStream input = new ksBitIStream(diff);
                bool addTrees = input.ReadBits(1) != 0;
                bool removeTrees = input.ReadBits(1) != 0;
                addedTrees = new List<TerrainTree>();
                if (addTrees)
                {
                    uint creatorId = input.ReadEncodedUInt();
                    DecodeTrees(input, addedTrees, numTreeTypes, creatorId, paletteDiff);
                }
                if (removeTrees)
                {
                    uint numTrees = input.ReadEncodedUInt();
                    // Removed trees are returned as a flat array of pairs: element 2k is the
                    // creator id and element 2k+1 the num of the k-th tree. For example, 3
                    // removals give 6 entries.
                    removedIds = new uint[numTrees * 2];
                    for (uint i = 0; i < numTrees; i++)
                    {
                        removedIds[i * 2] = input.ReadEncodedUInt();
                        removedIds[i * 2 + 1] = input.ReadEncodedUInt();
                    }
                }
                else
                {
                    removedIds = new uint[0];
                }
            }
            catch (Exception e)
            {
                // Both out parameters are reassigned here so a partly filled list or array never
                // reaches the caller.
                addedTrees = new List<TerrainTree>();
                removedIds = new uint[0];
                ksLog.Error(this, "Decoding Error", e);
            }
        }

        private void DecodeTrees(ksBitIStream input, List<TerrainTree> trees, int numTreeTypes, 
                                 uint creatorId, PaletteDiffQueue paletteDiff = null)
        {
            // The number of type groups read is the given type count reduced by
            // paletteDiff.Delta(). For example, 5 types and a delta of 1 read 4 groups.
            if (paletteDiff != null)
            {
                numTreeTypes -= paletteDiff.Delta();
            }
            // A nonzero protoNum means the trees are numbered consecutively from it across all
            // groups, in stream order. Zero means each tree is followed by its own num. For
            // example, protoNum 10 with groups of 2 and 1 trees gives nums 10, 11 and 12.
            uint protoNum = input.ReadEncodedUInt();
            for (int i = 0; i < numTreeTypes; i++)
            {
                // A negative adjusted index drops that group's trees. They are still fully read,
                // including their nums, so the stream stays aligned for the groups that follow.
                int index = paletteDiff == null ? i : paletteDiff.AdjustIndex(i, false);
                uint numInType = input.ReadEncodedUInt();
                for (uint j = 0; j < numInType; j++)
                {
                    TerrainTree tree = DecodeTree(input);
                    if (protoNum > 0)
                    {
                        tree.Num = protoNum;
                        protoNum++;
                    }
                    else
                    {
                        tree.Num = input.ReadEncodedUInt();
                    }
                    if (index >= 0)
                    {
                        tree.Type = index;
                        tree.CreatorId = creatorId;
                        trees.Add(tree);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors TreeEncoder.EncodeTree. A set flag bit after Scale.X means Scale.Y equals it. A
        /// set bit after the red byte means G and B copy R and alpha is 255.
        /// </summary>
        private TerrainTree DecodeTree(ksBitIStream input)
        {
            TerrainTree tree = new TerrainTree();
            tree.Position.X = EncoderUtils.DecodeFloat(input, EncoderUtils.Range.ZERO_TO_ONE);
            tree.Position.Y = EncoderUtils.DecodeFloat(input, EncoderUtils.Range.ZERO_TO_ONE);
            tree.Scale.X = EncoderUtils.DecodeFloat(input, EncoderUtils.Range.POSITIVE);
            if (input.ReadBits(1) == 0)
            {
                tree.Scale.Y = EncoderUtils.DecodeFloat(input, EncoderUtils.Range.POSITIVE);
            }
            else
            {
                tree.Scale.Y = tree.Scale.X;
            }
            tree.Rotation = EncoderUtils.DecodeFloat(input, EncoderUtils.Range.ALL);
            tree.ColourR = (byte)input.ReadBits(8);
            if (input.ReadBits(1) == 0)
            {
                tree.ColourG = (byte)input.ReadBits(8);
                tree.ColourB = (byte)input.ReadBits(8);
                tree.ColourA = (byte)input.ReadBits(8);
            }
            else
            {
                tree.ColourG = tree.ColourR;
                tree.ColourB = tree.ColourR;
                tree.ColourA = 255;
            }
            return tree;
        }
    }
}
