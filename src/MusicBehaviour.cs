/*
 * Music and ambient state are recorded here, and each change is logged. Setting a new Music other
 * than None calls Play on m_MusicSource.
 */
using UnityEngine;

public class MusicBehaviour : SingletonMonoBehaviour<MusicBehaviour>
{
    public enum Music
    {
        None,
        Menu,
        Endless,
        Boss
    }

    public enum eAmbient
    {
        Menu,
        Run
    }

    public AudioSource m_MusicSource;

    Music m_Playing;
    eAmbient m_PlayingAmbient;

    public Music playing
    {
        get
        {
            return m_Playing;
        }
        set
        {
            // Assigning the value already playing does nothing, so it does not restart the source.
            if (m_Playing != value)
            {
                m_Playing = value;
                Debug.Log("[Music] Playing " + value);
                // Setting None only records the state; the source is not told to stop.
                if (m_MusicSource != null && value != Music.None)
                    m_MusicSource.Play();
            }
        }
    }

    public eAmbient PlayingAmbient
    {
        get
        {
            return m_PlayingAmbient;
        }
        set
        {
            if (m_PlayingAmbient != value)
            {
                m_PlayingAmbient = value;
                Debug.Log("[Music] Ambient " + value);
            }
        }
    }
}
