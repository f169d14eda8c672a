/*
 * Drives one unpaced Host with six player scenes through the same text commands the console takes,
 * then checks the captured console output by substring or regular expression, or inspects objects
 * found in a chosen scene. xUnit builds a fresh instance, and so a fresh Host, for each test; the
 * constructor still clears Spawner.players and NameAuth.CachedClientNames, which are static and
 * outlive it. Parallel runs are off because console output, Scene.active and those statics are
 * shared across the process. Round connects alice, bob and eve with typed names, waits, and has
 * alice start play.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;
using Xunit;
using static UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    private readonly Host host = new(false, "alice", "bob", "eve", "dan", "fay", "gus");

    public GameTests()
    {
        Spawner.players.Clear();
        NameAuth.CachedClientNames.Clear();
    }

    private string Run(string commands)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        foreach (string command in commands.Split("; ")) host.Run(command);
        return output.ToString();
    }

    private void Round(string more = "") => Run("alice type alice; alice connect; bob type bob; bob connect; eve type eve; eve connect; " + more + "wait 2; alice spawn; wait 3");

    private T[] All<T>(string scene) where T : UnityEngine.Object
    {
        // FindObjectsByType searches only the active scene, so the scene is set first.
        Scene.active = scene == "server" ? host.server : host.players[scene];
        return FindObjectsByType<T>();
    }

    private T Find<T>(string scene) where T : UnityEngine.Object => All<T>(scene).First();
    private PlayerMovement Body(string scene, string owner) => All<PlayerMovement>(scene).Single(p => NameAuth.CachedClientNames[p.OwnerId] == owner);
    private static int Count(string output, string pattern) => Regex.Matches(output, pattern).Count;

    [Fact]
    public void ScreenShowsTheFrameRate()
    {
        Assert.Contains("FPS text: FPS: 60", Run("wait 3; alice show"));
    }

    [Fact]
    public void JoiningApprovesTheTypedNameOrPlayerAndRejectsABlankOne()
    {
        Assert.Contains("panels: Lobby panel\n", Run("alice type alice; alice connect; bob connect; wait 2; alice show"));
        Assert.Equal(new[] { "alice", "player" }, NameAuth.CachedClientNames.Values);

        var eve = Find<FishNet.Managing.Client.ClientManager>("eve");
        eve.StartConnection();
        eve.Broadcast(new NameAuthBroadcast { username = " " });
        // Ids 0 and 1 went to alice and bob, so eve's first connection is expected to be ID 2.
        Assert.Contains("REJECTED Connection ID 2: Name was blank.", Run("wait 1"));
        Assert.False(eve.Started || eve.Connection.IsValid());
        eve.StartConnection();
        // A spawn request from this second, unauthenticated connection must produce no body.
        eve.Broadcast(new RequestSpawnBroadcast());
        Run("wait 3");
        Assert.Empty(All<PlayerMovement>("server"));
    }

    [Fact]
    public void SpawnStartsTheRoundForEveryConnectedPlayer()
    {
        Assert.Contains("[alice] Warning: Cannot request spawn", Run("alice spawn"));
        Round("dan connect; fay connect; ");
        string screens = Run("alice show; bob show");
        // Both screens are expected to show alice and bob at the first two spawn points, (0, 101,
        // 0) and (0, 101, 6).
        Assert.Equal(2, Count(screens, @"panels: HUD\n(  .*\n){3}  cursor: Locked\n  player alice at \(0, 101, 0\).*\n  player bob at \(0, 101, 6\)"));
        foreach (string scene in new[] { "alice", "bob" }) {
            Assert.All(All<PlayerMovement>(scene), p => Assert.True(p.IsOwner == p.cam.activeSelf && p.IsOwner == (scene == NameAuth.CachedClientNames[p.OwnerId])));
        }
        Run("gus connect; gus spawn; wait 3");
        // All six connected players are expected, including gus, who joined after the round began.
        Assert.Equal(6, Spawner.players.Count);
    }

    [Fact]
    public void HoldingWMovesTheOwnPlayerAndSpaceJumps()
    {
        Round();
        Assert.Equal(2, Count(Run("alice hold W; wait 30; alice show; bob show"), @"player alice at \(0, 101, 2\.\d+\), run, footsteps on"));
        Assert.Matches(@"player alice at \(0, 101, 2\.\d+\), idle, footsteps muted", Run("alice release W; wait 2; bob show"));
        Run("alice turn 90; alice hold W; wait 10; alice release W; wait 2");
        // After a 90 degree camera turn, W is expected to move alice along +x, as seen from bob's
        // scene.
        Assert.InRange(Body("bob", "alice").transform.position.x, 0.9f, 1.1f);

        Run("alice press Space; wait 10");
        Assert.InRange(Body("alice", "alice").transform.position.y, 101.5f, 103);
        Run("wait 60");
        // Landing leaves the body at 101, one half-height above the map's top at 100.
        Assert.Equal(101, Body("alice", "alice").transform.position.y);
    }

    [Fact]
    public void ShootingGanksThePlayerInSight()
    {
        Round();
        // Moving eve's body in her own scene pushes the new position to the server copy, placing
        // her between alice at z 0 and bob at z 6.
        Body("eve", "eve").transform.position = new UnityEngine.Vector3(0, 101, 3);
        PlayerMovement bob = Body("server", "bob");
        // After turning -90 degrees the shot is expected to miss, and bob's server body is
        // expected to remain the same object.
        Run("alice turn -90; alice press Mouse0; wait 2; alice turn 90");
        Assert.Same(bob, Body("server", "bob"));

        Assert.Equal(2, Count(Run("alice press Mouse0; wait 2; alice show; bob show"), "Gank feed: eve was ganked by alice\n"));
        Assert.Same(bob, Body("server", "bob"));
        Assert.Matches(@"player eve at \([06], 101, [06]\)", Run("bob show"));
        Assert.Equal(new[] { 1, 0, 0 }, Spawner.players.Select(p => p.ganks));
    }

    [Fact]
    public void FallingOffTheMapRespawns()
    {
        Round();
        // Turned 180 degrees, alice is expected to walk off the map's edge at z -10 and fall.
        string output = Run("alice turn 180; alice hold W; wait 125; alice release W; wait 40; alice show; bob show");
        Assert.Equal(2, Count(output, "Gank feed: alice fell off the map :/\n"));
        Assert.Matches(@"player alice at \([06], 101, [06]\)", output);
    }

    [Fact]
    public void GankFeedMessagesLeaveFiveSecondsAfterTheyCame()
    {
        Round();
        var server = Find<FishNet.Managing.Server.ServerManager>("server");
        server.Broadcast(new GankBroadcast { data = "one" });
        Run("wait 120");
        server.Broadcast(new GankBroadcast { data = "two" });
        // wait 120 is 121 frames and wait 170 another 171, so "one" is about 292 frames (4.87 s)
        // old and stays; the show's own frame plus 13 more take it past 5 s, and it leaves.
        Assert.Contains("Gank feed: one | two\n", Run("wait 170; bob show"));
        Assert.Contains("Gank feed: two\n", Run("wait 12; bob show"));
    }

    [Fact]
    public void FTogglesTheFlashlightInEveryScreen()
    {
        Round();
        Assert.Equal(2, Count(Run("alice press F; alice show; bob show"), "player alice .* light on"));
        Assert.DoesNotContain("light on", Run("alice press F; alice show; bob show"));
    }

    [Fact]
    public void HoldingCFreesTheCursorUntilReleaseOrClick()
    {
        Round();
        Assert.Contains("cursor: None", Run("alice hold C; alice show"));
        Assert.Contains("cursor: Locked", Run("alice release C; alice show"));
        Assert.Contains("cursor: Locked", Run("alice hold C; alice press Mouse0; alice show"));
    }

    [Fact]
    public void RoundEndListsTheGanksOfThePlayersStillConnected()
    {
        Round();
        Run("alice press Mouse0; wait 2");
        Body("server", "eve").Owner.Disconnect(false);
        Find<Spawner>("server").endTime = DateTime.Now;
        string output = Run("wait 2; alice show; bob show");
        // Eve disconnected before the end, so she is expected to be missing from the list.
        Assert.Equal(2, Count(output, @"Leaderboard: alice had 1 ganks \| bob had 0 ganks \| \(refresh \+ restart server to play again\)"));
        Assert.Contains("[bob] Music plays", output);
        Assert.DoesNotContain("player bob", output);
    }
}
