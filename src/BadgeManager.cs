using UnityEngine;

/// <summary>
/// Badges are objects named "Badge_Key": one shows while the int setting of that name is above
/// zero, with the count on its label.
/// </summary>
public class BadgeManager : SingletonMonoBehaviour<BadgeManager>
{
    const string BADGE_PREFIX = "Badge_";

    public void RefreshBadgesForScreen(UIPanel lPanel)
    {
        if (lPanel == null)
        {
            return;
        }

        Transform[] lChildren = lPanel.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < lChildren.Length; ++i)
        {
            if (!lChildren[i].name.StartsWith(BADGE_PREFIX))
            {
                continue;
            }
            int lCount;
            User.Instance.GetSetting(lChildren[i].name, out lCount);
            lChildren[i].gameObject.SetActive(lCount > 0);
            UILabel lLabel = lChildren[i].GetComponentInChildren<UILabel>();
            if (lLabel != null)
            {
                lLabel.text = lCount.ToString();
            }
        }
    }
}
