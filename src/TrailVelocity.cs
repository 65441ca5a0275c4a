/*
 * Each frame, moves and tunes a trail particle system according to game state. In Endless it
 * follows the trolley's position and sets start speed from Hugo's velocity. In Intro it only
 * resets rotation. In MainMenu it copies the trolley's position and rotation and uses the bare
 * offset as speed. Other states leave it alone.
 */
using UnityEngine;

public class TrailVelocity : MonoBehaviour
{
    public bool m_Parient;
    public bool m_UpdateVelocity;
    public float m_Offset;

    ParticleSystem m_ParticleSystem;
    Transform m_Transform;

    private void Awake()
    {
        m_Transform = GetComponent<Transform>();
        // Starts unrotated; Endless never sets rotation, so the trail keeps whatever Awake or
        // Intro left.
        m_Transform.rotation = Quaternion.identity;
        m_ParticleSystem = GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        switch (SingletonMonoBehaviour<GameController>.Instance.state)
        {
            case GameController.State.Endless:
                if (m_Parient)
                {
                    m_Transform.position = SingletonMonoBehaviour<HugoController>.Instance.TrolleyTransform.position;
                }
                if (m_UpdateVelocity)
                {
                    // A velocity of 12 with an offset of 2 gives a start speed of 14.
                    m_ParticleSystem.startSpeed = SingletonMonoBehaviour<HugoController>.Instance.CurrentVelocity + m_Offset;
                }
                break;
            case GameController.State.Intro:
                m_Transform.rotation = Quaternion.identity;
                break;
            case GameController.State.MainMenu:
                if (m_Parient && SingletonMonoBehaviour<HugoController>.Instance.TrolleyTransform != null)
                {
                    m_Transform.rotation = SingletonMonoBehaviour<HugoController>.Instance.TrolleyTransform.rotation;
                    m_Transform.position = SingletonMonoBehaviour<HugoController>.Instance.TrolleyTransform.position;
                }
                if (m_UpdateVelocity)
                {
                    m_ParticleSystem.startSpeed = m_Offset;
                }
                break;
        }
    }
}
