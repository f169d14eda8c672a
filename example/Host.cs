// The start, doing the engine's part: the server scene and one scene a player, a frame after each command.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Object;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using static UnityEngine.Object;

// Without arguments, scenes for alice and bob are built; true paces frames to wall time, unlike
// the tests.
var start = new Host(true, args.Length > 0 ? args : new[] { "alice", "bob" });
for (string line; (line = Console.ReadLine()) != null;) start.Run(line);

public class Host
{
    public readonly Scene server;
    /// <summary>
    /// Object lookups search only the active scene, so each player scene acts as a separate game
    /// instance.
    /// </summary>
    public readonly Dictionary<string, Scene> players = new();
    private readonly bool paced;
    private readonly Stopwatch clock = new();
    /// <summary>
    /// Wall time of the previous paced frame; it starts at one sixtieth, so the opening frame
    /// advances like an unpaced one.
    /// </summary>
    private float lastFrame = 1 / 60f;

    public Host(bool paced, params string[] names)
    {
        this.paced = paced;
        // With no active scene, the prefab's objects join no scene and are never updated or found;
        // only its spawned copies play.
        Scene.active = null;
        NetworkObject prefab = Player();
        server = Build("server", prefab, true);
        foreach (string name in names) players[name] = Build(name, prefab, false);
        // Starting the server records it as the one every client StartConnection attaches to, so
        // this must come before any connect.
        Scene.active = server;
        FindFirstObjectByType<ServerManager>().StartConnection();
        Frame();
    }

    private static Scene Build(string name, NetworkObject prefab, bool isServer)
    {
        var scene = Scene.active = new Scene(name);
        var manager = new GameObject("NetworkManager");
        manager.AddComponent<NetworkManager>();
        if (isServer) manager.AddComponent<ServerManager>();
        manager.AddComponent<ClientManager>();
        manager.AddComponent<NameAuth>();
        var spawner = manager.AddComponent<Spawner>();
        spawner.player = prefab;
        spawner.spawns = new Transform[4];
        for (int i = 0; i < 4; i++) {
            spawner.spawns[i] = new GameObject("Spawn point").transform;
            // Integer division lays four points on a grid 6 apart at height 101: i = 0 gives (0,
            // 101, 0), 1 gives (0, 101, 6), 2 gives (6, 101, 0), 3 gives (6, 101, 6).
            spawner.spawns[i].position = new Vector3(i / 2 * 6, 101, i % 2 * 6);
        }

        Transform canvas = new GameObject("Canvas").AddComponent<Canvas>().transform;
        // The first three canvas children must stay Connect panel, Lobby panel and HUD in this
        // order, because Show lists children 0 to 2.
        var connect = Child(canvas, "Connect panel").AddComponent<CanvasConnect>();
        connect.label = Child(connect.transform, "Name field");
        connect.label.AddComponent<TMP_InputField>();
        Child(canvas, "Lobby panel").AddComponent<CanvasSpawnTrigger>();
        Child(canvas, "HUD").SetActive(false);
        Child(canvas, "FPS text").AddComponent<TMP_Text>().gameObject.AddComponent<FPS>();
        Child(canvas, "Gank feed").AddComponent<TMP_Text>().gameObject.AddComponent<Gankfeed>();
        var board = Child(canvas, "Leaderboard").AddComponent<TMP_Text>().gameObject.AddComponent<Leaderboard>();
        board.music = new GameObject("Music");
        board.music.AddComponent<AudioSource>();

        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var map = new GameObject("Map").AddComponent<BoxCollider>();
        // The box's top is at 99.5 + 0.5 = 100 over a 20 by 20 square around the origin, so a
        // height-2 controller rests centred at 101, the spawn height.
        map.center = new Vector3(0, 99.5f, 0);
        map.size = new Vector3(20, 1, 20);
        return scene;
    }

    private static NetworkObject Player()
    {
        var root = new GameObject("Player");
        var nob = root.AddComponent<NetworkObject>();
        root.AddComponent<Playerctl>();
        // Body's children must keep this order, because Show takes child 3 as the flashlight.
        GameObject body = Child(Child(root.transform, "Model").transform, "Body");
        body.AddComponent<NetworkObject>();
        body.AddComponent<CharacterController>();
        body.AddComponent<Animator>();
        body.AddComponent<AudioSource>();
        var move = body.AddComponent<PlayerMovement>();
        move.idle = new RuntimeAnimatorController { name = "idle" };
        move.run = new RuntimeAnimatorController { name = "run" };
        move.cam = Child(body.transform, "Cam");
        move.cam.AddComponent<CamManage>();
        Child(body.transform, "Gun camera").AddComponent<Camera>().gameObject.AddComponent<FPSCam>();
        Child(body.transform, "Mesh").AddComponent<SkinnedMeshRenderer>().gameObject.AddComponent<PlayerlessRender>();
        var flash = Child(body.transform, "Flashlight").AddComponent<FlashControl>();
        flash.Light = Child(flash.transform, "Light");
        flash.Light.SetActive(false);
        return nob;
    }

    private static GameObject Child(Transform parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent;
        return child;
    }

    public void Frame()
    {
        // Paced frames advance game time by the previous frame's wall time, which the sleep below
        // holds to at least 1/60 s; unpaced ones advance by exactly 1/60 s.
        Time.Advance(paced ? lastFrame : 1 / 60f);
        clock.Restart();
        // The server runs first, so a broadcast that a client queues during its update is handled
        // on the server's next frame.
        server.Frame();
        foreach (Scene scene in players.Values) scene.Frame();
        while (paced && clock.Elapsed.TotalSeconds < 1 / 60.0) Thread.Sleep(1);
        lastFrame = (float)clock.Elapsed.TotalSeconds;
    }

    public void Run(string line)
    {
        // Padding with two empty strings keeps words[1] and words[2] present: "wait 30" gives
        // wait, 30, "", ""; the third word keeps its inner spaces.
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries).Concat(new[] { "", "" }).ToArray();
        // Null when the first word names no player; only wait is accepted then.
        Scene scene = Scene.active = players.GetValueOrDefault(words[0]);
        string arg = words[2];
        KeyCode Key() => Enum.Parse<KeyCode>(arg);
        switch (scene != null ? words[1] : words[0] == "wait" ? "wait" : "") {
            // This loop runs n frames and the frame after the switch adds one more, so wait 2
            // advances three; a count that is not an integer throws.
            case "wait" when scene == null: for (int i = int.Parse(words[1]); i > 0; i--) Frame(); break;
            case "type": FindFirstObjectByType<TMP_InputField>()?.text = arg; break;
            case "connect": FindFirstObjectByType<CanvasConnect>()?.ConnectToClient(); break;
            case "spawn": FindFirstObjectByType<CanvasSpawnTrigger>()?.ClickedSpawnButton(); break;
            case "hold": scene.held.Add(Key()); break;
            case "release": scene.held.Remove(Key()); break;
            // The key is held for exactly one frame, so GetKeyDown fires then and GetKeyUp fires
            // on the trailing frame.
            case "press": scene.held.Add(Key()); Frame(); scene.held.Remove(Key()); break;
            case "turn": Camera.main.transform.localEulerAngles += new Vector3(0, float.Parse(arg), 0); break;
            case "show": Show(); break;
            default: Console.WriteLine("unknown command: " + line); break;
        }
        // Frame leaves the last scene active, which is why each command first sets the active
        // scene itself.
        Frame();
    }

    private static void Show()
    {
        Transform canvas = FindFirstObjectByType<Canvas>().transform;
        var lines = new List<string> { $"[{Scene.active.name}] screen", "panels: " + string.Join(", ", Enumerable.Range(0, 3).Select(canvas.GetChild).Where(t => t.gameObject.activeSelf).Select(t => t.name)) };
        lines.AddRange(FindObjectsByType<TMP_Text>().Select(t => $"{t.name}: {t.text.Replace("\n", " | ")}"));
        lines.Add("cursor: " + Cursor.lockState);
        foreach (PlayerMovement p in FindObjectsByType<PlayerMovement>()) {
            string anim = p.GetComponent<Animator>().runtimeAnimatorController?.name ?? "idle", light = p.transform.GetChild(3).GetComponent<FlashControl>().Light.activeSelf ? "on" : "off";
            lines.Add($"player {NameAuth.CachedClientNames[p.OwnerId]} at {p.transform.position}, {anim}, footsteps {(p.GetComponent<AudioSource>().mute ? "muted" : "on")}, light {light}");
        }
        Console.WriteLine(string.Join("\n  ", lines));
    }
}
