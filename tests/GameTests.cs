/*
 * Plays the offline card game end to end through scripted input and checks the board after each
 * step. Every test first calls startOffline, which loads the queue scene, puts a chosen deck into
 * UR.CH, presses Offline and hands back the scene's gameController. The helpers build command
 * strings for Play.Do (press, drag, click, wait, show). The tests read back three things: the text
 * Play.Do returns, the controller's hand, field and cemetery lists as card ids, and named objects
 * in Engine.Objects. UR statics such as playerPriority and chosenFaction are set before
 * startOffline loads the scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Xunit;
using static System.FormattableString;

public class GameTests
{
    /// <summary>Opens the offline game from the queue scene; the deck starts with these cards, the rest is 255 (no card).</summary>
    static gameController startOffline(params int[] deck)
    {
        Play.ClearQuit();
        // Mouse up and at 960, 540 before the scene loads, so a button held or a pointer moved by
        // an earlier test does not carry into this one; the scenery test measures its mouse move
        // from this point.
        Engine.SetMouseButton(false);
        Engine.SetMousePosition(new Vector2(960, 540));
        UR.playerPriority = 0;
        Play.Scene("queueScene");
        // Pads the deck to 40 entries with 255: startOffline(0, 1) gives 0, 1 and then 38 entries
        // of 255. More than 40 cards makes the repeat count negative, and Enumerable.Repeat throws
        // ArgumentOutOfRangeException.
        UR.CH.playerDeck = deck.Concat(Enumerable.Repeat(255, 40 - deck.Length)).ToArray();
        Play.Do("press Offline", "wait 0.5");
        return Play.Find<gameController>();
    }

    /// <summary>
    /// One press steps one phase, and, as the phase test asserts, a press from Main2 lands on Main1
    /// of a gameTurn two higher. So the opening Main2 leads to turn 2, three more presses reach
    /// turn 4, and maxMana follows turn / 2 + 1: 2 on turn 2, 4 on turn 6, 5 on turn 8.
    /// </summary>
    static string next(int presses) { return Play.Do(Enumerable.Repeat("press NextPhase", presses).Append("wait 1").ToArray()); }

    /// <summary>Drags the hand card at this place to the drop point, by default into the field box.</summary>
    static string play(int index, float x = 0, float y = -6) { return Play.Do(Invariant($"drag {-12.5f + 5 * index} -15 {x} {y}"), "wait 1"); }

    /// <summary>
    /// By the tests' coordinates the player's field slots lie at x = -10, -5 and 0 with y = -6, the
    /// enemy's at the same x with y = 6, and the enemy face at 30, 8. Invariant keeps the decimal
    /// point a dot in any culture, so the drag command parses. Attacks wait 3 seconds rather than
    /// 1.
    /// </summary>
    static string attack(float x1, float y1, float x2, float y2) { return Play.Do(Invariant($"drag {x1} {y1} {x2} {y2}"), "wait 3"); }

    /// <summary>Presses Enemy plays with a seed that makes it play this card (0 to 7).</summary>
    static void enemyPlays(int card)
    {
        // Tries seeds 1, 2, 3 and on until the first Random.Range(0, 8) after seeding equals card;
        // card must lie in 0 to 7, the values that call can return.
        int seed = 0;
        do Random.InitState(++seed); while (Random.Range(0, 8) != card);
        // Seeding again restarts the same sequence, so the next Range(0, 8), the draw the press is
        // meant to use, gives card once more.
        Random.InitState(seed);
        Play.Do("press Enemy plays", "wait 1");
    }

    static int[] ids(IEnumerable<GameObject> cards)
    {
        // A card object is read through its own CardGeneral, else the cGenRef of its CardHand,
        // else that of its CardField; an object with none of the three throws
        // NullReferenceException.
        return cards.Select(c => (c.GetComponent<CardGeneral>() ?? c.GetComponent<CardHand>()?.cGenRef ?? c.GetComponent<CardField>().cGenRef).cId).ToArray();
    }

    static CardField[] field(gameController g, bool player) { return g.getFieldList(player).Select(c => c.GetComponent<CardField>()).ToArray(); }

    /// <summary>
    /// First throws InvalidOperationException when no live object has this name, so a missing
    /// object fails the test at this call.
    /// </summary>
    static GameObject obj(string name) { return Engine.Objects.First(o => o.name == name); }

    /// <summary>
    /// Only tokens below y = 0 count, the row the tests treat as the player's; each gives its
    /// current sprite name, manaFull or manaEmpty.
    /// </summary>
    static string[] manaTokens() { return Engine.Objects.Where(o => o.name == "manaToken(Clone)" && o.transform.position.y < 0).Select(o => o.GetComponent<SpriteRenderer>().sprite.name).ToArray(); }

    [Fact]
    public void OfflineStartDealsFiveDeckCardsFiveEnemyBacksTwentyLifeAndTestButtons()
    {
        // Of the six deck cards, 20 to 24 are dealt, which leaves 25 for the Draw button below.
        gameController g = startOffline(20, 21, 22, 23, 24, 25);
        Assert.True(UR.introScene != 0);
        Assert.Equal(new[] { 20, 21, 22, 23, 24 }, ids(g.getHandList(true)));
        Assert.All(g.getHandList(false), c => Assert.NotNull(c.GetComponent<enemyBackCard>()));
        Assert.Equal(5, g.getHandList(false).Count);
        Assert.Equal((20, 20), (g.lifePlayer, g.lifeEnemy));
        Play.Do("press Draw", "press Enemy draw");
        Assert.Equal(25, ids(g.getHandList(true)).Last());
        Assert.Equal(6, g.getHandList(false).Count);
        enemyPlays(0);
        Assert.Equal(new[] { 0 }, ids(g.getFieldList(false)));
        Assert.Equal(5, g.getHandList(false).Count);
    }

    [Fact]
    public void DroppingAHandCardInTheFieldBoxPlaysItAndSpendsItsMana()
    {
        gameController g = startOffline(0, 1);
        play(0);
        Assert.Equal(0, g.manaPlayer);
        Assert.Equal(new[] { 1 }, ids(g.getHandList(true)));
        Assert.Equal(new[] { 0 }, ids(g.getFieldList(true)));
        Assert.True(Vector2.Distance(new Vector2(-10, -6), field(g, true)[0].transform.position) < 0.1f);
    }

    [Fact]
    public void PhasesStepMain1CombatMain2AndEachTurnBringsManaADrawAndTurnEffects()
    {
        // The five 0s are dealt; then turn 2 draws 21, turn 4 draws the 255 and so adds no card,
        // and turn 6 draws 27.
        gameController g = startOffline(0, 0, 0, 0, 0, 21, 255, 27);
        turnController t = g.tController;
        float phase() { Play.Do("press NextPhase", "wait 1"); return obj("PhaseIndicator").transform.position.y; }
        Assert.Equal(turnController.SubTurn.Main2, t.subTurn);
        Assert.Equal(4, phase());
        Assert.Equal((2, turnController.SubTurn.Main1, 2, 2), (t.gameTurn, t.subTurn, g.maxManaPlayer, g.manaPlayer));
        Assert.Equal(21, ids(g.getHandList(true)).Last());
        Assert.Equal(1.5f, phase());
        Assert.Equal(turnController.SubTurn.Combat, t.subTurn);
        Assert.Equal(-1, phase());
        Assert.Equal(turnController.SubTurn.Main2, t.subTurn);
        // A card played makes room in the hand; turn 6 brings 4 mana and draws Lord Chancellor, who gains a coin at each turn end.
        play(0);
        next(4);
        Assert.Equal(27, ids(g.getHandList(true)).Last());
        play(5);
        next(3);
        Assert.Equal((8, 5, 5, 1), (t.gameTurn, g.maxManaPlayer, g.manaPlayer, g.coinsPlayer));
        Assert.Equal("PLAYER TURN", obj("TurnTracker").GetComponent<TMPro.TextMeshProUGUI>().text);
    }

    [Fact]
    public void ACreatureAttackingACreatureTakesItsCounterAttackAndTheDeadGoToTheCemeteries()
    {
        gameController g = startOffline(3);
        next(1);
        play(0);
        enemyPlays(0);
        next(1);
        string log = attack(-10, -6, -10, 6);
        Assert.Contains("(Player)  Rigging Swinger ATTACK => Bilge Crab", log);
        Assert.Contains("[sound] clashSound", log);
        Assert.Empty(g.getFieldList(true));
        Assert.Empty(g.getFieldList(false));
        Assert.Equal(new[] { 3 }, ids(g.getCemeteryList(true)));
        Assert.Equal(new[] { 0 }, ids(g.getCemeteryList(false)));
    }

    [Fact]
    public void DamageEffectsHitAllCreaturesATargetedCreatureOrTheFaceAndDestroyRemovesACreature()
    {
        gameController g = startOffline(0, 33, 8, 26);
        play(0);
        enemyPlays(6);
        Assert.Equal(2, field(g, true)[0].cHp);
        next(1);
        play(0, 33, -3);
        Assert.Equal(17, g.lifeEnemy);
        next(3);
        play(0);
        Assert.Empty(g.getFieldList(false));
        enemyPlays(7);
        next(6);
        play(0);
        Assert.Empty(g.getFieldList(false));
        Assert.Equal(new[] { 6, 7 }, ids(g.getCemeteryList(false)));
    }

    [Fact]
    public void QueuedAttacksGoOnAfterOneAheadOfThemIsRefusedOrFindsItsTargetDead()
    {
        gameController g = startOffline(0, 0, 0);
        next(1);
        play(0);
        play(0);
        next(3);
        play(0);
        enemyPlays(0);
        enemyPlays(1);
        next(1);
        // The second attack is refused while the crab taunts; the third still runs.
        Play.Do("drag -10 -6 -10 6", "drag -5 -6 -5 6", "drag 0 -6 -10 6", "wait 3");
        Assert.Equal(new[] { 1, 1 }, field(g, false).Select(c => c.cHp));
        next(3);
        // The second attack finds the crab dead; the third still kills the boy.
        Play.Do("drag -10 -6 -10 6", "drag -5 -6 -10 6", "drag 0 -6 -5 6", "wait 3");
        Assert.Empty(g.getFieldList(false));
    }

    [Fact]
    public void ADestroyWithNoTargetAndADiscardFromAnEmptyHandFizzle()
    {
        gameController g = startOffline(26, 34);
        // Ten presses from the opening reach Main1 of turn 8 with 5 mana, with the enemy field
        // still empty for the destroy.
        next(10);
        Assert.DoesNotContain("Exception", play(0));
        // Card 34 discards from the hand, and here it is the last card held, so its discard finds
        // the hand empty.
        next(3);
        Assert.DoesNotContain("Exception", play(0));
        Assert.Equal(new[] { 34 }, ids(g.getFieldList(true)));
    }

    [Fact]
    public void ResourceDrawAndScrapEffectsChangeLifeCoinsScrapTheHandAndAConstruct()
    {
        gameController g = startOffline(36, 1, 10, 19, 255, 21);
        // Card 36 costs 2 life and draws; the fifth deck entry 255 dealt no card, so the draw
        // brings 21.
        play(0);
        Assert.Equal(18, g.lifePlayer);
        Assert.Equal(new[] { 1, 10, 19, 21 }, ids(g.getHandList(true)));
        play(0);
        Assert.Equal(1, g.coinsPlayer);
        next(1);
        play(0);
        Assert.Equal(2, g.scrapPlayer);
        next(9);
        play(0);
        Assert.Equal(0, g.scrapPlayer);
        Assert.Equal((2, 4), (field(g, true)[2].cAtck, field(g, true)[2].cHp));
    }

    [Fact]
    public void ADiscardGoesToTheCemeteryAndIsResurrectedByChoiceForLife()
    {
        gameController g = startOffline(34, 0, 35, 255, 255, 255, 255, 21);
        // Deck entries five and six are 255, so the draws of turns 2 and 4 add nothing and turn 6
        // draws 21; card 34 then discards card 0.
        next(4);
        play(0);
        Assert.Equal(new[] { 35, 21 }, ids(g.getHandList(true)));
        Assert.Equal(new[] { 0 }, ids(g.getCemeteryList(true)));
        next(3);
        play(0);
        // Card 35 asks for a choice; the click at -22, 13.5 takes card 0 from the cemetery back to
        // the field for 1 life.
        Play.Do("wait 1", "click -22 13.5", "wait 1");
        Assert.Equal(new[] { 34, 0 }, ids(g.getFieldList(true)));
        Assert.Empty(g.getCemeteryList(true));
        Assert.Equal(19, g.lifePlayer);
    }

    [Fact]
    public void AegisIsGrantedAndAbsorbsOneHitOfEffectOrCombatDamage()
    {
        gameController g = startOffline(0, 23);
        play(0);
        next(4);
        play(0);
        Assert.All(field(g, true), c => Assert.True(c.GetComponent<combatEffects>().aegis));
        // Enemy card 6 damages every player creature; in the damage test it leaves card 0 at 2,
        // but here the aegis takes the hit and both stay at 3.
        enemyPlays(6);
        Assert.All(field(g, true), c => Assert.False(c.GetComponent<combatEffects>().aegis));
        Assert.Equal(new[] { 3, 3 }, field(g, true).Select(c => c.cHp));
        enemyPlays(7);
        next(1);
        attack(-10, -6, -5, 6);
        Assert.Equal(6, field(g, false)[1].cHp);
        Assert.False(field(g, false)[1].GetComponent<combatEffects>().aegis);
        Assert.Equal(new[] { 23 }, ids(g.getFieldList(true)));
    }

    [Fact]
    public void FocusGainsEachTurnStartAndDamageResetsItAndCostsTheNextGain()
    {
        gameController g = startOffline(22);
        next(4);
        play(0);
        CardField master = field(g, true)[0];
        next(3);
        Assert.Equal((3, 4), (master.cAtck, master.cHp));
        enemyPlays(6);
        Assert.Equal((2, 3), (master.cAtck, master.cHp));
        next(3);
        Assert.Equal((2, 3), (master.cAtck, master.cHp));
        next(3);
        Assert.Equal((3, 4), (master.cAtck, master.cHp));
    }

    [Fact]
    public void AttacksMustTakeTheTauntAndOnlyIntangibleCreaturesHitTheFaceOverCreatures()
    {
        gameController g = startOffline(3, 2);
        next(1);
        play(0);
        next(3);
        play(0);
        enemyPlays(0);
        enemyPlays(1);
        next(1);
        // Player slot -10 holds card 3 and slot -5 card 2; enemy slot -10 holds card 0 and slot -5
        // card 1. Card 2 is refused twice and keeps canAttack_turn, while card 3 goes over the
        // creatures to the face for 3.
        Assert.Contains("MUST ATTACK TAUNT MINION", attack(-5, -6, -5, 6));
        Assert.Equal(1, field(g, false)[1].cHp);
        Assert.True(field(g, true)[1].canAttack_turn);
        Assert.Contains("CAN ONLY ATTACK IF ENEMY FIELD IS EMPTY", attack(-5, -6, 30, 8));
        Assert.Equal(20, g.lifeEnemy);
        attack(-10, -6, 30, 8);
        Assert.Equal(17, g.lifeEnemy);
    }

    [Fact]
    public void LifeLeechHealsByTheAttackOnTheFaceAndOnACreature()
    {
        gameController g = startOffline(36, 36, 30);
        play(0);
        play(0);
        play(0);
        next(2);
        // Two plays of card 36 take life from 20 to 16; the face hit of 1 then heals by 1, to 17.
        attack(-10, -6, 30, 8);
        Assert.Equal((17, 19), (g.lifePlayer, g.lifeEnemy));
        next(2);
        enemyPlays(1);
        next(1);
        attack(-10, -6, -10, 6);
        Assert.Equal(18, g.lifePlayer);
    }

    [Fact]
    public void ACardShortOfManaBlinksAndReturnsAndCoinsPayWhatManaLacks()
    {
        gameController g = startOffline(1, 4);
        // No wait follows the drag, so the blink is seen while it runs; card 4 costs more than the
        // 1 mana of the opening turn.
        Play.Do("drag -7.5 -15 0 -6");
        // The mana row's highlight blinks.
        Assert.True(obj("ManaPlayer").transform.GetChild(1).gameObject.activeSelf);
        Play.Do("wait 1");
        Assert.Equal(new[] { 1, 4 }, ids(g.getHandList(true)));
        Assert.True(Vector2.Distance(new Vector2(-7.5f, -15), g.getHandList(true).Last.Value.transform.position) < 0.1f);
        Assert.Equal(1, g.manaPlayer);
        play(0);
        Assert.Equal((0, 1), (g.manaPlayer, g.coinsPlayer));
        next(1);
        // Turn 2 brings 2 mana and card 1 gave a coin; card 4 takes both, so the assertions put
        // its cost at 3.
        play(0);
        Assert.Equal((0, 0), (g.manaPlayer, g.coinsPlayer));
        Assert.Equal(new[] { 1, 4 }, ids(g.getFieldList(true)));
    }

    [Fact]
    public void TheHandHoldsSixCardsAndTheFieldFive()
    {
        gameController g = startOffline(Enumerable.Repeat(0, 20).ToArray());
        play(0);
        next(1);
        play(0);
        play(0);
        next(3);
        play(0);
        play(0);
        // The sixth card finds the field full: it stays in the hand and its mana is kept.
        play(0);
        Assert.Equal((5, 2, 1), (g.getFieldList(true).Count, g.getHandList(true).Count, g.manaPlayer));
        Play.Do("press Draw", "press Draw", "press Draw", "press Draw", "press Draw", "wait 1");
        Assert.Equal(6, g.getHandList(true).Count);
        Assert.Equal(5, g.getFieldList(true).Count);
    }

    [Fact]
    public void EachNewTurnDrawsTheNextDeckCardAndManaStopsAtTen()
    {
        gameController g = startOffline(255, 255, 255, 255, 255, 20, 21, 22, 23, 24, 25, 26, 27);
        // 28 presses reach Main1 of turn 20, where the mana formula gives 11, held at 10. The five
        // 255 entries dealt no cards, the draws of turns 2 to 12 bring 20 to 25, and later draws
        // meet a full hand.
        next(28);
        Assert.Equal(new[] { 20, 21, 22, 23, 24, 25 }, ids(g.getHandList(true)));
        Assert.Equal((10, 10), (g.maxManaPlayer, g.manaPlayer));
        Assert.Equal(Enumerable.Repeat("manaFull", 10), manaTokens());
    }

    [Fact]
    public void EnemyLifeToZeroWinsOwnLifeToZeroLosesAndMenuGoesBackToTheQueue()
    {
        startOffline(0);
        play(0);
        next(2);
        // The first two bytes carry the player's and the enemy's life, 20 and 20 in the packed
        // state of the later test; the enemy is left at 1, so one face hit wins.
        UR.CrH.deserializeState(new byte[] { 20, 1, 2, 1, 255, 255, 255 });
        attack(-10, -6, 30, 8);
        Assert.Contains("\"YOU WIN\"", Play.Do("show"));
        Play.Do("press Menu", "wait 0.1");
        Assert.Equal("queueScene", SceneManager.GetActiveScene().name);
        startOffline(36);
        // The player is left at 2 life, and card 36 costs 2, so playing it loses.
        UR.CrH.deserializeState(new byte[] { 2, 20, 1, 1, 255, 255, 255 });
        play(0);
        Assert.Contains("\"YOU LOSE\"", Play.Do("show"));
    }

    [Fact]
    public void AButtonListenerThatThrowsIsPrintedAndTheGameGoesOnWhileAMalformedCommandGetsTheUsage()
    {
        startOffline(20);
        string shown = Play.Do(Enumerable.Repeat(new[] { "press CallCheat", "wait 0.8" }, 10).SelectMany(c => c).ToArray());
        Assert.Contains("IndexOutOfRangeException", shown);
        Assert.DoesNotContain("usage:", shown);
        Play.Do("wait 2");
        Assert.Contains("\"YOU LOSE\"", Play.Do("show"));
        Assert.StartsWith("usage:", Play.Do("click 1"));
        Assert.StartsWith("usage:", Play.Do("wait x"));
    }

    [Fact]
    public void ACheatButtonStaysOffForItsThreeSecondCooldown()
    {
        startOffline(0, 0, 0, 0, 0, 0, 0);
        play(0);
        // One second after the press the button is still off; 3.5 seconds after it, past the
        // cooldown, it is back.
        Assert.Contains("CheatDraw [button, can't be pressed]", Play.Do("press CheatDraw", "wait 1", "show"));
        Assert.Contains("CheatDraw [button]", Play.Do("wait 2.5", "show"));
    }

    [Fact]
    public void BoardStatePacksAndUnpacksAndAMalformedStateIsRefused()
    {
        gameController g = startOffline(0, 1, 2, 3, 4);
        play(0);
        byte[] state = UR.CrH.serializeState();
        // Each 255 closes a card list: the hand 1, 2, 3, 4 forms one list and the played card 0
        // another.
        Assert.Equal(new byte[] { 20, 20, 0, 1, 1, 2, 3, 4, 255, 255, 0, 255, 255 }, state);
        next(1);
        play(0);
        Assert.NotEqual(state, UR.CrH.serializeState());
        // Unpacking the earlier bytes rolls the board back to them, so packing again gives the
        // same bytes.
        UR.CrH.deserializeState(state);
        Assert.Equal(state, UR.CrH.serializeState());
        System.IO.TextWriter before = System.Console.Out;
        System.IO.StringWriter log = new System.IO.StringWriter();
        // Console.Out is captured to count the refusal messages and restored afterwards; each
        // malformed state prints one and leaves the board as it was.
        System.Console.SetOut(log);
        UR.CrH.deserializeState(new byte[] { 9, 9, 9, 9, 77, 255, 255, 255, 255 });
        UR.CrH.deserializeState(new byte[] { 9, 9, 9, 9, 1, 255, 2, 3 });
        System.Console.SetOut(before);
        Assert.Equal(2, log.ToString().Split("Received state is malformed").Length - 1);
        Assert.Equal(state, UR.CrH.serializeState());
        // A list sent empty empties the local one.
        byte[] empty = new byte[] { 20, 20, 0, 1, 255, 255, 255, 255 };
        UR.CrH.deserializeState(empty);
        Assert.Equal(empty, UR.CrH.serializeState());
    }

    [Fact]
    public void SceneDressingFollowsTheFactionTheMouseTheHeldCardAndTheMana()
    {
        // Set before startOffline so the faction is in place when the scene loads.
        UR.chosenFaction = new[] { -1, 3 };
        startOffline(0);
        Assert.Equal("nightwalkersField", obj("Field").GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("nightwalkersMusic", UR.SH.audioLoop.clip.name);
        Engine.SetMousePosition(new Vector2(1440, 270));
        GameHost.Frame();
        // With the mouse moved from 960, 540, Sky shifts 0.125 on each axis and Waves four times
        // as far.
        Assert.Equal((0.125f, -0.125f), (obj("Sky").transform.position.x, obj("Sky").transform.position.y));
        Assert.Equal((0.5f, -0.5f), (obj("Waves").transform.position.x, obj("Waves").transform.position.y));
        Light2D light = obj("PlayerField").GetComponent<Light2D>();
        // WorldToScreenPoint puts the pointer on the first hand slot, and one frame with the
        // button down picks the card up; the field light shows while it is held and goes off once
        // the drag drops it.
        Engine.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(-12.5f, -15, 0)));
        Engine.SetMouseButton(true);
        GameHost.Frame();
        Assert.True(light.enabled);
        Assert.Equal(new[] { "manaFull" }, manaTokens());
        string log = Play.Do("drag -12.5 -15 0 -6", "wait 1");
        Assert.False(light.enabled);
        Assert.Equal(new[] { "manaEmpty" }, manaTokens());
        Assert.Contains("[sound] manaCreateSound", log);
    }
}
