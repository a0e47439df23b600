/*
 * Starts a game host for each test with reset globals and a data folder, sends all console output
 * into Log, and runs text commands through Run, which returns only the log written during that
 * call. Parallel test runs are turned off because the singletons, the console and the environment
 * variable are shared by the whole process.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game started as from its command, in a fresh process: engine, stand-ins and the game's singletons are
/// reset, the data folder is new unless given, and all that the game logs is kept in Log.
/// </summary>
public sealed class TestGame : IDisposable
{
    public readonly string DataPath;
    public readonly StringWriter Log = new StringWriter();
    public readonly GameHost Host;

    public TestGame(string dataPath = null, bool declineSignIn = false)
    {
        DataPath = dataPath ?? Directory.CreateTempSubdirectory("game-test").FullName;
        // The data folder reaches the game through this variable, so passing an earlier game's
        // DataPath lets a new game load its save.
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
        Console.SetOut(Log);
        EngineLoop.Reset();
        UnityEngine.Purchasing.StandInStore.Reset();
        GooglePlayGames.StandInCloud.Reset();
        AdManager.Reset();
        UnbiasedTime.Reset();
        NoodlePermissionGranter.Reset();
        NoodleNewsClient.Reset();
        // Any static field typed as its own declaring class, the singleton pattern, is cleared
        // unless it is const or readonly, so every Instance is created anew.
        foreach (Type type in typeof(PlayerStats).Assembly.GetTypes())
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (field.FieldType == type && !field.IsLiteral && !field.IsInitOnly)
                {
                    field.SetValue(null, null);
                }
            }
        }
        // The paused flag is a bool rather than a self-typed field, so it is reset separately
        // here.
        typeof(AudioVolumeController).GetField("m_Paused", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        Social.StandInDeclinesSignIn = declineSignIn;
        Host = new GameHost(Log);
        Host.Start();
    }

    public static PlayerStats Stats { get { return PlayerStats.Instance; } }

    public string Run(params string[] lines)
    {
        // Records the log length before the commands so that only their output is returned.
        int start = Log.GetStringBuilder().Length;
        foreach (string line in lines)
        {
            Host.Execute(line);
        }
        return Log.ToString().Substring(start);
    }

    public static GameFieldCell Cell(int i, int j)
    {
        return Match3.Instance.GameField.GetCellAt(i, j);
    }

    public void Dispose()
    {
        // Sends console output back to standard output; Log itself keeps what it holds.
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
    }
}
