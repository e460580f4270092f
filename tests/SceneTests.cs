using Xunit;

// The play and lobby scenes load through the start and run without an exception.
public class SceneTests
{
    [Theory]
    [InlineData("sandbox")]
    [InlineData("multiplayerLobby")]
    [InlineData("deathmatch")]
    public void SceneLoadsAndRuns(string scene)
    {
        World w = new World(scene);
        w.Do("wait 3");
        Assert.Contains("scene: " + scene, w.log.ToString());
        Assert.DoesNotContain("Exception", w.log.ToString());
    }
}
