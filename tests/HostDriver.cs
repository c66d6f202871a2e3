using System;
using System.IO;
using System.Linq;
using EngineStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game through the host, as the README's start command does, with its settings in a
/// file of the test's own, and plays host commands.
/// </summary>
public sealed class HostDriver : IDisposable
{
    private readonly StringWriter output = new StringWriter();

    public HostDriver(int seed = 7)
    {
        PrefsPath = UsePrefsFile();
        UnityEngine.Random.InitState(seed);
        Session = new HostSession(output);
    }

    public string PrefsPath { get; }
    public HostSession Session { get; private set; }

    /// <summary>
    /// Starts the game again, as a new process would, on the same settings file.
    /// </summary>
    public void Restart()
    {
        Session = new HostSession(output);
    }

    /// <summary>
    /// Points PlayerPrefs at a new empty file and forgets what the engine held.
    /// </summary>
    public static string UsePrefsFile()
    {
        string path = Path.Combine(Path.GetTempPath(), "playerprefs-" + Guid.NewGuid().ToString("N") + ".txt");
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", path);
        Console.SetError(TextWriter.Null);
        EngineLoop.Reset();
        return path;
    }

    /// <summary>
    /// Runs host commands and returns what they printed.
    /// </summary>
    public string Run(params string[] commands)
    {
        output.GetStringBuilder().Clear();
        foreach (string command in commands)
        {
            Session.Execute(command);
        }

        return output.ToString();
    }

    public string Screen() => HostSession.DescribeScreen();

    /// <summary>
    /// Plays frames until the screen shows the text, for at most the given seconds.
    /// </summary>
    public bool WaitFor(string text, float seconds)
    {
        for (float waited = 0f; waited < seconds; waited += 0.25f)
        {
            if (Screen().Contains(text))
            {
                return true;
            }

            EngineLoop.RunSeconds(0.25f);
        }

        return Screen().Contains(text);
    }

    /// <summary>
    /// A run begun where the game's own calls begin it: the run prepared, the stage requested and
    /// GameScene loaded.
    /// </summary>
    public void StartRun(StageId stage, ShipType ship = ShipType.STANDARD, int startWave = 1)
    {
        GameManager.PrepareNewRun(ship);
        WaveManager.RequestStageStart(stage, startWave);
        SceneManager.LoadScene("GameScene");
        EngineLoop.Step();
        EngineLoop.Step();
    }

    /// <summary>
    /// Kills what the waves send, a quarter second at a time, until the screen shows the text, for
    /// at most a minute of play.
    /// </summary>
    public void ClearWavesUntil(string text)
    {
        for (int i = 0; i < 240 && !Screen().Contains(text); i++)
        {
            KillAllEnemies();
            EngineLoop.RunSeconds(0.25f);
        }

        Assert.Contains(text, Screen());
    }

    /// <summary>
    /// Kills every enemy on the field through Enemy.Die, split children included.
    /// </summary>
    public static void KillAllEnemies()
    {
        for (Enemy[] enemies; (enemies = Object.FindObjectsByType<Enemy>(FindObjectsSortMode.None)).Length > 0;)
        {
            enemies.ToList().ForEach(enemy => enemy.Die());
            EngineLoop.Step();
        }
    }

    public void Dispose()
    {
        Assert.Equal(0, EngineLoop.ExceptionCount);
        File.Delete(PrefsPath);
    }
}
