/*
 * Drives the menu scene through the test host's typed commands and checks what its start and its
 * buttons leave behind. That covers the handler objects, the loaded cards and boot deck, the
 * music, panel switching, quit requests, the volume sliders and the faction picker that opens the
 * deck builder. Each test loads menuScene first. Tests that change state the whole run shares,
 * such as the quit flag or the volumes, set it back at the end.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void StartCreatesEachHandlerOnceLoadsTheCardsAndPlaysTheMenuMusic()
    {
        // The scene is loaded twice so the Single checks below show that a second start adds no
        // second handler object.
        Play.Scene("menuScene");
        Play.Scene("menuScene");
        Assert.Single(Engine.Objects, g => g.GetComponent<cardHandler>() != null);
        Assert.Single(Engine.Objects, g => g.GetComponent<wrtcHandler>() != null);
        // Card ids must run 0 to 39 in list order. The boot deck holds each index modulo 10, that
        // is 0 to 9 repeated four times.
        Assert.Equal(Enumerable.Range(0, 40), UR.CH.cards.Select(c => c.GetComponent<CardGeneral>().cId));
        Assert.Equal(Enumerable.Range(0, 40).Select(i => i % 10), Play.BootDeck);
        Assert.Equal("mainMusic", UR.SH.audioLoop.clip.name);
        Assert.Contains("Play [button]", Play.Do("show"));
    }

    [Fact]
    public void MenuButtonsOpenEachPanelAndExitQuits()
    {
        Play.Scene("menuScene");
        Assert.Contains("TutorialMenu", Play.Do("press Tutorial", "show"));
        Assert.Contains("MainMenu", Play.Do("press Back", "show"));
        Assert.Contains("SettingsMenu", Play.Do("press Settings", "show"));
        Assert.Contains("FactionsMenu", Play.Do("press Back", "press Play", "show"));
        Play.Do("press Back", "press Exit");
        Assert.True(Engine.QuitRequested);
        Play.ClearQuit();
    }

    [Fact]
    public void SettingsSlidersSetTheVolumes()
    {
        Play.Scene("menuScene");
        Play.Do("press Settings", "slide SFX 0.25", "slide Music 0.5");
        Assert.Equal(0.25f, UR.SH.audioSingularPrimary.volume);
        Assert.Equal(0.25f, UR.SH.audioSingularSecondary.volume);
        Assert.Equal(0.5f, UR.SH.audioLoop.volume);
        // Volumes carry over to later tests, so both sliders go back to full.
        Play.Do("slide SFX 1", "slide Music 1");
    }

    [Fact]
    public void FactionChoiceTakesOneOrTwoAndOpensTheDeckBuilder()
    {
        Play.Scene("menuScene");
        // Both slots are set to -1 so picks from earlier tests do not carry over.
        UR.chosenFaction = new[] { -1, -1 };
        Assert.Contains("Done [button, can't be pressed]", Play.Do("press Play", "show"));
        Assert.Contains("Pirates green [button]", Play.Do("press Pirates", "show"));
        // After a second press on the same faction, Done is disabled again, as it was with nothing
        // chosen.
        Assert.Contains("Done [button, can't be pressed]", Play.Do("press Pirates", "show"));
        // A third pick takes the first slot and drops the one in the second.
        Play.Do("press Pirates", "press Builders", "press Noblesse");
        // Three more presses leave exactly two ids. The next line shows Builders is not among
        // them, since its button is no longer green.
        Assert.Equal(new[] { 2, 0 }, UR.chosenFaction);
        Assert.Contains("Builders [button]", Play.Do("show"));
        // The short wait lets the scene switch started by Done take effect before the active scene
        // is read.
        Play.Do("press Done", "wait 0.1");
        Assert.Equal("selectionScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
}
