using UnityEngine;

public class DeathCutsceneScreen : UISingletonScreen<DeathCutsceneScreen>
{
    protected override string m_ScreenName { get { return "DeathCutscene"; } }

    public override void ShowMenu()
    {
        base.ShowMenu();

        //This sets the CutsceneCamera, positions Hugo in the right place, and plays correct cutscene
        CutsceneManager.Instance.StopCutscene();
        HugoController.Instance.DeathCutscene();
    }

    public override void HideMenu()
    {
        //Set back to default variables
        CutsceneManager.Instance.StopCutscene();
        HugoController.Instance.SetInitialPositionAndRotation(Vector3.zero, Quaternion.identity);
        
        base.HideMenu();
    }

    /// <summary>
    /// Polls every frame while active. Once the cutscene stops, HideMenu restores Hugo's default
    /// pose.
    /// </summary>
    void Update()
    {
        if (IsScreenActive)
        {
            //If our cutscene has finished, hide ourselves
            if (!CutsceneManager.Instance.IsPlaying)
            {
                HideMenu();
            }
        }
    }
}
