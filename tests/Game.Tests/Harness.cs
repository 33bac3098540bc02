using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameServer;
using GameServerStandIn;
using UI;
using UnityEngine;
using UnityEngine.UI;
using static Example.LoadScene;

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
        ((System.Collections.IDictionary)typeof(DLCManager).GetField("assetBundleRefs", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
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

    /// <summary>
    /// The fortune screen with the parts that a spin moves (Run, Stop, TimerTick), as blank
    /// objects; it stays inactive, so its Start (which needs the scene's art) does not run.
    /// </summary>
    public static FortuneGuiManager FortuneScreen()
    {
        var go = new GameObject("FortuneScene");
        go.SetActive(false);
        var screen = go.AddComponent<FortuneGuiManager>();
        var imp = go.AddComponent<FortuneImpController>();
        Set(imp, "animList", new List<Garmerel.Uniswf.SimpleUIAnimator>());
        var metaluga = go.AddComponent<FortuneMetalugaController>();
        Set(metaluga, "body", Child<Transform>(go, "Metaluga").gameObject);
        Set(screen, "fortuneWeels", go.AddComponent<FortuneWheelsController>());
        Set(screen, "metaluga", metaluga);
        Set(screen, "fortuneImp", imp);
        Set(screen, "freeBtn", Child<Button>(go, "Free"));
        Set(screen, "freeBtnImage", Child<Image>(go, "FreeImage"));
        Set(screen, "freeBtnText", Child<Text>(go, "FreeText"));
        Set(screen, "payBtn", Child<Button>(go, "Pay"));
        Set(screen, "payBtnImage", Child<Image>(go, "PayImage"));
        Set(screen, "stopBtnPulseAnim", Child<Animator>(go, "Pulse"));
        return screen;
    }

    /// <summary>
    /// A screen as its scene holds it, not yet woken: its open and close animation and its
    /// curtain. Fill its other parts (Blank), then activate it.
    /// </summary>
    public static T Screen<T>(string name) where T : BaseGUIManager
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var screen = go.AddComponent<T>();
        Set(screen, "openAnimator", OpenCloseAnimator(go));
        Set(screen, "panelCurtain", Child<Button>(go, "Curtain").gameObject);
        return screen;
    }

    /// <summary>
    /// Fills each serialized field of the component that is still empty as a scene holds its
    /// parts: a widget or a part of the game's own is a blank object on a child of its own (panels
    /// hide a widget by its parent; a button has its image), a [Serializable] part is filled field
    /// by field, a list is empty.
    /// </summary>
    public static T Blank<T>(T component) where T : Component
    {
        Fill(component, component.gameObject);
        return component;
    }

    private static void Fill(object target, GameObject owner)
    {
        for (var type = target.GetType(); type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
        {
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                    field.SetValue(target, Part(field.FieldType, field.GetValue(target), field.Name, owner));
            }
        }
    }

    private static object Part(Type type, object value, string name, GameObject owner)
    {
        bool own = type.Assembly == typeof(Main).Assembly;
        bool nested = own && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(type);
        if (value != null && !nested || type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) && !nested)
            return value ?? (type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(type) : null);

        var part = new GameObject(name);
        part.transform.SetParent(owner.transform, false);
        if (nested)
        {
            value = value ?? Activator.CreateInstance(type);
            Fill(value, part);
            return value;
        }
        if (type == typeof(GameObject))
            return part;
        if (typeof(Transform).IsAssignableFrom(type))
            return part.transform;
        var widget = new GameObject(name);
        widget.transform.SetParent(part.transform, false);
        var component = widget.AddComponent(type);
        if (component is Selectable)
            widget.AddComponent<Image>();
        if (own)
            Fill(component, widget);
        return component;
    }

    public static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
    }

    private static void SetStatic(Type type, string name, object value)
    {
        type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
    }
}
