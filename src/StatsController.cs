using UnityEngine;

/// <summary>
/// Times the current run (Endless and Boss), from the run's start.
/// </summary>
public class StatsController : SingletonMonoBehaviour<StatsController>
{
    public float runTime;

    void Start()
    {
        GameController.Instance.OnRunWillStart += OnRunWillStart;
    }

    void OnRunWillStart(ResourceMan.Context lTheme)
    {
        runTime = 0f;
    }

    void Update()
    {
        GameController.State lState = GameController.Instance.state;
        if (lState == GameController.State.Endless || lState == GameController.State.Boss)
            runTime += Time.deltaTime;
    }
}
