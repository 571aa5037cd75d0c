/*
 * Keeps tree Type indices consistent when a tree type is inserted or removed at an index.
 * Insertion shifts every type at or above the index up by one. Removal deletes the trees of that
 * type and shifts higher types down by one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VALSANO.SceneFusion
{
    internal class TreeUtils
    {
        public static void InsertTreeType(List<TerrainTree> trees, int type)
        {
            for (int i = 0; i < trees.Count; i++)
            {
                TerrainTree tree = trees[i];
                if (tree.Type >= type)
                {
                    tree.Type++;
                }
            }
        }

        public static void RemoveTreeType(List<TerrainTree> trees, int type)
        {
            // Iterates backwards so RemoveAt does not shift an unvisited tree into the current
            // slot and skip it.
            for (int i = trees.Count - 1; i >= 0; i--)
            {
                TerrainTree tree = trees[i];
                if (tree.Type > type)
                {
                    tree.Type--;
                }
                else if (tree.Type == type)
                {
                    trees.RemoveAt(i);
                }
            }
        }
    }
}
