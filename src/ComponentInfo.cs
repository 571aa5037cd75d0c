/*
 * Holds one component's type name, reference id and property tree. HasData, a null name and null
 * properties together encode its state. With data, a null name means a component on a prefab and
 * null properties mean destroyed. The ReferenceId-only constructor makes a placeholder that has no
 * data. GetPropertyAt walks nested arrays by an index path, and the typed lookups log a warning
 * and return null when the kind found does not match.
 */
using KS.Reactor;
using System;
using System.Collections.Generic;

namespace VALSANO.SceneFusion
{
    // Combination of a component type (name) and properties
    //
    internal class ComponentInfo
    {
        // Public 
        //
        public string Name
        {
            get { return m_name; }
            set { m_name = value;}
        }
        
        public List<ComponentProperty> Properties
        {
            get { return m_properties;}
            set 
            { 
                m_properties = value;
                // A non-null list sets HasData, but assigning null leaves it unchanged. A
                // component that has data and then gets null properties therefore reads as
                // destroyed.
                if(value != null) m_hasData = true;
            }
        }
        
        public ReferenceId ReferenceId
        {
            get { return m_referenceId; }
            set { m_referenceId = value; }
        }

        public bool HasData
        {
            get { return m_hasData; }
            set { m_hasData = value; }
        }

        public bool IsInPrefab
        {
            get { return m_name == null && m_hasData; }
        }

        public bool IsDestroyed
        {
            get { return m_properties == null && m_hasData; }
        }
        
        
        // Private members
        //
        private string m_name;
        private List<ComponentProperty> m_properties;
        private ReferenceId m_referenceId;
        private bool m_hasData = true;

        // Public functions
        //
        public ComponentInfo()
        {
            // Name and properties both start null while m_hasData stays true. A fresh instance
            // therefore reports both IsInPrefab and IsDestroyed until Properties or Name is set.
            m_name = null; // Deserialized and component is on prefab
        }
        
        public ComponentInfo(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// Without data, IsInPrefab and IsDestroyed are both false whatever the name and properties
        /// hold.
        /// </summary>
        public ComponentInfo(ReferenceId referenceId)
        {
            m_referenceId = referenceId;
            m_hasData = false;
        }
        
        public ComponentProperty GetPropertyAt(params int[] indexes)
        {
            if(m_properties == null)
            {
                return null;
            }
            ComponentProperty property = null;
            List<ComponentProperty> properties = m_properties;
            // Each index selects an entry at the current level and then descends into that entry's
            // Array. The path (2, 0) returns element 0 of the array held by property 2. Stepping
            // through a value, whose Array is null, or out of range returns null. An empty path
            // returns null.
            foreach(int index in indexes)
            {
                if(properties == null || index < 0 || index >= properties.Count)
                {
                    return null;
                }
                property = properties[index];
                properties = property.Array;
            }
            return property;
        }

        public ComponentProperty GetValuePropertyAt(params int[] indexes)
        {
            // Passing a bool first selects the private overload below, not the params one.
            return GetPropertyAt(true, indexes);
        }
        
        public ComponentProperty GetArrayPropertyAt(params int[] indexes)
        {
            return GetPropertyAt(false, indexes);
        }

        private ComponentProperty GetPropertyAt(bool expectValue, int[] indexes)
        {
            ComponentProperty property = GetPropertyAt(indexes);
            // A default property has no array, so it satisfies a value lookup but not an array
            // lookup.
            if(property == null || property.IsValue != expectValue)
            {
                string expected = expectValue ? "value" : "array";
                string name = IsInPrefab ? "prefab component" : m_name;
                string found = property == null ? "nothing" : property.IsValue ? "value" : "array";
                // Produces messages such as "Expected array property at (2, 0) on prefab component
                // but found value."
                ksLog.Warning(this, "Expected "+expected+" property at "+GetIndexesString(indexes)+" on "+name+" but found "+found+".");
                return null;
            }
            return property;
        }

        private string GetIndexesString(int[] indexes)
        {
            var s = "(";
            for(int i = 0; i < indexes.Length; i++)
            {
                if(i > 0)
                {
                    s += ", ";
                }
                s += indexes[i];
            }
            s += ")";
            return s;
        }
    }
}
