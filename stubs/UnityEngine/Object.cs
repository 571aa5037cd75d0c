// Stand-in for the engine's object model (namespace UnityEngine), GameObject and MonoBehaviour: not the engine, only what lets
// the plug-in's components run. AddComponent calls OnEnable, DestroyImmediate calls OnDestroy and SendMessage
// calls the named method on each component, as the editor does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// Unlike Unity, which destroys any Object and calls OnDisable before OnDestroy, this stub
        /// ignores anything but a MonoBehaviour and calls only OnDestroy.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            MonoBehaviour component = obj as MonoBehaviour;
            if (component == null) return;
            component.gameObject.m_components.Remove(component);
            Invoke(component, "OnDestroy");
        }

        internal static void Invoke(Object target, string methodName)
        {
            MethodInfo method = target.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null) method.Invoke(target, null);
        }
    }

    public class GameObject : Object
    {
        internal List<MonoBehaviour> m_components = new List<MonoBehaviour>();

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.gameObject = this;
            m_components.Add(component);
            // Unity calls Awake before OnEnable; this stub calls only OnEnable.
            Invoke(component, "OnEnable");
            return component;
        }

        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour component in m_components.ToArray())
            {
                Invoke(component, methodName);
            }
        }
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    [Flags]
    public enum HideFlags
    {
        HideInInspector = 2,
        NotEditable = 8,
        DontSaveInBuild = 16
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
