/*
 * Opens the deck-builder scene for chosen faction pairs and checks the preset decks, picking and
 * returning cards, reset, the forty-card cap, the deck written on Done, and scrolling. open sets
 * both faction slots, loads the scene and returns the picked ids sorted and joined, so presets can
 * be compared as strings. clickGridCard clicks the first active grid card at its world position
 * and waits for the click to take effect.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SelectionTests
{
    static CardSelect[] names() { return Engine.Objects.Select(g => g.GetComponent<CardSelect>()).Where(c => c != null).ToArray(); }

    static string open(int first, int second)
    {
        UR.chosenFaction = new[] { first, second };
        Play.Scene("selectionScene");
        GameHost.Wait(1);
        // The ids are sorted so two presets holding the same cards compare equal whatever their
        // order.
        return string.Join(",", names().Select(n => n.selectedCard.GetComponent<CardHand>().cGenRef.cId).OrderBy(i => i));
    }

    static void clickGridCard()
    {
        Vector3 p = Engine.Objects.Select(g => g.GetComponent<CardHand>()).First(h => h != null && h.gameObject.activeInHierarchy).transform.position;
        Play.Do("click " + p.x + " " + p.y, "wait 0.5");
    }

    [Fact]
    public void DeckBuilderPicksThePresetThenPicksReturnsResetsAndWritesTheDeck()
    {
        open(0, -1);
        Assert.Equal(40, Engine.Objects.Count(g => g.GetComponent<CardHand>() != null));
        // Faction 0 alone gives forty grid cards, all with ids 0 to 9 (id / 10 == 0), and a preset
        // of thirty picks.
        Assert.All(Engine.Objects.Select(g => g.GetComponent<CardHand>()).Where(h => h != null), h => Assert.Equal(0, h.cGenRef.cId / 10));
        Assert.Equal(30, names().Length);
        clickGridCard();
        Assert.Equal(31, names().Length);
        string returned = names()[0].selectedCard.GetComponent<CardHand>().cGenRef.cName;
        // Pressing a picked entry by its card name sends it back, so the count drops from 31 to
        // 30.
        Play.Do("press " + returned, "wait 0.5");
        Assert.Equal(30, names().Length);
        Assert.Contains("Done [button, can't be pressed]", Play.Do("press Reset", "wait 0.5", "show"));
        Assert.Empty(names());
        for (int i = 0; i < 20; i++) clickGridCard();
        int[] picked = names().Select(n => n.selectedCard.GetComponent<CardHand>().cGenRef.cId).ToArray();
        Play.Do("press Done", "wait 0.1");
        // The twenty picks fill the front of the deck in pick order, and the remaining twenty
        // slots are written as 255.
        Assert.Equal(picked.Concat(Enumerable.Repeat(255, 20)), UR.CH.playerDeck);
        Assert.Equal("queueScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PairPresetsMatchInEitherOrderAndASingleFactionInEitherSlot()
    {
        Assert.Equal(open(0, 1), open(1, 0));
        Assert.Equal(open(2, -1), open(-1, 2));
        Assert.All(open(1, 3).Split(',').Select(int.Parse), id => Assert.Contains(id / 10, new[] { 1, 3 }));
    }

    [Fact]
    public void NoMoreThanFortyCardsArePicked()
    {
        open(0, 3);
        // Twelve clicks on top of a thirty-card preset would make 42, but the count stops at 40
        // and Done becomes enabled.
        for (int i = 0; i < 12; i++) clickGridCard();
        Assert.Equal(40, names().Length);
        Assert.Contains("Done [button]", Play.Do("show"));
    }

    [Fact]
    public void ScrollingMovesTheCamera()
    {
        open(0, 2);
        Play.Do("scroll -10");
        // A scroll of -10 leaves the scrollbar at 0.25, checked to three places, and moves the
        // camera below y = -5.
        Assert.Equal(0.25f, Play.Find<UnityEngine.UI.Scrollbar>().value, 3);
        Assert.True(Camera.main.transform.position.y < -5);
    }
}
