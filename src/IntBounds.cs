namespace VALSANO.SceneFusion
{
    /// <summary>
    /// An integer rectangle of map cells. A struct, so a decoder may move its own copy.
    /// </summary>
    internal struct IntBounds
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public bool Contains(int x, int y)
        {
            return x >= X && x < X + Width && y >= Y && y < Y + Height;
        }
    }
}
