/*
 * Boots to the menu and logs in without the shop, then builds deck 2 card by card through clicks.
 * It checks the full-deck and Legend limits, saves the deck and sets it active, then compares the
 * saved active deck with CardImportTests.Deck.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The deck builder and the deck list, driven through the host's menu as a player would.
public class DeckBuildingTests
{
    /// <summary>
    /// Runs one command with its output thrown away, then three frames so the interface reflects
    /// the command before the next check.
    /// </summary>
    static void Do(string command)
    {
        Commands.Run(command, TextWriter.Null);
        for (int i = 0; i < 3; i++) Engine.Frame(0.05f);
    }

    static bool Enabled(string button) => GameObject.Find(button).GetComponent<Button>().interactable;
    static string TextOf(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;

    // Picks the card's set by its button, then steps with Next until the viewer shows the card.
    static void ShowCard(string name)
    {
        DeckBuildingManager builder = MainMenuManagerInstance().deckBuildManager;
        CardID card = Resources.Load<CardID>("Cards/" + name);
        // Set buttons are numbered from 1, so the set's index in organizedCardSets plus one names
        // its button; for example, index 0 clicks CardSet1Button.
        Do($"click CardSet{builder.organizedCardSets.FindIndex(s => s.type == card.type) + 1}Button");
        // Next is pressed at most 40 times, and the assert after the loop fails if the card was
        // never reached, so the loop cannot run forever.
        for (int i = 0; i < 40 && GameObject.Find("CardImage").GetComponent<Image>().sprite.name != name; i++) Do("click NextCardButton");
        Assert.Equal(name, GameObject.Find("CardImage").GetComponent<Image>().sprite.name);
    }

    static MainMenuManager MainMenuManagerInstance() => UnityEngine.Object.FindObjectOfType<MainMenuManager>();

    [Fact]
    public void ADeckIsBuiltUnderTheRulesSavedAndSetActive()
    {
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", Path.Combine(Path.GetTempPath(), "decks-" + Guid.NewGuid()));
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(0);
        for (int i = 0; i < 30; i++) Engine.Frame(0.05f);
        // Set after boot and before the login click, so this login goes ahead without contacting
        // the shop.
        WooCommerceAPI.instance.nonConnectLogin = true;
        Do("type LoginEmail a@b.c");
        Do("type LoginPassword x");
        Do("click LoginButton");
        for (int i = 0; i < 40; i++) Engine.Frame(0.05f);

        Do("click DecksButton");
        // An empty status text shows that deck 2 is not yet active.
        Assert.Equal("", TextOf("Deck2Status"));
        Do("click Deck2Button");
        Assert.Equal("Deck : 2", TextOf("DeckIndexText"));

        foreach (string name in CardImportTests.Deck)
        {
            ShowCard(name);
            Assert.True(Enabled("AddToDeckButton"), name);
            Do("click AddToDeckButton");
        }
        // The 25th slot shows the last card added, so the deck keeps cards in the order they were
        // added.
        Assert.Equal("Guardian_Academy", GameObject.Find("DeckCard25").GetComponent<Image>().sprite.name);

        // A full deck takes no more, and a Legend is limited to one copy.
        ShowCard("Read_the_Manual");
        Assert.Equal("2/3", TextOf("CardStatusText"));
        Assert.False(Enabled("AddToDeckButton"));
        ShowCard("Emperor");
        // Removing the single Emperor frees its slot so it can be added again. After that the text
        // reads 1/1 and the button turns off, so a Legend never gets a second copy.
        Do("click RemoveFromDeckButton");
        Assert.True(Enabled("AddToDeckButton"));
        Do("click AddToDeckButton");
        Assert.Equal("1/1", TextOf("CardStatusText"));
        Assert.False(Enabled("AddToDeckButton"));

        Do("click SaveDeckButton");
        Do("click SetActiveDeckButton");
        Do("click DeckBuildBackButton");
        Assert.Equal("Active Deck", TextOf("Deck2Status"));
        Assert.Equal("", TextOf("Deck1Status"));
        // Both lists are sorted before they are compared, so only the saved cards and their counts
        // matter, not their order.
        Assert.Equal(CardImportTests.Deck.OrderBy(n => n), DataFactoryManager.instance.GetActiveDeck().cards.OrderBy(n => n));
    }
}
