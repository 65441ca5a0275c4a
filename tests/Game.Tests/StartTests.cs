using Xunit;

public class StartTests
{
    [Fact]
    public void SceneBuilds()
    {
        UnityEngine.Engine.Reset();
        Scene.Build();
        UnityEngine.Engine.Step(1.0f / 30.0f);
    }
}
