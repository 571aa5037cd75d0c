/*
 * A node in a property tree that holds a single ksMultiType value, a list of child nodes, or
 * nothing. Holding nothing marks it as using its default. An optional syncer receives Sync, Commit
 * and OnDestroy. OnDestroy, and Sync when recursive, call the node's own syncer first and then
 * descend into array children depth first.
 */
using System;
using System.Collections.Generic;
using KS.Reactor;

namespace VALSANO.SceneFusion
{
    // Properties are usually single values, but can also be Arrays or
    // sets that are currently using a default value.
    //
    internal class ComponentProperty
    {
        public bool IsDefaultValue
        {
            get { return m_value == null && m_array == null; }
        }
        
        public bool IsArray
        {
            get { return m_array != null; }
        }
   
        public bool IsValue
        {
            // True whenever there is no array, including the default state. A default property
            // therefore counts as a value in ComponentInfo's typed lookups.
            get { return m_array == null; }
        }

        // Value for this component, if IsValue
        public ksMultiType Value
        {
            get { return m_value;}
            set
            {
                m_value = value;
            }
        }

        // Array contents, if IsArray
        public List<ComponentProperty> Array
        {
            get { return m_array; }
            set { m_array = value; }
        }

        public int ArraySize
        {
            get { return m_arraySize; }
            // Kept apart from Array.Count and never reconciled with it here. Both serializer
            // formats write the two numbers separately.
            set { m_arraySize = value; }
        }

        public ISyncComponentProperty Syncer
        {
            get { return m_syncer;}
            set
            {
                m_syncer = value;
            }
        }

        private ksMultiType m_value;
        private List<ComponentProperty> m_array;
        private int m_arraySize;
        private ISyncComponentProperty m_syncer;

        /// <summary>
        /// Only an array with recursive set descends, and each child is then synced recursively as
        /// well.
        /// </summary>
        public void Sync(bool recursive = false)
        {
            if(m_syncer != null)
            {
                m_syncer.Sync(this);
            }
            if(IsArray && recursive)
            {
                foreach(ComponentProperty p in m_array)
                {
                    p.Sync(true);
                }
            }
        }
        
        public void Commit()
        {
            if(m_syncer != null)
            {
                m_syncer.Commit(this);
            }
        }
       
        /// <summary>
        /// Unlike Sync, this always cascades into array children. A syncer on every node in the
        /// tree is therefore told.
        /// </summary>
        public void OnDestroy()
        {
            if(m_syncer != null)
            {
                m_syncer.OnDestroy();
            }
            if(IsArray)
            {
                foreach(ComponentProperty p in m_array)
                {
                    p.OnDestroy();
                }
            }
        }
    }
}
