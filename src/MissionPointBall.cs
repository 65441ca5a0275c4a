using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mission point (or gem) that flies into its target, then is spent: it hides itself, so the
/// card offers its next ball.
/// </summary>
public class MissionPointBall : MonoBehaviour
{
    [SerializeField]
    Transform m_Target = null;

    public void TweenPoint(EventDelegate lOnComplete)
    {
        TweenPosition lTween = GetComponent<TweenPosition>();
        if (lTween == null)
        {
            lTween = gameObject.AddComponent<TweenPosition>();
        }

        // Parents are unscaled UI containers, so the world offset to the target is also the local one.
        lTween.from = transform.localPosition;
        lTween.to = (m_Target != null) ? transform.localPosition + (m_Target.position - transform.position) : transform.localPosition;
        lTween.delay = 0f;
        lTween.onFinished = new List<EventDelegate> { new EventDelegate(_Spent), lOnComplete };
        lTween.ResetToBeginning();
        lTween.PlayForward();
    }

    void _Spent()
    {
        gameObject.SetActive(false);
    }
}
