using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's scene is static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the example's game with its commands, as a player does.</summary>
static class Play
{
    /// <summary>What the action prints: the game's log and the screens.</summary>
    public static string Output(Action action)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    /// <summary>A first run: a new home of the tests' own, where nothing is saved yet.</summary>
    public static Game NewGame(GameObject ogrePrefab = null)
    {
        Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("maskshop-tests").FullName);
        Game game = null;
        Output(() => game = new Game(ogrePrefab));
        return game;
    }

    public static string Do(this Game game, params string[] commands) =>
        Output(() => { foreach (var command in commands) game.Command(command); });

    /// <summary>Splashes, title, menu, intro: gameplay has just started and the first ogre walks in.</summary>
    public static Game InShop(GameObject ogrePrefab = null)
    {
        var game = NewGame(ogrePrefab);
        game.Do("wait 8", "press space", "wait 2", "start", "wait 3.6");
        return game;
    }

    public static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    public static void FramesUntil(Func<bool> condition)
    {
        for (int i = 0; !condition(); i++)
        {
            Assert.True(i < 600, "not within 10 s");
            Engine.Frame();
        }
    }
}
