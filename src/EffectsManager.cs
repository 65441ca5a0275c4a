/*
 * Plays effects kept as named children of this object. DoEffect finds the child, moves it to an
 * optional transform, activates it and plays its particle system if it has one. The class also
 * gives a draw distance that shrinks when PerformanceDetector reports LOW.
 */
using UnityEngine;

/// <summary>
/// Named effects are children of this object; an effect with a particle system is (re)played.
/// </summary>
public class EffectsManager : SingletonMonoBehaviour<EffectsManager>
{
    public float m_MaxDrawDistance = 200f;
    public float m_LowPerformanceDrawDistance = 120f;

    public float GetMaxDrawDistance()
    {
        return SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel == PerformanceDetector.PerformanceLevel.LOW ? m_LowPerformanceDrawDistance : m_MaxDrawDistance;
    }

    public void DoEffect(string lEffectName, Transform lAt, bool lRestart)
    {
        Debug.Log("[EffectsManager] " + lEffectName);
        Transform lEffect = transform.Find(lEffectName);
        if (lEffect == null)
            return;

        if (lAt != null)
            lEffect.position = lAt.position;
        lEffect.gameObject.SetActive(true);
        ParticleSystem lParticles = lEffect.GetComponent<ParticleSystem>();
        if (lParticles != null)
        {
            // Stopping first makes Play start the particles over instead of carrying on with a
            // running system.
            if (lRestart)
                lParticles.Stop();
            lParticles.Play();
        }
    }
}
