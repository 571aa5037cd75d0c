/*
 * Forwards Unity's OnGUI callback to every handler subscribed to OnDraw, and does nothing when
 * none is subscribed.
 */
using UnityEngine;
using KS.Reactor;

namespace VALSANO.SceneFusion.Client 
{
    internal class GUIHook : MonoBehaviour
    {
        private void OnGUI()
        {
            if (OnDraw != null)
            {
                OnDraw();
            }
        }

        public delegate void DrawCallback();
        public event DrawCallback OnDraw;
    }
}
