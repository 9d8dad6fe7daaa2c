using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Settings, music and sound, driven through the host's menu scene.
public class MenuTests
{
    static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.05f) Engine.Frame(0.05f);
    }

    [Fact]
    public void SettingsToggleAndMusicFadesBetweenSources()
    {
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", Path.Combine(Path.GetTempPath(), "menu-" + Guid.NewGuid()));
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(0);
        Run(1.5f);
        WooCommerceAPI.instance.nonConnectLogin = true;
        foreach (string c in new[] { "type LoginEmail a@b.c", "type LoginPassword x", "click LoginButton" })
            Commands.Run(c, TextWriter.Null);
        Run(2f);

        Commands.Run("click SettingsButton", TextWriter.Null);
        Image music = GameObject.Find("MusicState").GetComponent<Image>();
        Sprite before = music.sprite;
        Commands.Run("click MusicToggleButton", TextWriter.Null);
        Assert.NotEqual(before, music.sprite);
        Commands.Run("click MusicToggleButton", TextWriter.Null);
        Assert.Equal(before, music.sprite);

        MusicManager m = MusicManager.instance;
        m.PlaySpecificMusicSource(MusicManager.MusicID.MainMenuAmbience);
        Run(2.5f);
        AudioSource ambience = m.musicSources[0].source;
        Assert.True(ambience.isPlaying);
        Assert.Equal(m.musicSources[0].maxVolume, ambience.volume, 2);

        // Shifting fades the current source out and the next one in over two seconds.
        m.ShiftMusicSource();
        Run(1f);
        Assert.InRange(ambience.volume, 0.01f, m.musicSources[0].maxVolume - 0.01f);
        Run(1.5f);
        Assert.False(ambience.isPlaying);
        Assert.Equal(1, m.curMusicSourceIndex);
        Assert.True(m.musicSources[1].source.isPlaying);
        // Switching back within the fade stops the source faded out again and leaves the other
        // playing at its full volume.
        m.PlaySpecificMusicSource(0);
        Run(1f);
        m.PlaySpecificMusicSource(1);
        Run(2.5f);
        Assert.False(ambience.isPlaying);
        Assert.True(m.musicSources[1].source.isPlaying);
        Assert.Equal(m.musicSources[1].maxVolume, m.musicSources[1].source.volume, 2);

        // Playing solo from the online screen gives the button sound.
        Commands.Run("type GuestName Tester", TextWriter.Null);
        Run(0.1f);
        Commands.Run("click GuestLoginButton", TextWriter.Null);
        Run(1f);
        Commands.Run("click PlaySoloButton", TextWriter.Null);
        Assert.Contains(SoundManager.instance.soundSources, s => s.isPlaying && s.clip.name == "ButtonPress");
    }
}
