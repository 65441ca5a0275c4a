/*
 * Runs the run intro whenever GameController enters Intro: a coroutine waits for the track to
 * finish initialising, plays Hugo's "Intro" animation, waits m_IntroDuration seconds, and then
 * switches the music and starts Endless. Animate and SetDoorMaterialProgress only record values,
 * which are exposed as read-only properties.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Plays the run intro: streams the rest of the track in behind the door (FinishInitialisingTrack),
/// then lets Hugo run the intro and hands over to Endless.
/// </summary>
public class IntroController : MonoBehaviour
{
    public float m_IntroDuration = 2f;

    public bool isAnimating { get; private set; }
    public float doorProgress { get; private set; }

    void Start()
    {
        GameController.Instance.OnDidBeginState += OnGameStateBegan;
    }

    void OnGameStateBegan(GameController.State lOldState, GameController.State lNewState)
    {
        if (lNewState == GameController.State.Intro)
            StartCoroutine(PlayIntro());
    }

    IEnumerator PlayIntro()
    {
        // The intro timer starts only after the track coroutine has finished.
        yield return StartCoroutine(GameController.Instance.FinishInitialisingTrack());

        HugoController.Instance.PlayAnimationInstant("Intro", true);
        // Adds each frame's deltaTime, so the default 2 seconds at 60 fps takes about 120 frames.
        for (float lTime = 0f; lTime < m_IntroDuration; lTime += Time.deltaTime)
            yield return null;

        // If the game left Intro during the wait, Endless is not started.
        if (GameController.Instance.state == GameController.State.Intro)
        {
            SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.Endless;
            SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = MusicBehaviour.eAmbient.Run;
            GameController.Instance.StartEndless();
        }
    }

    public void Animate(bool lState)
    {
        isAnimating = lState;
    }

    public void SetDoorMaterialProgress(float lProgress)
    {
        doorProgress = lProgress;
    }
}
