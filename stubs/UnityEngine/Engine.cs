// Stand-in for the Unity engine: the scene and its frame loop (the stand-in's only own entry, for the host and tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Invocation
        {
            internal MonoBehaviour m_Owner;
            internal string m_MethodName;
            internal float m_Due;
            internal int m_Frame;

            internal Invocation(MonoBehaviour lOwner, string lMethodName, float lDue)
            {
                m_Owner = lOwner;
                m_MethodName = lMethodName;
                m_Due = lDue;
                m_Frame = Time.frameCount;
            }
        }

        internal static List<GameObject> s_Roots = new List<GameObject>();
        internal static List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static List<Invocation> s_Invokes = new List<Invocation>();
        private static List<Object> s_PendingDestroys = new List<Object>();
        private static HashSet<KeyCode> s_KeysNextFrame = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        private static Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        public static GameObject[] GetRootGameObjects()
        {
            return s_Roots.ToArray();
        }

        public static void PressKey(KeyCode key)
        {
            s_KeysNextFrame.Add(key);
        }

        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            s_Keys = s_KeysNextFrame;
            s_KeysNextFrame = new HashSet<KeyCode>();

            List<MonoBehaviour> lBehaviours = ActiveBehaviours();
            foreach (MonoBehaviour lBehaviour in lBehaviours)
            {
                if (!lBehaviour.m_Started && IsRunning(lBehaviour))
                {
                    lBehaviour.m_Started = true;
                    Call(lBehaviour, "Start", null);
                }
            }
            // FixedUpdate runs exactly once per step whatever the deltaTime, unlike Unity, which
            // runs it zero or more times a frame to keep a fixed timestep.
            CallAll(lBehaviours, "FixedUpdate");
            CallAll(lBehaviours, "Update");
            RunCoroutines();
            RunInvokes();
            CallAll(lBehaviours, "LateUpdate");
            while (s_PendingDestroys.Count > 0)
            {
                Object[] lDestroys = s_PendingDestroys.ToArray();
                s_PendingDestroys.Clear();
                foreach (Object lObject in lDestroys)
                {
                    DestroyNow(lObject);
                }
            }
            s_Keys.Clear();
        }

        public static void Reset()
        {
            foreach (GameObject lRoot in s_Roots)
            {
                foreach (Component lComponent in lRoot.GetComponentsInChildren<Component>(true))
                {
                    lComponent.m_Destroyed = true;
                    lComponent.m_GameObject.m_Destroyed = true;
                }
            }
            s_Roots.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroys.Clear();
            s_KeysNextFrame.Clear();
            s_Keys.Clear();
            Time.Reset();
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Application.targetFrameRate = -1;
            Shader.ResetGlobals();
            Resources.ClearCache();
            PlayerPrefs.Reload();
        }

        public static void SetApplicationPaused(bool paused)
        {
            foreach (MonoBehaviour lBehaviour in ActiveBehaviours())
            {
                if (IsRunning(lBehaviour))
                {
                    Call(lBehaviour, "OnApplicationPause", paused);
                    Call(lBehaviour, "OnApplicationFocus", !paused);
                }
            }
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            List<MonoBehaviour> lFound = new List<MonoBehaviour>();
            foreach (GameObject lRoot in s_Roots)
            {
                lFound.AddRange(lRoot.GetComponentsInChildren<MonoBehaviour>(false));
            }
            return lFound;
        }

        private static bool IsRunning(MonoBehaviour lBehaviour)
        {
            return !lBehaviour.m_Destroyed && lBehaviour.m_Enabled && lBehaviour.m_GameObject.activeInHierarchy;
        }

        private static void CallAll(List<MonoBehaviour> lBehaviours, string lMethodName)
        {
            foreach (MonoBehaviour lBehaviour in lBehaviours)
            {
                if (lBehaviour.m_Started && IsRunning(lBehaviour))
                {
                    Call(lBehaviour, lMethodName, null);
                }
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine lCoroutine in s_Coroutines.ToArray())
            {
                if (lCoroutine.m_Owner.m_Destroyed || !lCoroutine.m_Owner.m_GameObject.activeInHierarchy)
                {
                    lCoroutine.m_Done = true;
                }
                if (!lCoroutine.m_Done && lCoroutine.m_LastFrame != Time.frameCount && lCoroutine.Ready)
                {
                    lCoroutine.Advance();
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        private static void RunInvokes()
        {
            foreach (Invocation lInvoke in s_Invokes.ToArray())
            {
                if (lInvoke.m_Owner.m_Destroyed)
                {
                    s_Invokes.Remove(lInvoke);
                }
                else if (lInvoke.m_Frame != Time.frameCount && lInvoke.m_Due <= Time.time && s_Invokes.Remove(lInvoke))
                {
                    Call(lInvoke.m_Owner, lInvoke.m_MethodName, null);
                }
            }
        }

        // Awake once, then OnEnable if the behaviour is enabled on an active object.
        internal static void Wake(Component lComponent)
        {
            Behaviour lBehaviour = lComponent as Behaviour;
            if (lBehaviour == null || lBehaviour.m_Destroyed)
            {
                return;
            }
            if (!lBehaviour.m_Awoken)
            {
                lBehaviour.m_Awoken = true;
                CallBehaviour(lBehaviour, "Awake");
            }
            if (lBehaviour.m_Enabled && !lBehaviour.m_On && !lBehaviour.m_Destroyed && lBehaviour.m_GameObject.activeInHierarchy)
            {
                lBehaviour.m_On = true;
                CallBehaviour(lBehaviour, "OnEnable");
            }
        }

        internal static void Disable(Component lComponent)
        {
            Behaviour lBehaviour = lComponent as Behaviour;
            if (lBehaviour != null && lBehaviour.m_On)
            {
                lBehaviour.m_On = false;
                CallBehaviour(lBehaviour, "OnDisable");
            }
        }

        private static void CallBehaviour(Behaviour lBehaviour, string lMethodName)
        {
            MonoBehaviour lMono = lBehaviour as MonoBehaviour;
            if (lMono != null)
            {
                Call(lMono, lMethodName, null);
            }
        }

        // Wakes or disables the components of an object whose activeInHierarchy changed, and of its children.
        internal static void Propagate(GameObject lObject, bool lActive)
        {
            foreach (Component lComponent in lObject.m_Components.ToArray())
            {
                if (lActive)
                {
                    Wake(lComponent);
                }
                else
                {
                    Disable(lComponent);
                    StopCoroutines(lComponent);
                }
            }
            foreach (Transform lChild in lObject.transform.m_Children.ToArray())
            {
                if (lChild.gameObject.m_ActiveSelf)
                {
                    Propagate(lChild.gameObject, lActive);
                }
            }
        }

        private static void StopCoroutines(Component lComponent)
        {
            MonoBehaviour lBehaviour = lComponent as MonoBehaviour;
            if (lBehaviour != null)
            {
                lBehaviour.StopAllCoroutines();
            }
        }

        internal static void QueueDestroy(Object lObject)
        {
            if (!Object.IsNull(lObject))
            {
                s_PendingDestroys.Add(lObject);
            }
        }

        internal static void DestroyNow(Object lObject)
        {
            if (Object.IsNull(lObject))
            {
                return;
            }
            GameObject lGameObject = lObject as GameObject;
            Component lComponent = lObject as Component;
            if (lGameObject != null)
            {
                Transform lParent = lGameObject.transform.m_Parent;
                TearDown(lGameObject);
                if (lParent != null)
                {
                    lParent.m_Children.RemoveAll(t => ReferenceEquals(t, lGameObject.transform));
                }
                s_Roots.RemoveAll(g => ReferenceEquals(g, lGameObject));
            }
            else if (lComponent is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + lComponent.name + "'.");
            }
            else if (lComponent != null)
            {
                TearDown(lComponent);
                lComponent.m_GameObject.m_Components.RemoveAll(c => ReferenceEquals(c, lComponent));
            }
            else
            {
                lObject.m_Destroyed = true;
            }
        }

        private static void TearDown(GameObject lObject)
        {
            foreach (Component lComponent in lObject.m_Components.ToArray())
            {
                TearDown(lComponent);
            }
            foreach (Transform lChild in lObject.transform.m_Children.ToArray())
            {
                TearDown(lChild.gameObject);
            }
            lObject.m_Destroyed = true;
        }

        private static void TearDown(Component lComponent)
        {
            if (lComponent.m_Destroyed)
            {
                return;
            }
            Disable(lComponent);
            StopCoroutines(lComponent);
            Behaviour lBehaviour = lComponent as Behaviour;
            if (lBehaviour != null && lBehaviour.m_Awoken)
            {
                CallBehaviour(lBehaviour, "OnDestroy");
            }
            lComponent.m_Destroyed = true;
        }

        // A message method by name, whatever its visibility; the most derived declaration wins.
        private static MethodInfo FindMethod(Type lType, string lMethodName)
        {
            Dictionary<string, MethodInfo> lMethods;
            if (!s_Methods.TryGetValue(lType, out lMethods))
            {
                lMethods = new Dictionary<string, MethodInfo>();
                s_Methods[lType] = lMethods;
            }
            MethodInfo lFound;
            if (lMethods.TryGetValue(lMethodName, out lFound))
            {
                return lFound;
            }
            for (Type t = lType; lFound == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo lMethod in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (lMethod.Name == lMethodName && !lMethod.IsAbstract && !lMethod.ContainsGenericParameters && lMethod.GetParameters().Length <= 1)
                    {
                        lFound = lMethod;
                        break;
                    }
                }
            }
            lMethods[lMethodName] = lFound;
            return lFound;
        }

        // Calls a message method; errors are logged, as Unity does, and a returned enumerator runs as a coroutine.
        internal static bool Call(MonoBehaviour lTarget, string lMethodName, object lValue)
        {
            MethodInfo lMethod = FindMethod(lTarget.GetType(), lMethodName);
            if (lMethod == null)
            {
                return false;
            }
            object lResult = Invoke(lTarget, lMethod, lValue);
            if (lResult is IEnumerator)
            {
                lTarget.StartCoroutine((IEnumerator)lResult);
            }
            return true;
        }

        internal static object CallForResult(MonoBehaviour lTarget, string lMethodName, object lValue)
        {
            MethodInfo lMethod = FindMethod(lTarget.GetType(), lMethodName);
            return lMethod == null ? null : Invoke(lTarget, lMethod, lValue);
        }

        private static object Invoke(MonoBehaviour lTarget, MethodInfo lMethod, object lValue)
        {
            ParameterInfo[] lParameters = lMethod.GetParameters();
            object[] lArguments = null;
            if (lParameters.Length == 1)
            {
                Type lType = lParameters[0].ParameterType;
                lArguments = new object[] { lValue == null && lType.IsValueType ? Activator.CreateInstance(lType) : lValue };
            }
            try
            {
                return lMethod.Invoke(lTarget, lArguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
            }
            return null;
        }
    }
}
