using System;
using System.IO;
using System.Reflection;
using GameServer;
using GameServerStandIn;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game in the test process as example/ starts it, against one game-server stand-in
/// for all tests. A new install gets a new data folder; a new start gets the statics that a new
/// process would have.
/// </summary>
public static class Harness
{
    public static readonly Server Server = StartServer();
    public static readonly string ServerUrl = "http://127.0.0.1:" + Server.Port;

    private static Server StartServer()
    {
        var server = new Server();
        server.Start(0);
        return server;
    }

    public static Main StartGame(bool newInstall = true)
    {
        if (newInstall)
            NewInstall();
        NewProcess();
        Xunit.Assert.True(Example.Program.Start(30), "the start-up did not reach the map");
        return Main.Instance;
    }

    public static void NewInstall()
    {
        StandInSettings.ServerUrl = ServerUrl;
        StandInSettings.DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Server.Reset();
    }

    /// <summary>
    /// The statics that the start-up keeps for the life of a process.
    /// </summary>
    public static void NewProcess()
    {
        SetStatic(typeof(UI.LoadSceneGUIManager), "isLoadComplete", false);
        SetStatic(typeof(Garmerel.Native.Crossplatform.SharedPrefs), "javaClass", null);
        SetStatic(typeof(Garmerel.Native.Crossplatform.SharedPrefs), "_uniqueId", string.Empty);
        SetStatic(typeof(Garmerel.Native.Crossplatform.SharedPrefs), "isInvoked", false);
        SetStatic(typeof(Garmerel.Native.Crossplatform.DeviceInfo), "_prevTimestamp", 0);
    }

    public static JSONContainer Library(string lang)
    {
        return JsonUtility.FromJson<JSONContainer>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "lib." + lang + ".json")));
    }

    /// <summary>
    /// Runs frames until done, or fails after the limit.
    /// </summary>
    public static void RunUntil(Func<bool> done, double seconds = 10)
    {
        Xunit.Assert.True(EngineLoop.RunUntil(done, seconds), "timed out");
    }

    private static void SetStatic(Type type, string name, object value)
    {
        type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
    }
}
