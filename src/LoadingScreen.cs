using UnityEngine;

public class LoadingScreen : UISingletonScreen<LoadingScreen>
{
    protected override string m_ScreenName { get { return "Loading"; } }

    /// <summary>
    /// lProgress goes from 0 to 1; the child label "Progress" shows it as a percentage.
    /// </summary>
    public void SetLoadingProgress(float lProgress)
    {
        int lPercent = Mathf.RoundToInt(lProgress * 100f);
        transform.FindChild("Progress").GetComponent<UILabel>().text = lPercent + "%";
        Debug.Log("[LoadingScreen] Progress " + lPercent + "%");
    }

    /// <summary>
    /// Back does nothing while loading.
    /// </summary>
    protected override void BackButton()
    {
    }
}
