/*
 * Drives the game through HostDriver commands and checks what AudioManager's two AudioSources
 * record: the first carries music, the second effects. It moves from the title through a menu
 * volume change into stage 1, then jumps to stage 5.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 13: the AudioManager plays each screen's music and each event's sound through its
/// AudioSources at the set volumes.
/// </summary>
public class SoundTests
{
    [Fact]
    public void MusicAndEffectsPlayAtTheSetVolumes()
    {
        using HostDriver game = new HostDriver();
        game.Run("wait 4.5");
        AudioSource[] sources = AudioManager.Instance.GetComponents<AudioSource>();
        AudioSource music = sources[0];
        AudioSource effects = sources[1];
        Assert.Equal("titleBgm", music.clip.name);
        Assert.True(music.isPlaying);
        Assert.Equal(0.35f, music.volume, 3);

        // Expected effect volumes are written as 0.8 times a factor per sound: 2 for confirm and
        // standard shots, 1.6 for small explosions.
        game.Run("press down", "press enter", "press right", "press down", "press left");
        Assert.Equal(0.40f, music.volume, 3);
        Assert.Equal(("confirmSe", 0.80f * 2f), Last(effects));

        game.Run("press escape", "press up", "press enter", "press enter", "wait 1");
        Assert.Equal("stage1Bgm", music.clip.name);
        Assert.Contains(effects.Played, played => played.clip.name == "shotStandardSe" && Mathf.Approximately(played.volume, 0.8f * 2f));

        game.Run("wait 5");
        Assert.Contains(effects.Played, played => played.clip.name == "enemyExplosionSmallSe" && Mathf.Approximately(played.volume, 0.8f * 1.6f));

        game.StartRun(StageId.Stage5);
        Assert.Equal("bossBgm", music.clip.name);
        // Shots keep firing in the run, so they are skipped to reach the last other sound.
        Assert.Equal("stageStartSe", effects.Played.Last(played => played.clip.name != "shotStandardSe").clip.name);
    }

    private static (string, float) Last(AudioSource source)
    {
        (AudioClip clip, float volume) played = source.Played.Last();
        // Rounding to three places lets the tuple compare exactly with 0.80f * 2f despite float
        // error.
        return (played.clip.name, (float)System.Math.Round(played.volume, 3));
    }
}
