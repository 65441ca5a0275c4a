// Stand-in for the Unity engine: MonoBehaviour with its coroutines and delayed invokes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public static void print(object message)
        {
            Debug.Log(message);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            IEnumerator lRoutine = Engine.CallForResult(this, methodName, value) as IEnumerator;
            if (lRoutine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine(lRoutine, methodName);
        }

        private Coroutine StartCoroutine(IEnumerator lRoutine, string lMethodName)
        {
            if (!m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine lCoroutine = new Coroutine(this, lRoutine, lMethodName);
            Engine.s_Coroutines.Add(lCoroutine);
            lCoroutine.Advance();
            return lCoroutine;
        }

        public void StopCoroutine(string methodName)
        {
            StopCoroutines(methodName);
        }

        public void StopAllCoroutines()
        {
            StopCoroutines(null);
        }

        private void StopCoroutines(string lMethodName)
        {
            foreach (Coroutine c in Engine.s_Coroutines)
            {
                if (c.m_Owner == this && (lMethodName == null || c.m_MethodName == lMethodName))
                {
                    c.m_Done = true;
                }
            }
        }

        public void Invoke(string methodName, float time)
        {
            Engine.s_Invokes.Add(new Engine.Invocation(this, methodName, Time.time + time));
        }

        public void CancelInvoke(string methodName)
        {
            Engine.s_Invokes.RemoveAll(i => i.m_Owner == this && i.m_MethodName == methodName);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    /// <summary>
    /// The class is empty here, without Unity's isDone or progress. Coroutine.Ready matches no case
    /// for it and so treats a yielded operation as ready straight away, while Unity waits for the
    /// operation to finish.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal string m_MethodName;
        internal bool m_Done;
        internal int m_LastFrame;
        private Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        private object m_Wait;
        private float m_WaitUntil;

        internal Coroutine(MonoBehaviour lOwner, IEnumerator lRoutine, string lMethodName)
        {
            m_Owner = lOwner;
            m_MethodName = lMethodName;
            m_Stack.Push(lRoutine);
        }

        internal bool Ready
        {
            get
            {
                if (m_Wait is WaitForSeconds)
                {
                    return Time.time >= m_WaitUntil;
                }
                if (m_Wait is Coroutine)
                {
                    return ((Coroutine)m_Wait).m_Done;
                }
                if (m_Wait is WWW)
                {
                    return ((WWW)m_Wait).isDone;
                }
                return true;
            }
        }

        // Runs the routine up to its next yield; a yielded enumerator runs nested until it ends.
        internal void Advance()
        {
            m_LastFrame = Time.frameCount;
            while (!m_Done)
            {
                if (m_Stack.Count == 0)
                {
                    m_Done = true;
                    return;
                }
                IEnumerator lTop = m_Stack.Peek();
                bool lMore;
                try
                {
                    lMore = lTop.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_Done = true;
                    return;
                }
                if (!lMore)
                {
                    m_Stack.Pop();
                    continue;
                }
                object lYielded = lTop.Current;
                if (lYielded is IEnumerator)
                {
                    m_Stack.Push((IEnumerator)lYielded);
                    continue;
                }
                m_Wait = lYielded;
                if (lYielded is WaitForSeconds)
                {
                    m_WaitUntil = Time.time + ((WaitForSeconds)lYielded).m_Seconds;
                }
                return;
            }
        }
    }
}
