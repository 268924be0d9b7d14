/*
 * Launches the app from a fresh data path and checks that the bundled game list holds twelve
 * pictures and that the first coloring thumbnail was written to disk.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class LaunchTests : GameTest
{
    [Fact]
    public void SplashLoadsBundledDataAndActivatesTheLaunchView()
    {
        Launch();
        Assert.Equal(12, GameHelper.gameData.Games.Length);
        Assert.True(File.Exists(Path.Combine(dataPath, "coloring", GameHelper.gameData.ThumbnailName.Coloring + "_0.png")));
        AssertNoErrors();
    }
}
