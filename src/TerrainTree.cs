/*
 * Mutable copy of a Unity TreeInstance used for tree syncing. The horizontal position and the
 * width and height scale are stored as 2D vectors, the colour as four bytes, and Type holds the
 * prototype index. CreatorId and Num have no TreeInstance counterpart. TreeEncoder stamps them,
 * TreeDecoder restores them, and a removed tree is sent only as this pair.
 */
using System;
using UnityEngine;
using KS.Reactor;

namespace VALSANO.SceneFusion 
{
    internal class TerrainTree 
    {
        public uint CreatorId;
        public uint Num;
        public ksVector2 Position;
        public ksVector2 Scale;
        public float Rotation;
        public byte ColourR;
        public byte ColourG;
        public byte ColourB;
        public byte ColourA;
        public int Type;

        public TerrainTree() {}

        public TerrainTree(ksVector2 position, ksVector2 scale, float rotation, 
                           byte colourR, byte colourG, byte colourB, byte colourA, 
                           int type, uint creatorId = 0, uint num = 0)
        {
            Position = position;
            Scale = scale;
            Rotation = rotation;
            ColourR = colourR;
            ColourG = colourG;
            ColourB = colourB;
            ColourA = colourA;
            Type = type;
            CreatorId = creatorId;
            Num = num;
        }

        /// <summary>
        /// Copies the x and z of the position into Position.X and Position.Y, so the height is
        /// dropped. CreatorId and Num stay zero.
        /// </summary>
        public TerrainTree(TreeInstance tree)
        {
            Position = new ksVector2(tree.position.x, tree.position.z);
            Scale = new ksVector2(tree.widthScale, tree.heightScale);
            Rotation = tree.rotation;
            ColourR = tree.color.r;
            ColourG = tree.color.g;
            ColourB = tree.color.b;
            ColourA = tree.color.a;
            Type = tree.prototypeIndex;
        }

        public TreeInstance CreateTreeInstance()
        {
            TreeInstance instance = new TreeInstance();
            // The height is set to zero because only x and z are stored, and lightmapColor is
            // always set to opaque white.
            instance.position = new Vector3(Position.X, 0, Position.Y);
            instance.widthScale = Scale.X;
            instance.heightScale = Scale.Y;
            instance.rotation = Rotation;
            instance.color = new Color32(ColourR, ColourG, ColourB, ColourA);
            instance.prototypeIndex = Type;
            instance.lightmapColor = new Color32(255, 255, 255, 255);
            return instance;
        }

        /// <summary>
        /// Uses exact field-by-field equality on the stored values only. The y position, lightmap
        /// colour, CreatorId and Num are ignored, so trees with different ids can still match.
        /// </summary>
        public bool Equals(TreeInstance tree)
        {
            return tree.position.x == Position.X && tree.position.z == Position.Y &&
                   tree.widthScale == Scale.X && tree.heightScale == Scale.Y &&
                   tree.rotation == Rotation && tree.color.r == ColourR && 
                   tree.color.g == ColourG && tree.color.b == ColourB &&
                   tree.color.a == ColourA && tree.prototypeIndex == Type;
        }
    }
}
