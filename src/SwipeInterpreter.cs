/*
 * Each frame, reads arrow-key releases into a pending swipe. Only during an Endless or Boss run
 * with a positive time scale does it take that swipe and make Hugo jump, duck or change lane. A
 * swipe not taken stays pending.
 */
using UnityEngine;

/// <summary>
/// Turns the player's swipes (the arrow keys here) into Hugo's actions during a run.
/// </summary>
public class SwipeInterpreter : SingletonMonoBehaviour<SwipeInterpreter>
{
    public enum eSwipe
    {
        None,
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// Holds the one swipe not yet acted on.
    /// </summary>
    public class SwipeInputController
    {
        eSwipe m_Pending;

        public void Update()
        {
            // A later release overwrites a swipe not yet acted on; when several keys are released
            // in one frame, Up wins, then Down, Left and Right.
            if (Input.GetKeyUp(KeyCode.UpArrow))
                m_Pending = eSwipe.Up;
            else if (Input.GetKeyUp(KeyCode.DownArrow))
                m_Pending = eSwipe.Down;
            else if (Input.GetKeyUp(KeyCode.LeftArrow))
                m_Pending = eSwipe.Left;
            else if (Input.GetKeyUp(KeyCode.RightArrow))
                m_Pending = eSwipe.Right;
        }

        public eSwipe Take()
        {
            eSwipe lSwipe = m_Pending;
            m_Pending = eSwipe.None;
            return lSwipe;
        }

        public void Reset()
        {
            m_Pending = eSwipe.None;
        }
    }

    SwipeInputController m_InputController = new SwipeInputController();

    public SwipeInputController InputController
    {
        get
        {
            return m_InputController;
        }
    }

    void Update()
    {
        // Input is read before the state check, so a key released while paused stays pending and
        // acts once play resumes.
        m_InputController.Update();
        GameController.State lState = GameController.Instance.state;
        if (Time.timeScale <= 0f || (lState != GameController.State.Endless && lState != GameController.State.Boss))
            return;

        HugoController lHugo = HugoController.Instance;
        switch (m_InputController.Take())
        {
        case eSwipe.Up: lHugo.Jump(); break;
        case eSwipe.Down: lHugo.Duck(); break;
        // ChangeLane takes -1 for left and 1 for right.
        case eSwipe.Left: lHugo.ChangeLane(-1); break;
        case eSwipe.Right: lHugo.ChangeLane(1); break;
        }
    }
}
