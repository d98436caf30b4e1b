using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game afresh: engine and game state reset, its own save folder, the
/// example's scenes registered.
/// </summary>
public abstract class Play
{
    protected Play() => Fresh();

    // As if the game were installed anew.
    protected static void Fresh()
    {
        Host.Reset(Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")),
            typeof(PlayerController).Assembly, typeof(Scenes).Assembly);
        Scenes.Register();
        UnityEngine.Random.InitState(0);
    }

    // From the loading screen to the menu.
    protected static void Boot()
    {
        Host.Load("LoadScene");
        Host.Run(2f);
    }

    protected static void StartLevel()
    {
        Assert.True(Host.Click("StartBtn"));
        Host.Run(5f);
    }

    protected static void TapStick(int i)
    {
        Host.Tap(Program.StickOnScreen(i));
        Host.Run(1.5f);
    }

    protected static void LoseRound()
    {
        while (MainController.instance.gameIsRunning > 0)
            TapStick(0);
        Host.Run(1f);
    }

    protected static Text TextAt(string path) => Host.All<Text>().FirstOrDefault(t => Host.PathOf(t) == path);

    protected static string Shown(string path) => TextAt(path)?.text;

    protected static bool PageShown(int id) => MainController.instance.gamePages[id].activeSelf;
}
