/*
 * Boots the game from scene 0 on a new save folder and checks that it settles on scene 1, with the
 * login and account screens up and the main screen absent. It also checks that card assets exist,
 * that the data bank lists have fixed lengths and that all four save files were written.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
    [Fact]
    public void BootReachesTheMenuWithSavesLoadedAndAligned()
    {
        string dir = Path.Combine(Path.GetTempPath(), "boot-" + Guid.NewGuid());
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", dir);
        Engine.Reset();
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        // Frames run until scene 1 is active, capped at 100 frames (5 simulated seconds); the five
        // extra frames give the new scene's objects time to start before the checks.
        for (int i = 0; i < 100 && Engine.ActiveScene != 1; i++) Engine.Frame(0.05f);
        for (int i = 0; i < 5; i++) Engine.Frame(0.05f);

        Assert.Equal(1, Engine.ActiveScene);
        Assert.NotNull(GameObject.Find("LoginScreen"));
        Assert.Null(GameObject.Find("MainScreen"));
        Assert.NotNull(GameObject.Find("AccountScreen"));
        Assert.NotEmpty(Resources.LoadAll<CardID>("Cards"));

        DataFactoryManager data = DataFactoryManager.instance;
        Assert.Equal(3, data.dataBank.bossUnlockStatus.Count);
        Assert.Equal(4, data.dataBank.occupationUnlockStatus.Count);
        Assert.Equal(4, data.dataBank.occupationLevel.Count);
        Assert.Equal(Scenes.DeckCount, data.deckData.decks.Count);
        foreach (string file in new[] { "playerInfo", "currencyData", "loginData", "deckData" })
            Assert.True(File.Exists(Path.Combine(dir, file + ".dat")), file);
    }
}
