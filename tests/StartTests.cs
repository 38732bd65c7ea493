/*
 * Builds the scene, runs frames and a mouse move, then expects no logged error, a Desktop Menu,
 * and quit returning false.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void SceneStartsAndRunsFramesWithNoError()
    {
        Start.Scene();
        Start.Run("frames 20", "mouse 640 360", "frames 5");
        Start.NoErrors();
        Assert.NotNull(Start.Find("Desktop Menu"));
        Assert.False(Commands.Run("quit"));
    }
}
