// Stand-in for the Unity engine: Component, Behaviour and Transform (the scene hierarchy).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public override string name
        {
            get { return m_GameObject.name; }
            set { m_GameObject.name = value; }
        }

        public Transform transform
        {
            get { return m_GameObject.transform; }
        }

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            return m_GameObject.GetComponentInParent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void SendMessage(string methodName, object value = null)
        {
            m_GameObject.SendMessage(methodName, value);
        }

        public void BroadcastMessage(string methodName, object value = null)
        {
            m_GameObject.BroadcastMessage(methodName, value);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool m_Awoken;
        internal bool m_Started;
        // True between OnEnable and OnDisable.
        internal bool m_On;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (value && m_GameObject.activeInHierarchy)
                {
                    Engine.Wake(this);
                }
                else if (!value)
                {
                    Engine.Disable(this);
                }
            }
        }
    }

    public class Transform : Component
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        private Vector3 m_LocalPosition = Vector3.zero;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        private Vector3 LossyScale()
        {
            return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.LossyScale(), m_LocalScale);
        }

        public Vector3 position
        {
            get
            {
                if (m_Parent == null)
                {
                    return m_LocalPosition;
                }
                return m_Parent.position + m_Parent.rotation * Vector3.Scale(m_Parent.LossyScale(), m_LocalPosition);
            }
            set
            {
                if (m_Parent == null)
                {
                    m_LocalPosition = value;
                    return;
                }
                Vector3 lLocal = Quaternion.Inverse(m_Parent.rotation) * (value - m_Parent.position);
                Vector3 lScale = m_Parent.LossyScale();
                m_LocalPosition = new Vector3(Divide(lLocal.x, lScale.x), Divide(lLocal.y, lScale.y), Divide(lLocal.z, lScale.z));
            }
        }

        private static float Divide(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        internal void SetParent(Transform lParent, bool lWorldPositionStays)
        {
            if (lParent == m_Parent || lParent == this)
            {
                return;
            }
            Vector3 lPosition = position;
            Quaternion lRotation = rotation;
            bool lWasActive = gameObject.activeInHierarchy;
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            else
            {
                Engine.s_Roots.Remove(gameObject);
            }
            m_Parent = lParent;
            if (lParent != null)
            {
                lParent.m_Children.Add(this);
            }
            else if (gameObject.m_InScene)
            {
                Engine.s_Roots.Add(gameObject);
            }
            if (lWorldPositionStays)
            {
                position = lPosition;
                rotation = lRotation;
            }
            if (lWasActive != gameObject.activeInHierarchy)
            {
                Engine.Propagate(gameObject, !lWasActive);
            }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws the list's ArgumentOutOfRangeException here, where
            // Unity throws its own "Transform child out of bounds" error.
            return m_Children[index];
        }

        // A child by name or by "child/grandchild/..." path, active or not.
        public Transform Find(string n)
        {
            Transform lCurrent = this;
            foreach (string lPart in n.Split('/'))
            {
                Transform lNext = null;
                foreach (Transform lChild in lCurrent.m_Children)
                {
                    if (lChild.name == lPart)
                    {
                        lNext = lChild;
                        break;
                    }
                }
                if (lNext == null)
                {
                    return null;
                }
                lCurrent = lNext;
            }
            return lCurrent;
        }

        public Transform FindChild(string n)
        {
            return Find(n);
        }

        public void Rotate(Vector3 eulers)
        {
            m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);
        }
    }
}
