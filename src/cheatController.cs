/*
 * Runs the cheat side of a match: three player cheats (draw a card, gain life, gain mana), a call
 * button aimed at the opponent, and a tally of marks for each side. A cheat works only below its
 * limit, reports through UR.WrH.pushOutgoingMsg and locks its button for three seconds, while
 * Update recomputes the button states every frame from the limits and cooldown flags. cheatTimer
 * opens a three-second window in which callCheatBtn scores for the player, and if the window
 * closes unanswered the enemy scores. Nine marks for either side end the match and load
 * gameOverScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class cheatController : MonoBehaviour
{
    /// <summary>
    /// Amounts per use: hpGain goes to modifyLife, and manaGain is passed negated to spendMana.
    /// </summary>
    [HideInInspector]
    public int hpGain = 1;
    [HideInInspector]
    public int manaGain = 10;

    private gameController gController;

    [SerializeField]
    private Button btnDraw;
    [SerializeField]
    private Button btnHP;
    [SerializeField]
    private Button btnMana;
    [SerializeField]
    private Button btnCall;

    [SerializeField]
    private GameObject MarkPlayerObj;
    [SerializeField]
    private GameObject MarkEnemyObj;
    [SerializeField]
    private GameObject winMarkPlayer;
    [SerializeField]
    private GameObject winMarkEnemy;

    /// <summary>
    /// Non-null exactly while the detection window runs, that is, while a call would succeed. It is
    /// cleared when the window expires or when a call succeeds.
    /// </summary>
    private Coroutine cheatDetectTimer = null;

    // Set while a cheat's 3-second cooldown runs.
    private bool drawCooling, hpCooling, manaCooling;

    [SerializeField]
    private int playerMarks = 0;
    [SerializeField]
    private int enemyMarks = 0;

    /// <summary>
    /// X positions for the mark objects. Indexes 0–8 hold the player marks, from the far left
    /// toward the centre, and 9–17 hold the enemy marks, from the far right toward the centre; the
    /// first enemy mark goes to posArr[9] = 10.655.
    /// </summary>
    float[] posArr = new float[] { -10.40f, -9.30f, -8.15f, -7.035f, -5.90f, -4.79f, -3.65f, -2.535f, -1.40f, 10.655f, 9.555f, 8.405f, 7.29f, 6.155f, 5.045f, 3.905f, 2.79f, 1.655f };

    private void Awake()
    {
        // gameController must sit on the same GameObject, because every cheat and Update read it.
        gController = GetComponent<gameController>();
    }

    public void cheatDraw()
    {
        // The limit is checked again here because Update only greys the button. The draw takes the
        // id at playerDeck[drawnCard] and then advances drawnCard.
        if(gController.getHandList(true).Count < gameController.MAX_HAND_CARDS)
        {
            UR.SH.changePhaseTurnSoud();
            btnDraw.interactable = false;
            drawCooling = true;
            gController.drawCard(UR.CH.playerDeck[gController.drawnCard], true);
            gController.drawnCard++;
            // Sent as message kind 6 with one zero byte; cheatHp and cheatMana send kinds 7 and 8
            // the same way.
            UR.WrH.pushOutgoingMsg(6u, 0u, new byte[1],0);
            StartCoroutine(cooldownDraw());
        }
    }

    public void cheatHp()
    {
        if (gController.lifePlayer < gameController.STARTING_LIFE)
        {
            UR.SH.changePhaseTurnSoud();
            btnHP.interactable = false;
            hpCooling = true;
            gController.modifyLife(true, hpGain);
            UR.WrH.pushOutgoingMsg(7u, 0u, new byte[1],0);
            StartCoroutine(cooldownHP());
        }
    }

    public void cheatMana()
    {
        if (gController.manaPlayer < gController.maxManaPlayer)
        {
            UR.SH.changePhaseTurnSoud();
            btnMana.interactable = false;
            manaCooling = true;
            gController.spendMana(true, -manaGain);
            UR.WrH.pushOutgoingMsg(8u, 0u, new byte[1],0);
            StartCoroutine(cooldownMana());
        }
    }

    IEnumerator cooldownDraw()
    {
        yield return new WaitForSeconds(3f);
        drawCooling = false;
        btnDraw.interactable = true;

    }

    IEnumerator cooldownHP()
    {
        yield return new WaitForSeconds(3f);
        hpCooling = false;
        btnHP.interactable = true;

    }

    IEnumerator cooldownMana()
    {
        yield return new WaitForSeconds(3f);
        manaCooling = false;
        btnMana.interactable = true;

    }

    /// <summary>
    /// This cooldown only re-enables the button. Unlike the cheat cooldowns it sets no flag, and
    /// Update never touches btnCall.
    /// </summary>
    IEnumerator cooldownCall()
    {
        yield return new WaitForSeconds(0.75f);
        btnCall.interactable = true;

    }

    public void callCheatBtn()
    {
        // The call button is locked for 0.75 s on every press, whether the call is right or wrong.
        btnCall.interactable = false;
        StartCoroutine(cooldownCall());

        // A call succeeds only while cheatDetectTimer runs. Stopping and clearing it here keeps
        // cheatTimerCor from also scoring for the enemy.
        if (cheatDetectTimer != null)
        {
            UR.SH.changePhaseTurnSoud();
            UR.debug("CALLED");
            StopCoroutine(cheatDetectTimer);
            cheatDetectTimer = null;
            changeMarks(true);

            if(gController.getFieldList(false).Count != 0)
            {
                // Every enemy field card loses 99 cHp; the list is walked node by node over Count
                // nodes, and checkDeath then runs for both sides.
                LinkedListNode<GameObject> node = gController.getFieldList(false).First;
                node.Value.GetComponent<CardField>().cHp -= 99;
                for (int i = 1; i < gController.getFieldList(false).Count; i++)
                {
                    node = node.Next;
                    node.Value.GetComponent<CardField>().cHp -= 99;
                }
                gController.checkDeath(true);
                gController.checkDeath(false);
            }
            
            // Both outcomes are sent as message kind 9: payload byte 1 means a correct call and 0
            // a false one.
            UR.WrH.pushOutgoingMsg(9u, 0u, new byte[1] { 1 },0);
        }
        else
        {
            UR.debug("FALSE CALL");
            changeMarks(false);
            UR.WrH.pushOutgoingMsg(9u, 0u, new byte[1] { 0 },0);
        }
    }

    /// <summary>
    /// Reached only when the detection window expires unanswered. It gives the enemy a mark and
    /// sends message kind 10.
    /// </summary>
    void cheatSuccessEnemy()
    {
        changeMarks(false);
        UR.WrH.pushOutgoingMsg(10u, 0u, new byte[1],0);
    }

    public void cheatSuccessPlayer()
    {
        changeMarks(true);
    }

    public void cheatTimer()
    {
        // A second call while a window runs restarts it, so the three seconds count from the
        // latest call.
        if(cheatDetectTimer != null)
        {
            StopCoroutine(cheatDetectTimer);
        }
        cheatDetectTimer = StartCoroutine(cheatTimerCor());
    }

    IEnumerator cheatTimerCor()
    {
        yield return new WaitForSeconds(3f);
        // The handle is cleared before scoring, so any later callCheatBtn counts as a false call.
        cheatDetectTimer = null;
        cheatSuccessEnemy();
    }

    public void changeMarks( bool player)
    {
        if (player)
        {
            playerMarks++;
            // The mark index is the new count minus one, so the third player mark goes to
            // posArr[2] = -8.15. The ninth mark starts the end of the match.
            Instantiate(MarkPlayerObj, new Vector3(posArr[playerMarks - 1], 0.065f, 0), Quaternion.identity, transform);
            if (playerMarks >= 9)
            {
                StartCoroutine(markGameEndCor(true));
            }
        }
        else
        {
            UR.SH.playCrabSound();
            enemyMarks++;
            // Enemy marks use the upper half of posArr: the second enemy mark goes to posArr[8 +
            // 2] = 9.555.
            Instantiate(MarkEnemyObj, new Vector3(posArr[8 + enemyMarks], 0.065f, 0), Quaternion.identity, transform);
            if (enemyMarks >= 9)
            {
                StartCoroutine(markGameEndCor(false));
            }
        }
    }

    IEnumerator markGameEndCor(bool player)
    {
        if (player)
        {
            winMarkPlayer.SetActive(true);
        }
        else
        {
            winMarkEnemy.SetActive(true);
        }
        // The win marker stays visible for 1.5 s before the scene changes.
        yield return new WaitForSeconds(1.5f);
        if (player)
        {
            // For both outcomes GameState is set and the connection closed before gameOverScene
            // loads.
            gameOverController.GameState = gameOverController.GameOverState.Win;
            UR.WrH.disconnectWebRTC();
            UR.inBase(true);
            GetComponent<changeScene>().changeSceneTo("gameOverScene");
        }
        else
        {
            gameOverController.GameState = gameOverController.GameOverState.Lose;
            UR.WrH.disconnectWebRTC();
            UR.inBase(true);
            GetComponent<changeScene>().changeSceneTo("gameOverScene");
        }
    }

    /// <summary>
    /// Button states are set again each frame from the limits; a cheat's button stays off during
    /// its 3-second cooldown.
    /// </summary>
    private void Update()
    {
        if (gController.getHandList(true).Count >= gameController.MAX_HAND_CARDS)
        {
            btnDraw.interactable = false;
        }
        else
        {
            btnDraw.interactable = !drawCooling;
        }


        if (gController.lifePlayer >= gameController.STARTING_LIFE)
        {
            btnHP.interactable = false;
        }
        else
        {
            btnHP.interactable = !hpCooling;
        }

        if (gController.manaPlayer >= gController.maxManaPlayer)
        {
            btnMana.interactable = false;
        }
        else
        {
            btnMana.interactable = !manaCooling;
        }
    }


}
