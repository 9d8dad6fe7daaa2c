/*
 * Holds the process-wide test settings, a helper that captures standard error, and tests of
 * DataFactoryManager's save banks, its currency rules and the Ixdeto list encodings.
 * NewDataFactory gives each test a manager with empty banks that points at a save folder. The
 * first frame after that pads the lists and loads the files, so the tests call Engine.Frame before
 * reading anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FirestormIDSystem;
using UnityEngine;
using Xunit;

// The engine stand-in is one world per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What is logged to standard error while an action runs.
static class Logs
{
    /// <summary>
    /// Swaps Console.Error for a StringWriter while the action runs. The finally restores the
    /// previous writer even when the action throws, so a failing assertion inside does not leave
    /// later output captured; standard output is never captured.
    /// </summary>
    public static string During(Action action)
    {
        StringWriter log = new StringWriter();
        TextWriter err = Console.Error;
        Console.SetError(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(err);
        }
        return log.ToString();
    }
}

public class CoreTests
{
    /// <summary>
    /// Sets the save folder before resetting the engine, so the manager created after it uses that
    /// folder. Its banks are assigned fresh, with keys and two empty decks, before any frame runs.
    /// </summary>
    static DataFactoryManager NewDataFactory(string dir)
    {
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", dir);
        Engine.Reset();
        DataFactoryManager d = new GameObject("Data").AddComponent<DataFactoryManager>();
        d.dataBank = new DataBank();
        d.currencyData = new CurrencyDataBank { key = "currency" };
        d.loginData = new LoginDataBank { key = "login" };
        d.deckData = new DeckDataBank { key = "decks", decks = new List<Deck> { new Deck(), new Deck() } };
        return d;
    }

    [Fact]
    public void DataBanksAreSavedLoadedAndAligned()
    {
        string dir = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid());
        DataFactoryManager d = NewDataFactory(dir);
        // The first frame pads this one-entry list to three entries, filling new entries with
        // false and keeping the existing value in front.
        d.dataBank.bossUnlockStatus = new List<bool> { true };
        Engine.Frame(0.02f);
        Assert.Equal(new List<bool> { true, false, false }, d.dataBank.bossUnlockStatus);
        Assert.Equal(4, d.dataBank.occupationLevel.Count);

        // No separate save call is made for currency, yet the amount is read back on the next
        // start; decks and login need SaveDeckData and SaveLoginData.
        d.AddCurrencyAmount(CurrencyName.DZPoint, 5);
        d.deckData.decks[1].cards.Add("Thrust_Knight");
        d.deckData.decks[1].active = true;
        d.SaveDeckData();
        d.loginData.selectedLoginType = LoginDataBank.LoginType.Guest;
        d.SaveLoginData();

        // A second start reads the files written by the first.
        DataFactoryManager again = NewDataFactory(dir);
        Engine.Frame(0.02f);
        Assert.True(again.dataBank.bossUnlockStatus[0]);
        Assert.Equal(5, again.GetCurrencyAmount(CurrencyName.DZPoint).amount);
        Assert.Equal("Thrust_Knight", again.GetActiveDeck().cards[0]);
        Assert.Equal(LoginDataBank.LoginType.Guest, again.loginData.selectedLoginType);
    }

    [Fact]
    public void CurrencyDeductionNeedsTheBalance()
    {
        DataFactoryManager d = NewDataFactory(Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid()));
        Engine.Frame(0.02f);
        // A deduction fails and changes nothing when the balance is short. From 0, taking 1
        // returns false and leaves 0; with 3, taking 4 fails and taking exactly 3 succeeds,
        // leaving 0.
        Assert.False(d.DeductCurrencyAmount(CurrencyName.SummonPoint, 1));
        Assert.Equal(0, d.GetCurrencyAmount(CurrencyName.SummonPoint).amount);
        d.AddCurrencyAmount(CurrencyName.SummonPoint, 3);
        Assert.False(d.DeductCurrencyAmount(CurrencyName.SummonPoint, 4));
        Assert.True(d.DeductCurrencyAmount(CurrencyName.SummonPoint, 3));
        Assert.Equal(0, d.GetCurrencyAmount(CurrencyName.SummonPoint).amount);
        Assert.Equal(1, d.GetMaxStackForStatus(CardStatus.Burned));
    }

    [Fact]
    public void ListEncodingsSurviveTheRoundTrip()
    {
        Assert.Equal("3|7|12", Ixdeto.StringifyListInt(new List<int> { 3, 7, 12 }));
        // Decoding skips pieces that are not integers, so "3|x|12" gives 3 and 12.
        Assert.Equal(new List<int> { 3, 12 }, Ixdeto.DecodeStringListInt("3|x|12"));
        List<string> cards = new List<string> { "A", "B" };
        Assert.Equal(cards, Ixdeto.DecodeStringListString(Ixdeto.StringifyListString(cards)));
        string statuses = Ixdeto.StringifyListEnum(new List<CardStatus> { CardStatus.Burned, CardStatus.Burned, CardStatus.Shield });
        // Enum lists keep their duplicates and their order. The appended ",Nope" shows that the
        // separator is a comma and that an unknown name is dropped on decode.
        Assert.Equal(new List<CardStatus> { CardStatus.Burned, CardStatus.Burned, CardStatus.Shield }, Ixdeto.DecodeStringListEnum<CardStatus>(statuses + ",Nope"));
    }
}
