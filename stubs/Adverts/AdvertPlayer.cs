// Stand-in for the BrivaRo advert service: an advert "plays" for a frame and then reports its result.
using System;
using System.Collections;
using UnityEngine;

namespace BrivaRo.Adverts
{
    public enum AdvertDisplayResult
    {
        Success = 0,
        Failed,
    }

    public class AdvertPlayer : MonoBehaviour
    {
        private static AdvertPlayer s_Playing;

        // An advert covers the whole screen while it plays; only one plays at a time.
        public static bool IsPlaying
        {
            get { return s_Playing != null; }
        }

        public static bool IsAvailable(string lPlacement)
        {
            return !IsPlaying;
        }

        public static void Play(string lPlacement, Action<AdvertDisplayResult> lOnDone)
        {
            if (IsPlaying)
            {
                lOnDone(AdvertDisplayResult.Failed);
                return;
            }
            GameObject lObject = new GameObject();
            lObject.name = "Advert " + lPlacement;
            s_Playing = lObject.AddComponent<AdvertPlayer>();
            s_Playing.StartCoroutine(s_Playing.Show(lPlacement, lOnDone));
        }

        private IEnumerator Show(string lPlacement, Action<AdvertDisplayResult> lOnDone)
        {
            yield return null;
            Debug.Log("Advert: " + lPlacement + " played");
            s_Playing = null;
            Destroy(gameObject);
            if (lOnDone != null)
            {
                lOnDone(AdvertDisplayResult.Success);
            }
        }
    }
}
