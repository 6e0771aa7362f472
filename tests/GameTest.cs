using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Core.Ads;
using UnityEngine;
using Xunit;

// The engine stand-in and the singletons are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh device for each test: an empty data folder, online, and the log kept.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly List<string> Logs = new List<string>();
    private readonly string m_folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Engine.Reset();
        Application.persistentDataPath = m_folder;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.platform = RuntimePlatform.LinuxPlayer;
        Application.version = "1.0.0";
        AdNetwork.s_nextVideoResult = AdsManager.VideoResult.Finished;
        Application.logMessageReceived += KeepLog;
        NewAppRun();
    }

    private void KeepLog(string message, string stackTrace, LogType type)
    {
        Logs.Add(message);
    }

    /// <summary>
    /// What a new run of the app starts without: the scene and the interstitial's run state.
    /// </summary>
    protected void NewAppRun()
    {
        Engine.Reset();
        foreach (FieldInfo field in typeof(CrossPromotionInterstitialPopup).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
        {
            field.SetValue(null, field.FieldType == typeof(bool) ? false : null);
        }
        Logs.Clear();
    }

    /// <summary>
    /// The boot object as the first scene adds it, then frames until the settings have arrived.
    /// </summary>
    protected void Boot()
    {
        new GameObject("Boot").AddComponent<GameBoot>();
        Engine.Step();
        Engine.Step();
    }

    protected static void Wait(float seconds)
    {
        Engine.Run(seconds);
    }

    protected static EvrarioObjects.GameSettings Settings
    {
        get { return Core.Utils.MonoSingleton<Evrario.GameSettingsManager>.Instance.GetGameSettings(); }
    }

    protected T Live<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    protected bool Logged(string text)
    {
        return Logs.Any(l => l.Contains(text));
    }

    public void Dispose()
    {
        Application.logMessageReceived -= KeepLog;
        Engine.Reset();
        if (Directory.Exists(m_folder))
        {
            Directory.Delete(m_folder, true);
        }
    }
}
