/*
 * Runs this game against a separate server process and, where two players are needed, a second
 * client process. It checks the connection test, queue naming and leaving, pairing and turn order,
 * mirrored play, cheat calls and game end, a dropped opponent and a server kick. Each test that
 * starts a server holds it in a using block, so the process is killed before the next test begins.
 * Tests that replace the player's deck put the boot deck back afterward. The last two tests need
 * no server: one feeds hand-built frames into messageRecieved, and the other steps the scene-state
 * methods directly.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class OnlineTests
{
    [Fact]
    public void ConnectionTestPrintsTheServersAnswerOrTheError()
    {
        using (Online.Server(out int port))
        {
            Play.Scene("queueScene");
            Assert.Contains("Game server stand-in: 0 player(s) waiting", Play.DoUntil("waiting", "press Test connection"));
            Assert.Contains("Game server stand-in: 0 player(s) waiting", Play.DoUntil("waiting", "press Test connection"));
        }
        // Outside the using block the server process has been killed, so the same button now
        // prints the error text.
        Assert.Contains("Connection Failed, Server Error:", Play.DoUntil("Server Error", "press Test connection"));
    }

    [Fact]
    public void MatchmakingNamesTheQueueLeavesItAndPairsTwoClientsIntoTheGame()
    {
        using (Proc server = Online.Server(out int port))
        {
            Play.Scene("queueScene");
            // The show output is appended so the panel list can be searched along with the queue
            // message.
            Assert.Contains("QueuePanel", Play.DoUntil("Waiting for session", "type Name ab", "press Play online") + Play.Do("show"));
            // The typed name ab ends up as the user ab0000. With an empty name, a RandomUser name
            // followed by digits is used instead.
            Assert.Equal("ab0000", UR.user);
            Play.Do("press Leave queue");
            // Waiting on the server's own output confirms that the leave reached the server, not
            // just the local panel.
            server.WaitFor("ab0000 left the queue");
            Play.DoUntil("Waiting for session", "type Name", "press Play online");
            Assert.Matches(new Regex("^RandomUser[0-9]+$"), UR.user);
            Play.Do("press Leave queue");
            // Pair joins this client after the opponent, giving this side priority 0 and the first
            // turn, which the two turn trackers check.
            using (Proc opponent = Online.Pair(port))
            {
                Assert.Contains("paired bob0000 with alice", server.Output);
                opponent.WaitFor("TurnTracker \"ENEMY TURN\"");
                Assert.Contains("TurnTracker \"PLAYER TURN\"", Play.Do("show"));
            }
        }
    }

    [Fact]
    public void OnlineGameMirrorsCardsPhasesAttacksAndTheHiddenDraw()
    {
        using (Online.Server(out int port))
        {
            // Forty copies of id 30 make every draw predictable, so the hand check below can
            // expect five 30s.
            UR.CH.playerDeck = Enumerable.Repeat(30, 40).ToArray();
            using Proc opponent = Online.Pair(port);
            gameController game = Play.Find<gameController>();
            Assert.Equal(0, UR.playerPriority);
            Assert.True(game.tController.playerTurn);
            // Drags from (-12.5, -15) to (0, -6). The opponent's show output must then list that
            // card with its stats at (-10, 6).
            Play.Do("drag -12.5 -15 0 -6");
            opponent.Send("wait 1", "show");
            opponent.WaitFor("field card \"Vampire Bat\" atk 1, hp 1 lifeLeech intangible at (-10, 6)");
            Play.Do("press NEXT PHASE");
            // This side ends its turn with one press. The opponent presses three phases to hand
            // the turn back, and the next line waits for this player's turn to return.
            opponent.Send("wait 1", "press NEXT PHASE", "press NEXT PHASE", "press NEXT PHASE");
            Play.Until(() => game.tController.playerTurn);
            Assert.Equal(Enumerable.Repeat(30, 5), game.getHandList(true).Select(c => c.GetComponent<CardHand>().cGenRef.cId));
            // After one phase change, a drag from the placed card toward the opponent's side
            // attacks it. A life of 19 on the opponent's screen shows the hit landed.
            Play.Do("press NEXT PHASE", "drag -10 -6 30 8");
            opponent.Send("wait 2", "show");
            opponent.WaitFor("Life \"19\"");
        }
        UR.CH.playerDeck = Play.BootDeck.ToArray();
    }

    [Fact]
    public void CheatsAreCalledInThreeSecondsAndNineMarksEndBothGamesThenASecondMatchFollows()
    {
        using (Online.Server(out int port))
        {
            using (Proc opponent = Online.Pair(port))
            {
                Play.Do("press CheatDraw");
                Play.Until(() => Engine.Objects.Any(g => g.name == "PlayerMark(Clone)"), 6);
                opponent.Send("press CheatDraw");
                // getHandList(false) is the opponent's hand as seen here, so a count of six shows
                // the opponent's cheat draw arrived.
                Play.Until(() => Play.Find<gameController>().getHandList(false).Count == 6);
                Assert.Contains("CALLED", Play.Do("press CallCheat"));
                // The opponent's calls are spaced 0.8 s apart so each is handled separately. The
                // loop below allows up to 20 s for YOU WIN.
                for (int i = 0; i < 7; i++) opponent.Send("press CallCheat", "wait 0.8");
                Play.Until(() => Play.Do("show").Contains("YOU WIN"), 20);
                Assert.Contains("YOU WIN", Play.Do("show"));
                opponent.Send("wait 1", "show");
                opponent.WaitFor("YOU LOSE");
                // Both clients return to the menu and queue again. Reaching the game scene once
                // more shows a second match can be paired on the same server.
                opponent.Send("press Menu", "wait 0.5", "press Play online");
                opponent.WaitFor("Waiting for session");
                Play.Do("press Menu", "wait 0.5", "press Play online");
                Play.Until(() => SceneManager.GetActiveScene().name == "gameSceneDorvedor");
            }
        }
    }

    [Fact]
    public void ClosingOneClientShowsLostConnectionAndAServerKickQuits()
    {
        using (Proc server = Online.Server(out int port))
        {
            // Disposing the opponent right after it is told to quit kills its process. This client
            // must then show an active LostConnection object within ten seconds.
            using (Proc opponent = Online.Pair(port)) opponent.Send("quit");
            Play.Until(() => Engine.Objects.Any(g => g.name == "LostConnection" && g.activeInHierarchy), 10);
            Play.Scene("queueScene");
            // With id 40 as the first deck entry, queueing leads to SERVER FORCE QUIT and a quit
            // request. Valid card ids run only from 0 to 39.
            UR.CH.playerDeck[0] = 40;
            Assert.Contains("SERVER FORCE QUIT", Play.DoUntil("FORCE QUIT", "press Play online"));
            Assert.True(Engine.QuitRequested);
            Play.ClearQuit();
            UR.CH.playerDeck = Play.BootDeck.ToArray();
        }
    }

    /// <summary>
    /// Builds a message from a 4-byte length, the action id, a zero 4-byte word and then the
    /// payload, using BitConverter's host byte order. The length counts the payload plus 8, so it
    /// excludes the length field itself. For example, frame(3, 0) is the ints 9, 3 and 0 followed
    /// by one 0 byte.
    /// </summary>
    static byte[] frame(uint action, params byte[] payload)
    {
        return BitConverter.GetBytes(payload.Length + 8).Concat(BitConverter.GetBytes(action)).Concat(BitConverter.GetBytes(0u)).Concat(payload).ToArray();
    }

    [Fact]
    public void MessagesOfTheWrongLengthOrWithUnknownCardsAreRefusedAndATurnEndDrawsTheCardItsKeyHides()
    {
        Play.Scene("queueScene");
        Play.Do("press Offline", "wait 0.5");
        gameController game = Play.Find<gameController>();
        string log = Play.Capture(_ => {
            // Four of these frames have a payload length their action does not accept: action 2
            // with four bytes, and actions 3, 5 and 9. Two name card 99, one to play it and one to
            // resurrect it, and action 77 is unknown. The asserts below count each kind.
            foreach (byte[] msg in new[] { frame(2, 1, 0, 1, 0), frame(3, 0), frame(5), frame(9), frame(2, 99, 0, 1, 0, 0), frame(11, 99, 0), frame(77) })
                game.messageRecieved(msg);
        });
        Assert.Equal(4, log.Split("RECIEVED INVALID ACTION LENGTH").Length - 1);
        Assert.Contains("RECIEVED INVALID CARD USE", log);
        Assert.Contains("RECIEVED INVALID CARD RESURRECTION", log);
        Assert.Contains("RECIEVED INVALID ACTION ID", log);
        // None of the refused frames changed the board. The opponent's hand stays at its starting
        // five and both fields stay empty.
        Assert.Equal((5, 0, 0), (game.getHandList(false).Count, game.getFieldList(false).Count, game.getFieldList(true).Count));
        UR.CrH.hdb[1] = 0x3C;
        // The payload is 7 XORed with the 0x3C just stored in hdb[1], so undoing it with that byte
        // gives card id 7. That card must be the last one in this player's hand.
        game.messageRecieved(frame(5, 0x3C ^ 7));
        Assert.Equal(7, game.getHandList(true).Last.Value.GetComponent<CardHand>().cGenRef.cId);
    }

    [Fact]
    public void SceneStatesMoveOnlyAsTheMatrixAllows()
    {
        Play.Scene("queueScene");
        UR.sState = UR.SceneState.Base;
        UR.inSession();
        UR.inQueue();
        Assert.Equal(UR.SceneState.Queue, UR.sState);
        UR.inSession();
        UR.inNegotiation();
        Assert.Equal(UR.SceneState.Negotiation, UR.sState);
        Assert.Contains("NegotiationPanel", Play.Do("show"));
        UR.inQueue();
        // From the state left after inQueue, inBase(false) returns to Base and shows the start
        // panel.
        UR.inBase(false);
        Assert.Equal(UR.SceneState.Base, UR.sState);
        Assert.Contains("StartPanel", Play.Do("show"));
        // From Session, neither inQueue nor inNegotiation moves the state, and the scene does not
        // change.
        UR.sState = UR.SceneState.Session;
        UR.inQueue();
        UR.inNegotiation();
        Assert.Equal(UR.SceneState.Session, UR.sState);
        Assert.Equal("queueScene", SceneManager.GetActiveScene().name);
    }
}
