/*
 * Unity component whose only content is a serialized script name string, read and written through
 * ScriptName; it has no behaviour of its own.
 */
using UnityEngine;
using KS.Reactor;

namespace VALSANO.SceneFusion.Client
{
    internal class MissingComponent : MonoBehaviour
    {
        #region Accessors

        public string ScriptName
        {
            get { return m_scriptName; }
            set { m_scriptName = value; }
        }

        #endregion

        #region Private_Variables

        [SerializeField]
        private string m_scriptName;

        #endregion
    }
}
