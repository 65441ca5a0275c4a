using System;
using UnityEngine;

/// <summary>
/// A pool of variations for one sound; each play takes the next clip from a shuffle bag.
/// </summary>
[Serializable]
public class AudioPoolRandomClip
{
    public AudioClip[] m_Clips;

    ShuffleBag<AudioClip> m_Bag;

    public void PlayClip()
    {
        if (m_Bag == null)
        {
            m_Bag = new ShuffleBag<AudioClip>(m_Clips);
        }
        AudioClip lClip = m_Bag.Next();
        if (lClip != null)
        {
            Debug.Log("Sound: " + lClip.name);
        }
    }
}
