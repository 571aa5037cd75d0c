using KS.Reactor;
using UnityEngine;

namespace VALSANO.SceneFusion.Client
{
    /// <summary>
    /// Makes the game object not editable in editor, and hides this component
    /// in the inspector and leaves it out of builds.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("")]
    internal class LockComponent : MonoBehaviour
    {
        /// <summary>
        /// Sets NotEditable on the whole object. The component's own flags also keep it out of
        /// builds.
        /// </summary>
        private void OnEnable()
        {
            gameObject.hideFlags = gameObject.hideFlags | HideFlags.NotEditable;
            hideFlags = HideFlags.HideInInspector | HideFlags.DontSaveInBuild;
        }

        /// <summary>
        /// Clears only the NotEditable bit, leaving other hide flags as they were.
        /// </summary>
        private void OnDestroy()
        {
            gameObject.hideFlags = gameObject.hideFlags & ~HideFlags.NotEditable;
        }
    }
}
