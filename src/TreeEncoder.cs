/*
 * Writes trees into a bit stream in the layout TreeDecoder reads. One Encode writes a single
 * creator's trees as a full snapshot. Another writes every player's trees, in ascending player id
 * order. The third writes a diff of added trees and removed (CreatorId, Num) pairs. When a creator
 * id and nextNum are passed, the written trees are stamped with that creator and with consecutive
 * nums from nextNum, and nextNum is advanced past them, so the caller must keep nextNum between
 * calls. Each stream is aligned before its bytes are returned.
 */
using System;
using System.Collections.Generic;
using KS.Reactor;
using UnityEngine;

namespace VALSANO.SceneFusion
{
    internal class TreeEncoder
    {
        public byte[] Encode(List<TerrainTree> trees, int numTreeTypes, uint creatorId, 
                             ref uint nextNum)
        {
            List<byte> buffer = new List<byte>();
            ksBitOStream output = new ksBitOStream(buffer);
            output.WriteEncodedValue((uint)numTreeTypes);
            // An empty list is written as zero players and a nonempty one as exactly one player,
            // so both match the multi-player layout TreeDecoder's snapshot Decode reads.
            if (trees.Count == 0)
            {
                output.WriteEncodedValue(0);
            }
            else
            {
                output.WriteEncodedValue(1);
                output.WriteEncodedValue(creatorId);
                EncodeTrees(output, trees, numTreeTypes, creatorId, ref nextNum);
            }
            output.Align();
            return buffer.ToArray();
        }

        public byte[] Encode(Dictionary<uint, List<TerrainTree>> playerTrees, int numTreeTypes)
        {
            List<byte> buffer = new List<byte>();
            ksBitOStream output = new ksBitOStream(buffer);
            output.WriteEncodedValue((uint)numTreeTypes);
            output.WriteEncodedValue((uint)playerTrees.Count);
            List<uint> playerIds = new List<uint>(playerTrees.Keys);
            // Sorting the ids makes the output independent of dictionary order, so equal inputs
            // give identical bytes.
            playerIds.Sort();
            foreach (uint playerId in playerIds)
            {
                output.WriteEncodedValue(playerId);
                EncodeTrees(output, playerTrees[playerId], numTreeTypes);
            }
            output.Align();
            return buffer.ToArray();
        }

        public byte[] Encode(List<TerrainTree> addedTrees, List<TerrainTree> removedTrees, 
                             int numTreeTypes, uint creatorId, ref uint nextNum)
        {
            List<byte> buffer = new List<byte>();
            ksBitOStream output = new ksBitOStream(buffer);
            // Two flag bits tell the decoder which of the added and removed sections follow. With
            // both lists empty, the message is only these bits.
            output.WriteBits(addedTrees.Count > 0 ? 1u : 0u, 1);
            output.WriteBits(removedTrees.Count > 0 ? 1u : 0u, 1);
            if (addedTrees.Count > 0)
            {
                output.WriteEncodedValue(creatorId);
                EncodeTrees(output, addedTrees, numTreeTypes, creatorId, ref nextNum);
            }
            if (removedTrees.Count > 0)
            {
                // Only CreatorId and Num of each removed tree are written, and TreeDecoder returns
                // them as consecutive pairs in this order.
                output.WriteEncodedValue((uint)removedTrees.Count);
                foreach (TerrainTree tree in removedTrees)
                {
                    output.WriteEncodedValue(tree.CreatorId);
                    output.WriteEncodedValue(tree.Num);
                }
            }
            output.Align();
            return buffer.ToArray();
        }

        private void EncodeTrees(ksBitOStream output, List<TerrainTree> trees, int numTreeTypes)
        {
            // nextNum starts at zero here, which the order check below treats as not yet seeded.
            uint unused = 0;
            EncodeTrees(output, trees, numTreeTypes, 0, ref unused, /*assignIds=*/false);
        }

        /// <summary>
        /// Trees are grouped by Type and written in type order 0..numTreeTypes-1. Trees whose Type
        /// is outside that range are silently not written, and are not renumbered either.
        /// </summary>
        private void EncodeTrees(ksBitOStream output, List<TerrainTree> trees, int numTreeTypes,
                                 uint creatorId, ref uint nextNum, bool assignIds = true)
        {
            // Groups are filled in list order, so trees keep their relative order within each
            // type.
            Dictionary<int, List<TerrainTree>> organizedTrees = new Dictionary<int, List<TerrainTree>>();
            foreach (TerrainTree tree in trees)
            {
                List<TerrainTree> list;
                if (!organizedTrees.TryGetValue(tree.Type, out list))
                {
                    list = new List<TerrainTree>();
                    organizedTrees[tree.Type] = list;
                }
                list.Add(tree);
            }
            bool sortedByNum = true;
            // Without id assignment, the existing nums are checked. They must run consecutively
            // across the types in ascending type order, starting from the first tree's num. For
            // example, nums 7 and 8 in type 0 followed by 9 in type 1 pass. Nums 7 and 9 fail, and
            // every tree then carries its own num.
            if (!assignIds)
            {
                uint firstNum = 0;
                //iterate over all tree types, making sure they are in sorted order
                for (int i = 0; i < numTreeTypes; i++)
                {
                    List<TerrainTree> list;
                    if (organizedTrees.TryGetValue(i, out list))
                    {
                        //initialize nextNum if it hasn't been initialized yet
                        if (nextNum == 0)
                        {
                            // Seeds the expected num from the first tree of the lowest type
                            // present.
                            nextNum = list[0].Num;
                            firstNum = nextNum;
                        }
                        //ensure trees are in the correct order
                        foreach (TerrainTree tree in list)
                        {
                            if (tree.Num != nextNum)
                            {
                                sortedByNum = false;
                                break;
                            }
                            nextNum++;
                        }
                    }
                    //check if trees were found to be mis-ordered, so we don't
                    //waste unnecessary time sorting the remaining trees types
                    if (!sortedByNum)
                    {
                        break;
                    }
                }
                // Restores the starting num so the value written below is the first tree's num,
                // not one past the last.
                nextNum = firstNum;
            }
            //if the trees are already in sorted order, we just send the first num
            //instead of specifying num for every tree
            if (sortedByNum)
            {
                // When ids are assigned, this is the caller's next free num, and the trees receive
                // consecutive nums from it in the same order they are written. The decoder can
                // therefore rebuild every num from this single value.
                output.WriteEncodedValue(nextNum);
            }
            else
            {
                // Zero tells TreeDecoder that each tree is followed by its own num.
                output.WriteEncodedValue(0);
            }
            for (int i = 0; i < numTreeTypes; i++)
            {
                List<TerrainTree> list;
                if (!organizedTrees.TryGetValue(i, out list))
                {
                    // A zero count keeps the groups positional, because the decoder reads exactly
                    // one count per type index.
                    output.WriteEncodedValue(0);
                    continue;
                }
                output.WriteEncodedValue((uint)list.Count);
                foreach (TerrainTree tree in list)
                {
                    EncodeTree(output, tree);
                    // Ids are stamped on the caller's TerrainTree objects after each is written,
                    // so the input list is modified.
                    if (assignIds)
                    {
                        tree.CreatorId = creatorId;
                        tree.Num = nextNum;
                        nextNum++;
                    }
                    else if (!sortedByNum)
                    {
                        output.WriteEncodedValue(tree.Num);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same flag layout as TreeDecoder.DecodeTree. A uniform scale saves one float,
        /// and an opaque grey colour saves 24 bits, each at the cost of a single flag bit.
        /// </summary>
        private void EncodeTree(ksBitOStream output, TerrainTree tree)
        {
            EncoderUtils.EncodeFloat(output, tree.Position.X, EncoderUtils.Range.ZERO_TO_ONE);
            EncoderUtils.EncodeFloat(output, tree.Position.Y, EncoderUtils.Range.ZERO_TO_ONE);
            EncoderUtils.EncodeFloat(output, tree.Scale.X, EncoderUtils.Range.POSITIVE);
            if (tree.Scale.Y == tree.Scale.X)
            {
                output.WriteBits(1, 1);
            }
            else
            {
                output.WriteBits(0, 1);
                EncoderUtils.EncodeFloat(output, tree.Scale.Y, EncoderUtils.Range.POSITIVE);
            }
            EncoderUtils.EncodeFloat(output, tree.Rotation, EncoderUtils.Range.ALL);
            output.WriteBits(tree.ColourR, 8);
            if (tree.ColourA == 255 && tree.ColourR == tree.ColourG && tree.ColourR == tree.ColourB)
            {
                output.WriteBits(1, 1);
            }
            else
            {
                output.WriteBits(0, 1);
                output.WriteBits(tree.ColourG, 8);
                output.WriteBits(tree.ColourB, 8);
                output.WriteBits(tree.ColourA, 8);
            }
        }
    }
}
