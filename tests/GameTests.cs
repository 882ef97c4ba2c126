/*
 * Drives a Game object through text actions such as "level 1", "start" or "hit Wall" and checks
 * the screen line each action returns, the static GV fields, PlayerPrefs, scene objects, and the
 * Analytics and Everyplay lines printed to Console. Play wipes all shared state (GV, PlayerPrefs,
 * Advertisement, recording) before building each game. Test parallelization is disabled because
 * tests share this static state and the Console writer. Dispose puts the ad network back after the
 * test that turns it off. The restart test instead runs the game assembly as its own dotnet
 * process, so saved progress must survive a fresh start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays the scene that the host builds, through the actions a player takes.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for every test, so each test collects its printed calls in
    /// a fresh writer.
    /// </summary>
    private readonly StringWriter log = new StringWriter();

    /// <summary>
    /// A first start: nothing saved, GV's values as GV reads them then, the printed calls kept in log.
    /// </summary>
    private Game Play(params string[] actions)
    {
        // Redirecting Console before the game exists makes the printed Analytics and Everyplay
        // calls land in log, where tests look for them.
        Console.SetOut(log);
        PlayerPrefs.DeleteAll();
        GV.Lives = 100;
        GV.Deaths = GV.Unlock = GV.CurrentEpisode = 0;
        GV.Episode = 1;
        // One slot per level, with level n at index n-1; Stars[0] is level 1.
        GV.Stars = new int[45];
        GV.DeathsPerEpisode = new int[45];
        GV.GamesStarts = GV.ButtonsEnable = false;
        // Every reset comes before new Game() so the game starts from these values rather than
        // from another test's leftovers.
        Advertisement.isInitialized = false;
        Everyplay.StopRecording();
        Game game = new Game();
        Do(game, actions);
        return game;
    }

    /// <summary>
    /// ToList runs every action in order, and the last screen line is returned, or null when no
    /// action was given.
    /// </summary>
    private static string Do(Game game, params string[] actions) => actions.Select(game.Do).ToList().LastOrDefault();

    /// <summary>
    /// xUnit calls this after each test; restoring reachable stops one test's unreachable ads from
    /// leaking into the next.
    /// </summary>
    public void Dispose() => Advertisement.reachable = true;

    [Fact]
    public void LevelSelectShowsTheReachedLevelsWithTheirStars()
    {
        Game game = Play();
        // "open 1:0" is level 1 with 0 stars, and each cover shows the star total against 20 and
        // 50.
        Assert.Equal("menu | lives 100 | open 1:0 | cover 0/20 | cover 0/50 | finger 0,-4", game.Screen());
        GV.Episode = 3;
        GV.Stars[0] = 2;
        // Values set after Play only appear once "menu" redraws the screen.
        Assert.StartsWith("> menu | lives 100 | open 1:2 2:0 3:0 | cover 2/20 | cover 2/50", game.Do("menu"));
        Assert.Equal(new Color(0.72f, 0.72f, 0.72f, 0), Camera.main.backgroundColor);
    }

    [Fact]
    public void LevelSelectStopsAtLevel45AfterTheLastWin()
    {
        Game game = Play();
        GV.Episode = 46;
        GV.Stars = Enumerable.Repeat(3, 45).ToArray();
        // Episode 46 is past the last level, yet the list still ends at 45.
        Assert.EndsWith(" 44:3 45:3 | finger 0,-4", game.Do("menu"));
    }

    [Fact]
    public void OpeningALevelShowsOnlyItWithItsTimeAndColour()
    {
        Game game = Play();
        Assert.StartsWith("> level 1 | timer 10.0 | lives 100", game.Do("level 1"));
        Assert.Equal(GameObject.Find("Level1").GetComponent<CameraBackColor>().CameraColor, Camera.main.backgroundColor);
        Assert.Null(GameObject.Find("Level2"));
    }

    [Fact]
    public void StartingRunsTheClockParticlesAndRecording()
    {
        Game game = Play("level 1");
        Assert.Equal("> level 1 | timer 09.9 | lives 100 | finger 0,-4 | recording", game.Do("start"));
        Assert.True(game.Finger.GetComponent<ParticleSystem>().enableEmission);
        Assert.StartsWith("> level 1 | timer 08.9", game.Do("wait 1"));
    }

    [Fact]
    public void TheTimerShowsTwoDigitsAndOneCutOffDecimal()
    {
        Game game = Play("level 1", "start");
        Assert.StartsWith("> level 1 | timer 07.8", game.Do("wait 2.12"));
    }

    [Fact]
    public void StartingWithNoLivesLeftOpensStatistics()
    {
        Game game = Play("level 1");
        GV.Deaths = GV.Lives;
        Assert.StartsWith("> statistics | lives 0", game.Do("start"));
        Assert.False(GV.GamesStarts);
    }

    [Fact]
    public void TheFingerFollowsTheTouchAndPushesWithTheSquareOfTheMove()
    {
        Game game = Play("level 1", "start");
        // The finger moves from 0,-4 to 3,0, a move of (3,4) with length 5.
        Assert.EndsWith("finger 3,0 | recording", game.Do("touch 3 0"));
        Transform sweep = game.Finger.transform.GetChild(0);
        // The sweep box is as long as the move, 5 by 1, and the offset puts it half a length, 2.5,
        // behind the finger.
        Assert.Equal(new Vector2(5, 1), sweep.GetComponent<BoxCollider2D>().size);
        Assert.Equal(new Vector2(-2.5f, 0), sweep.GetComponent<BoxCollider2D>().offset);
        // atan2(4, 3) gives 53.13 degrees, the direction of the move.
        Assert.Equal(53.13f, sweep.eulerAngles.z, 2);
        game.Do("hit Block");
        // The force is the move scaled by its own length, 5 × (3,4) = (15,20).
        Assert.Equal(new Vector2(15, 20), GameObject.Find("Block").GetComponent<Rigidbody2D>().totalForce);
        Assert.True(game.Finger.GetComponent<CircleCollider2D>().enabled);
    }

    [Fact]
    public void AfterAHardPushTheFingerPassesThroughFor03Seconds()
    {
        // From 0,-4 to 9,8 the move is (9,12) with length 15, a hard push.
        Game game = Play("level 1", "start", "touch 9 8", "hit Block");
        // Within 0.3 seconds of the push, wall hits do not end the run.
        Assert.StartsWith("> level 1", Do(game, "hit Wall", "wait 0.2", "hit Wall"));
        // At 0.3 seconds the pass-through has ended, so the next wall hit loses the run.
        Assert.Contains("Wall Touch!", Do(game, "wait 0.1", "hit Wall"));
    }

    [Fact]
    public void AStarCountsForTheRunWithItsSound()
    {
        Game game = Play("level 1", "start", "hit Star");
        Assert.True(GameObject.Find("StarSound").GetComponent<AudioSource>().isPlaying);
        game.Do("end");
        Assert.Equal(1, GV.Stars[0]);
    }

    [Fact]
    public void AWinSavesProgressReportsItAndOpensNext()
    {
        Game game = Play("level 1", "start", "wait 1");
        Assert.StartsWith("> result | timer 08.9 | Congratulations! | next open", game.Do("end"));
        Assert.Equal(2, PlayerPrefs.GetInt("episode", 0));
        Assert.Contains("Analytics: 1_Wins_Episode01 Wins=1", log.ToString());
        // The time used, 01.1, is the full 10.0 seconds minus the 08.9 left.
        Assert.Contains("Everyplay: SetMetadata Time=01.1", log.ToString());
    }

    [Theory]
    [InlineData(18, 0)]
    [InlineData(19, 1)]
    [InlineData(49, 2)]
    public void TheUnlockTierFollowsTheStarTotal(int earlierStars, int unlock)
    {
        Game game = Play("level 1");
        // The run adds one star, so totals of 19, 20 and 50 give tiers 0, 1 and 2, matching the
        // cover thresholds of 20 and 50.
        GV.Stars[44] = earlierStars;
        Do(game, "start", "hit Star", "end");
        Assert.Equal(unlock, PlayerPrefs.GetInt("Unlock", -1));
        // Each unlocked tier removes one cover from the menu.
        Assert.Equal(2 - unlock, Regex.Matches(game.Do("menu"), "cover ").Count);
    }

    [Fact]
    public void NextIsLockedAfterALossAndHiddenBeforeALockedTier()
    {
        Game game = Play("level 1", "start");
        Assert.Contains("next locked", game.Do("lift"));
        GV.Episode = 15;
        // With fewer than 20 stars in total, a win on level 15 hides next instead of locking it.
        Assert.Contains("next hidden", Do(game, "menu", "level 15", "start", "end"));
    }

    [Fact]
    public void ALossShowsWhyCountsADeathAndStopsRecordingLater()
    {
        Game game = Play("level 1", "start", "touch 1 1");
        // Recording is still on right after the loss.
        Assert.Equal("> result | timer 09.9 | Wall Touch! | next locked | lives 99 | finger 0,-4 | recording", game.Do("hit Wall"));
        Assert.Equal(1, PlayerPrefs.GetInt("Deaths", 0));
        // It stops only after a delay, shown here after 0.5 seconds.
        Assert.DoesNotContain("recording", game.Do("wait 0.5"));
    }

    [Theory]
    [InlineData("wait 10.1", "Time Up!")]
    [InlineData("touch 1 1 2 2", "Multitouch!")]
    [InlineData("lift", "No Touch!")]
    public void EachLossCountsOneDeath(string action, string message)
    {
        Game game = Play("level 1", "start");
        Assert.Contains(message, game.Do(action));
        // The extra second lets the delayed end of the loss finish before the death counts are
        // checked.
        game.Do("wait 1");
        Assert.Equal(1, GV.Deaths);
        Assert.Equal(1, GV.DeathsPerEpisode[0]);
    }

    [Fact]
    public void RetryAndNextOpenTheLevelWithoutClones()
    {
        Game game = Play("level 1", "start", "lift");
        Assert.StartsWith("> level 1 | timer 10.0", game.Do("retry"));
        // Retry and next rebuild the level, so no "Clone" object may be left behind.
        Assert.Null(GameObject.Find("Clone"));
        Assert.StartsWith("> level 2 | timer 10.0", Do(game, "start", "end", "next"));
        Assert.Null(GameObject.Find("Clone"));
    }

    [Fact]
    public void StatisticsAndSettingsOpenWithTheirEvents()
    {
        Game game = Play();
        Assert.StartsWith("> statistics", game.Do("stats"));
        Assert.StartsWith("> settings", Do(game, "menu", "settings"));
        Assert.Contains("Analytics: Statistics Stats=1", log.ToString());
        Assert.Contains("Analytics: Settings Settings=1", log.ToString());
    }

    [Fact]
    public void AFinishedAdAddsAndSaves100Lives()
    {
        Game game = Play("level 1", "start", "lift", "menu", "stats");
        // The screen shows lives minus deaths, 200 − 1 = 199, while the saved Lives value is the
        // raw 200.
        Assert.StartsWith("> statistics | lives 199 | finger", game.Do("ad"));
        Assert.Equal(200, PlayerPrefs.GetInt("Lives", 0));
    }

    [Fact]
    public void AnAdNotReadyOrSkippedShowsAdvFailedAndInitializationIsRetried()
    {
        Advertisement.reachable = false;
        Game game = Play("stats");
        Assert.Contains("ad failed", game.Do("ad"));
        Assert.Contains("Analytics: 5_AdFailed NoAd=1", log.ToString());
        Advertisement.reachable = true;
        // After ten seconds, initialization has been retried with the network reachable, so the ad
        // plays.
        Assert.DoesNotContain("ad failed", Do(game, "wait 10", "ad"));
        // A skipped ad adds no lives: the earlier 100 plus 100 stay at 200.
        Assert.StartsWith("> statistics | lives 200 | ad failed", game.Do("ad skip"));
    }

    [Fact]
    public void TheLastRunCanBeReplayedAndShared()
    {
        Game game = Play("level 1", "start", "hit Star", "end", "replay", "everyplay", "share");
        Assert.Contains("Everyplay: PlayLastRecording" + Environment.NewLine, log.ToString());
        Assert.Contains("Everyplay: Show" + Environment.NewLine, log.ToString());
        // Ending right after the start leaves a time of 00.1.
        Assert.Contains("Everyplay: ShowSharingModal Episode=1, Stars=1, Time=00.1", log.ToString());
    }

    [Fact]
    public void TheGameQuitsAfter180SecondsWithNoFinger()
    {
        Game game = Play("wait 179");
        Assert.False(game.Quit);
        // This crosses the 180-second idle limit.
        game.Do("wait 2");
        Assert.True(game.Quit);
    }

    [Fact]
    public void ARestartKeepsProgressLivesAndStars()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        Host(folder, "level 1\nstart\nhit Star\nend\nmenu\nstats\nad\n");
        // An empty second run shows only what the first run saved: one star on level 1, level 2
        // open and the lives from the ad.
        Assert.Equal("> menu | lives 200 | open 1:1 2:0 | cover 1/20 | cover 1/50 | finger 0,-4", Host(folder, ""));
    }

    /// <summary>
    /// Runs the host as a player starts it, in that folder, and gives its last screen line.
    /// </summary>
    private static string Host(string folder, string actions)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
        // dotnet runs the game's own assembly, with the temp folder as its working directory.
        start.ArgumentList.Add(typeof(Game).Assembly.Location);
        using Process host = Process.Start(start);
        host.StandardInput.Write(actions);
        // Closing input gives the host end of input after the last action.
        host.StandardInput.Close();
        // All output is read before WaitForExit, so a full output pipe cannot block the host while
        // the test waits.
        string output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        // Screen lines start with ">", and the last one is the screen the player saw at exit.
        return output.Split('\n').Last(l => l.StartsWith(">")).TrimEnd();
    }
}
