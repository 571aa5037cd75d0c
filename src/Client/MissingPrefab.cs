/*
 * Edit-mode Unity component that holds a serialized prefab path, a full prefab path and an
 * optional destroy callback. When Unity destroys the component, OnDestroy passes the component
 * itself to DestroyCallback if one is set.
 */
using UnityEngine;
using KS.Reactor;

namespace VALSANO.SceneFusion.Client
{
    [ExecuteInEditMode]
    internal class MissingPrefab : MonoBehaviour
    {
        #region Accessors

        public DestroyHandler DestroyCallback
        {
            get { return m_destroyCallback; }
            set { m_destroyCallback = value; }
        }

        public string FullPrefabPath
        {
            get { return m_fullPrefabPath; }
            set { m_fullPrefabPath = value; }
        }

        public string PrefabPath
        {
            get { return m_prefabPath; }
            set { m_prefabPath = value; }
        }

        #endregion

        #region Unity_Functions

        private void OnDestroy()
        {
            if (DestroyCallback != null)
            {
                DestroyCallback(this);
            }
        }

        #endregion

        public delegate void DestroyHandler(MissingPrefab script);

        private DestroyHandler m_destroyCallback;

        /// <summary>
        /// Not marked SerializeField, so unlike m_prefabPath it is not saved by Unity's serializer,
        /// and neither is the callback above; both must be set again after a reload.
        /// </summary>
        private string m_fullPrefabPath;

        [SerializeField]
        private string m_prefabPath;
    }
}
