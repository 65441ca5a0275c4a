/*
 * Extension methods that call a MonoBehaviour's method by name after a delay, either in seconds
 * through Unity's Invoke or in frames through a coroutine that ends with SendMessage.
 */
using System.Collections;
using UnityEngine;

namespace Generics
{
    public static class MonoBehaviourFFExtensions
    {
        public static void InvokeFF(this MonoBehaviour lBehaviour, string lMethodName, float lDelay)
        {
            lBehaviour.Invoke(lMethodName, lDelay);
        }

        public static void CancelInvokeFF(this MonoBehaviour lBehaviour, string lMethodName)
        {
            lBehaviour.CancelInvoke(lMethodName);
        }

        /// <summary>
        /// Calls the method by name lFrames frames from now.
        /// </summary>
        public static void InvokeFrameFF(this MonoBehaviour lBehaviour, string lMethodName, int lFrames)
        {
            lBehaviour.StartCoroutine(_InvokeFrame(lBehaviour, lMethodName, lFrames));
        }

        static IEnumerator _InvokeFrame(MonoBehaviour lBehaviour, string lMethodName, int lFrames)
        {
            // When lFrames is zero or less the loop is skipped and the message is sent at once,
            // inside StartCoroutine.
            for (int i = 0; i < lFrames; ++i)
            {
                yield return null;
            }
            // SendMessage reaches every script on lBehaviour's GameObject that has the method, not
            // only lBehaviour.
            lBehaviour.SendMessage(lMethodName);
        }
    }
}
