// Stand-in replacement for the KS.Reactor networking library's 2D vector, written from its callers in src/.
namespace KS.Reactor
{
    public struct ksVector2
    {
        public float X;
        public float Y;

        public ksVector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
