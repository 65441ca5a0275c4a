// Stand-in for the Unity engine: GameObject, a named node of the scene holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        // False for prefab assets loaded by Resources: they never wake up, only their copies do.
        internal bool m_InScene;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string lName, bool lInScene)
        {
            this.name = lName;
            m_InScene = lInScene;
            Attach(new Transform());
            if (lInScene)
            {
                Engine.s_Roots.Add(this);
            }
        }

        public Transform transform
        {
            get { return (Transform)m_Components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
        /// error for any other value.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform lParent = transform.m_Parent;
                return m_InScene && !m_Destroyed && m_ActiveSelf && (lParent == null || lParent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (value == m_ActiveSelf)
            {
                return;
            }
            bool lWasActive = activeInHierarchy;
            m_ActiveSelf = value;
            if (lWasActive != activeInHierarchy)
            {
                Engine.Propagate(this, !lWasActive);
            }
        }

        internal void Attach(Component lComponent)
        {
            lComponent.m_GameObject = this;
            m_Components.Add(lComponent);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type lType)
        {
            Component lComponent = (Component)Activator.CreateInstance(lType, true);
            InitSerialised(lComponent, 0);
            Attach(lComponent);
            if (activeInHierarchy)
            {
                Engine.Wake(lComponent);
            }
            return lComponent;
        }

        public T GetComponent<T>()
        {
            foreach (Component lComponent in m_Components)
            {
                if (lComponent is T)
                {
                    return (T)(object)lComponent;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> lFound = new List<T>();
            foreach (Component lComponent in m_Components)
            {
                if (lComponent is T)
                {
                    lFound.Add((T)(object)lComponent);
                }
            }
            return lFound.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] lFound = GetComponentsInChildren<T>(false);
            return lFound.Length > 0 ? lFound[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> lFound = new List<T>();
            Collect(this, includeInactive, lFound);
            return lFound.ToArray();
        }

        private static void Collect<T>(GameObject lObject, bool lIncludeInactive, List<T> lFound)
        {
            if (!lIncludeInactive && !lObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component lComponent in lObject.m_Components)
            {
                if (lComponent is T)
                {
                    lFound.Add((T)(object)lComponent);
                }
            }
            foreach (Transform lChild in lObject.transform.m_Children)
            {
                Collect(lChild.gameObject, lIncludeInactive, lFound);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.m_Parent)
            {
                T lFound = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent<T>() : default(T);
                if (lFound != null)
                {
                    return lFound;
                }
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value = null)
        {
            if (activeInHierarchy && !Send(methodName, value))
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, object value = null)
        {
            if (activeInHierarchy && !Broadcast(methodName, value))
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        private bool Send(string lMethodName, object lValue)
        {
            bool lReceived = false;
            foreach (Component lComponent in m_Components.ToArray())
            {
                MonoBehaviour lBehaviour = lComponent as MonoBehaviour;
                if (lBehaviour != null && !lBehaviour.m_Destroyed)
                {
                    lReceived |= Engine.Call(lBehaviour, lMethodName, lValue);
                }
            }
            return lReceived;
        }

        private bool Broadcast(string lMethodName, object lValue)
        {
            if (!activeInHierarchy)
            {
                return false;
            }
            bool lReceived = Send(lMethodName, lValue);
            foreach (Transform lChild in transform.m_Children.ToArray())
            {
                lReceived |= lChild.gameObject.Broadcast(lMethodName, lValue);
            }
            return lReceived;
        }
    }
}
