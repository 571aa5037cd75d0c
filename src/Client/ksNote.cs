using System;
using System.Collections.Generic;
using UnityEngine;
using KS.Reactor;

namespace VALSANO.SceneFusion.Client 
{
    /// <summary>
    /// Component for displaying textual notes in the <see cref="ksUserList"/>.
    /// Notes have a textual body and a read/unread status. Their visibility
    /// can be toggled in the inspector or the <see cref="ksUserList"/>.
    /// </summary>
    /// \ingroup dataStructures
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	public class ksNote : MonoBehaviour
	{  
        /// <summary>
        /// Stores all active notes first in first out.
        /// </summary>
        public static ksLinkedList<ksNote> NoteList
        {
            get { return m_notes; }
        }

        #region External

        /// <summary>
        /// The content displayed.
        /// </summary>
        public string Content
        {
            get { return m_content; }
            set { m_content = value; }
        }

        /// <summary>
        /// Only displayed if true (inspector and local <see cref="ksUserList"/>)
        /// </summary>
        public bool ShowNote
        {
            get { return m_showNote; }
            set 
            { 
                m_showNote = value; 
            }
        }

        /// <summary>
        /// Control the read/unread status of a note.
        /// </summary>
        public bool IsRead
        {
            get { return m_isRead; }
            set { m_isRead = value; }
        }

        /// <summary>
        /// Editor only; Whether this note has been selected to highlight a
        /// world-space GUI when using the <see cref="ksUserList"/>.
        /// </summary>
        public bool Selected 
        { 
            get { return m_selected; }
            set { m_selected = value; }
        }

        #endregion

        #region Internal

        [SerializeField]
        public Vector2 ScrollPosition = Vector2.zero;
        
        /// <summary>
        /// Not serialized, so it resets to false when the object is reloaded.
        /// </summary>
        bool m_showNote;
        
        [SerializeField]
        private string m_content = "";

        /// <summary>
        /// Not serialized, so reloaded notes count as read.
        /// </summary>
        bool m_isRead = true;
        
        bool m_selected;

        #endregion

        #region Unity_Functions

        /// <summary>
        /// Duplicate adds are guarded against because OnEnable runs again after each disable/enable
        /// and script reload.
        /// </summary>
        void OnEnable()
        {
            if (!m_notes.Contains(this))
            {
                m_notes.Add(this);
            }
        }

        /// <summary>
        /// Notes leave the list only when destroyed, so disabled notes stay in it.
        /// </summary>
        private void OnDestroy()
        {
            m_notes.Remove(this);
        }

		#endregion

		#region Private_Variables
        
        /// <summary>
        /// Static, so the list is shared by all scenes and is lost on a domain reload.
        /// </summary>
        private static ksLinkedList<ksNote> m_notes = new ksLinkedList<ksNote>();

		#endregion
	}
}
