using UnityEngine;

/// <summary>
/// Tweens the value of the ClippedProgressBar on the same object.
/// </summary>
public class TweenProgress : UITweener
{
    public float from = 0f;
    public float to = 1f;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        ClippedProgressBar lBar = GetComponent<ClippedProgressBar>();
        if (lBar != null)
        {
            lBar.value = Mathf.Lerp(from, to, factor);
        }
    }
}
