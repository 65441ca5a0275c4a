// Stand-in for the Unity engine: the base of engine objects (null when destroyed), Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Nesting deeper than this is copied as null and not created on a new component. Unity's
        /// own limit is ten levels.
        /// </summary>
        private const int MaxSerialisationDepth = 7;

        private string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        internal static bool IsNull(Object lObject)
        {
            return ReferenceEquals(lObject, null) || lObject.m_Destroyed;
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            Engine.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        /// <summary>
        /// Does nothing here; Unity keeps the target alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // The first component of type T on an active object of the scene.
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject lRoot in Engine.s_Roots)
            {
                T lFound = lRoot.GetComponentInChildren<T>();
                if (lFound != null)
                {
                    return lFound;
                }
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original);
        }

        private static Object Clone(Object lOriginal)
        {
            if (IsNull(lOriginal))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Component lComponent = lOriginal as Component;
            GameObject lSource = lComponent != null ? lComponent.gameObject : lOriginal as GameObject;
            if (lSource == null)
            {
                // The copy is shallow, so reference fields are shared with the original. A cloned
                // Material, for example, shares its colour and texture dictionaries, and SetColor
                // on the copy also changes the original. Unity's copy of such an asset has its own
                // data.
                Object lCopy = (Object)lOriginal.MemberwiseClone();
                lCopy.name = lOriginal.name + "(Clone)";
                return lCopy;
            }

            Dictionary<Object, Object> lMap = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject lRoot = CopyHierarchy(lSource, lMap);
            lRoot.name = lSource.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> lPair in lMap)
            {
                if (lPair.Key is Component && !(lPair.Key is Transform))
                {
                    Behaviour lFrom = lPair.Key as Behaviour;
                    if (lFrom != null)
                    {
                        ((Behaviour)lPair.Value).m_Enabled = lFrom.m_Enabled;
                    }
                    CopySerialised(lPair.Key, lPair.Value, lMap, 0);
                }
            }
            Engine.s_Roots.Add(lRoot);
            lRoot.transform.position = lSource.transform.position;
            lRoot.transform.rotation = lSource.transform.rotation;
            if (lRoot.activeInHierarchy)
            {
                Engine.Propagate(lRoot, true);
            }
            return lComponent != null ? lMap[lComponent] : lRoot;
        }

        private static GameObject CopyHierarchy(GameObject lSource, Dictionary<Object, Object> lMap)
        {
            GameObject lCopy = new GameObject(lSource.name, false);
            lCopy.m_InScene = true;
            lCopy.m_ActiveSelf = lSource.m_ActiveSelf;
            lCopy.layer = lSource.layer;
            lMap[lSource] = lCopy;
            Transform lFrom = lSource.transform;
            Transform lTo = lCopy.transform;
            lMap[lFrom] = lTo;
            lTo.localPosition = lFrom.localPosition;
            lTo.localRotation = lFrom.localRotation;
            lTo.localScale = lFrom.localScale;
            for (int i = 1; i < lSource.m_Components.Count; i++)
            {
                Component lComponent = (Component)Activator.CreateInstance(lSource.m_Components[i].GetType(), true);
                lCopy.Attach(lComponent);
                lMap[lSource.m_Components[i]] = lComponent;
            }
            foreach (Transform lChild in lFrom.m_Children)
            {
                Transform lChildCopy = CopyHierarchy(lChild.gameObject, lMap).transform;
                lChildCopy.m_Parent = lTo;
                lTo.m_Children.Add(lChildCopy);
            }
            return lCopy;
        }

        // The fields Unity would serialise; engine types keep all their own fields.
        private static IEnumerable<FieldInfo> SerialisedFields(Type lType)
        {
            for (Type t = lType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool lEngineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo lField in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (lEngineType ? !lField.IsDefined(typeof(NonSerializedAttribute), false) : IsSerialised(lField))
                    {
                        yield return lField;
                    }
                }
            }
        }

        private static bool IsSerialised(FieldInfo lField)
        {
            return !lField.IsInitOnly && !lField.IsDefined(typeof(NonSerializedAttribute), false)
                && (lField.IsPublic || lField.IsDefined(typeof(SerializeField), false))
                && IsSerialisable(lField.FieldType);
        }

        private static bool IsSerialisable(Type lType)
        {
            if (lType.IsPrimitive || lType.IsEnum || lType == typeof(string) || lType.IsValueType || typeof(Object).IsAssignableFrom(lType))
            {
                return true;
            }
            if (lType.IsArray)
            {
                return IsSerialisable(lType.GetElementType());
            }
            if (lType.IsGenericType && lType.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerialisable(lType.GetGenericArguments()[0]);
            }
            return IsSerialisableClass(lType);
        }

        private static bool IsSerialisableClass(Type lType)
        {
            return lType.IsClass && !lType.IsAbstract && lType.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(lType)
                && (lType.Namespace == null || !lType.Namespace.StartsWith("System"));
        }

        private static void CopySerialised(object lFrom, object lTo, Dictionary<Object, Object> lMap, int lDepth)
        {
            foreach (FieldInfo lField in SerialisedFields(lFrom.GetType()))
            {
                lField.SetValue(lTo, CopyValue(lField.GetValue(lFrom), lMap, lDepth));
            }
        }

        // Objects inside the copied hierarchy are replaced by their copies; arrays, lists and serialisable classes are copied.
        private static object CopyValue(object lValue, Dictionary<Object, Object> lMap, int lDepth)
        {
            if (lValue == null || lValue is string || lValue.GetType().IsValueType)
            {
                return lValue;
            }
            if (lValue is Object)
            {
                Object lCopy;
                return lMap.TryGetValue((Object)lValue, out lCopy) ? lCopy : lValue;
            }
            if (lDepth > MaxSerialisationDepth)
            {
                return null;
            }
            Type lType = lValue.GetType();
            Array lArray = lValue as Array;
            if (lArray != null)
            {
                Array lNewArray = (Array)lArray.Clone();
                for (int i = 0; i < lArray.Length; i++)
                {
                    lNewArray.SetValue(CopyValue(lArray.GetValue(i), lMap, lDepth + 1), i);
                }
                return lNewArray;
            }
            if (lType.IsGenericType && lType.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList lNewList = (IList)Activator.CreateInstance(lType);
                foreach (object lItem in (IList)lValue)
                {
                    lNewList.Add(CopyValue(lItem, lMap, lDepth + 1));
                }
                return lNewList;
            }
            if (!IsSerialisableClass(lType))
            {
                return lValue;
            }
            object lNew = RuntimeHelpers.GetUninitializedObject(lType);
            CopySerialised(lValue, lNew, lMap, lDepth + 1);
            return lNew;
        }

        // As Unity does for a new component: serialised fields left null start empty.
        internal static void InitSerialised(object lTarget, int lDepth)
        {
            foreach (FieldInfo lField in SerialisedFields(lTarget.GetType()))
            {
                Type lType = lField.FieldType;
                if (lField.DeclaringType.Assembly == typeof(Object).Assembly || lField.GetValue(lTarget) != null)
                {
                    continue;
                }
                if (lType == typeof(string))
                {
                    lField.SetValue(lTarget, "");
                }
                else if (lType.IsArray)
                {
                    lField.SetValue(lTarget, Array.CreateInstance(lType.GetElementType(), 0));
                }
                else if (lType.IsGenericType && lType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    lField.SetValue(lTarget, Activator.CreateInstance(lType));
                }
                else if (lDepth < MaxSerialisationDepth && IsSerialisableClass(lType) && lType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    object lValue = Activator.CreateInstance(lType, true);
                    InitSerialised(lValue, lDepth + 1);
                    lField.SetValue(lTarget, lValue);
                }
            }
        }
    }
}
