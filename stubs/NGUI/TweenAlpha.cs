// Stand-in for NGUI: tweens the alpha of the widget, or else the panel, on its object.
using UnityEngine;

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        float lAlpha = Mathf.Lerp(from, to, factor);
        UIWidget lWidget = GetComponent<UIWidget>();
        if (lWidget != null)
        {
            lWidget.alpha = lAlpha;
            return;
        }
        UIPanel lPanel = GetComponent<UIPanel>();
        if (lPanel != null)
        {
            lPanel.alpha = lAlpha;
        }
    }
}
