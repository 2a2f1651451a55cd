/*
 * Runs the turn and phase flow of a match on the object that also carries gameController. Each
 * turn cycles through Main1, Combat and Main2. The local player advances the cycle with the phase
 * button, while enemyNextPhase and enemyEndTurn apply the other side's moves as they arrive.
 * Outside offline tests, each local step also sends a message through UR.WrH, and ending a turn
 * sends a key byte from UR.CrH; enemyEndTurn unmasks the byte it receives to find its drawn card.
 * Field cards are reset at turn boundaries, and a phase indicator glides in FixedUpdate toward
 * whichever icon setUIIcon last selected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(gameController))]
public class turnController : MonoBehaviour
{

    [Header("Phase UI")]
    [SerializeField]
    private Button phaseTurnBtn;
    [SerializeField]
    TextMeshProUGUI phaseTurnBtnText;
    [SerializeField]
    TextMeshProUGUI turnTracker;
    /// <summary>
    /// Shared turn count, whose parity against UR.playerPriority decides who moves when the scene
    /// starts.
    /// </summary>
    public int gameTurn;
    public bool playerTurn;
    [Header("Indicator")]
    [SerializeField]
    Transform indicator;
    [SerializeField]
    List<Transform> phaseIcons;
    /// <summary>
    /// Index into phaseIcons that FixedUpdate moves the indicator toward.
    /// </summary>
    int selIcon = 3;
    Coroutine indocatorTrackerCor;
    float indicatorSpeed = 0.5f;
    /// <summary>
    /// Starts at Main2, so a first press by the starting side runs the end-of-turn branch.
    /// </summary>
    public SubTurn subTurn = SubTurn.Main2;

    gameController gController;

    public enum SubTurn {
        Main1, 
        Combat,
        Main2
    }

    void Awake() {
        gController = GetComponent<gameController>();
    }

    void Start()
    {
        // With gameTurn 0 and priority 0, 0 % 2 equals 0 and the local player moves first;
        // priority 1 gives the first turn to the enemy.
        playerTurn = (gameTurn%2) == UR.playerPriority;
        phaseTurnBtn.onClick.AddListener(playerNextPhaseTurn);
        phaseTurnBtn.interactable = playerTurn;
        phaseTurnBtnText.text = playerTurn ? "NEXT PHASE" : "-----";
        turnTracker.text = playerTurn ? "PLAYER TURN" : "ENEMY TURN";
        //Increase mana at this point in the turn
        gController.increaseMana(playerTurn);
    }

    public void playerNextPhaseTurn() {
        // Presses are ignored while it is the enemy's turn.
        if(playerTurn) {
            UR.SH.changePhaseTurnSoud();
            // The icon is chosen from the phase being left, before subTurn advances.
            iconUI_change(subTurn);
            switch(subTurn) {
                case SubTurn.Main1:
                    if(!gController.offlineTest) {
                        //Combat Phase request
                        UR.WrH.pushOutgoingMsg(4);
                    }
                    // Before combat, both fields' counter attack values are refilled from attack,
                    // and player field cards are snapped to their targets.
                    resetCounterAttck(true);
                    resetCounterAttck(false);
                    prepForCombat();
                    subTurn = SubTurn.Combat;
                    break;
                case SubTurn.Combat: 
                    if(!gController.offlineTest) {
                        //Combat Phase End
                        UR.WrH.pushOutgoingMsg(4);
                    }
                    subTurn = SubTurn.Main2;
                    break;
                case SubTurn.Main2:
                    if(!gController.offlineTest) {
                        //Turn End and next Turn start event with a card drawn
                        UR.WrH.pushOutgoingMsg(5, 0, new byte[] {
                            UR.CrH.getHDB_key(gameTurn)
                        });
                        // The key byte sent above belongs to the turn before this increment.
                        gameTurn++;
                        gController.increaseMana(false);
                        gController.drawEnemyCard(1, true);
                        turnTracker.text = "ENEMY TURN";
                        playerTurn = false;
                        phaseTurnBtn.interactable = false;
                        phaseTurnBtnText.text = "-----";
                    } else {
                        // Adding two keeps the parity, so in an offline test the turn stays with
                        // the player and the enemy's turn is skipped.
                        gameTurn += 2;
                        gController.increaseMana(true);
                        gController.playerDrawBtnEmulation();
                        turnTracker.text = "PLAYER TURN";
                    }
                    //Common Turn start/end stuff
                    resetAttackTurn();
                    // Counter attacks are reset on both fields, after the player field's attack
                    // flags were reset just before.
                    resetCounterAttck(true);
                    resetCounterAttck(false);
                    adjustAllVisuals(true);
                    adjustAllVisuals(false);
                    // Effects run in this order: the player's turn-end effects, then subTurn set
                    // to Main1, then the enemy's turn-start effects. Offline, the enemy's turn-end
                    // and the player's turn-start effects follow at once.
                    gController.eController.checkEffect(true, effectActivation.Activation.OnTurnEnd);
                    subTurn = SubTurn.Main1;
                    gController.eController.checkEffect(false, effectActivation.Activation.OnTurnStart);
                    if(gController.offlineTest) {
                        gController.eController.checkEffect(false, effectActivation.Activation.OnTurnEnd);
                        gController.eController.checkEffect(true, effectActivation.Activation.OnTurnStart);
                    }
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Applies the other side's turn end. After gameTurn advances, the player gains mana and draws
    /// the card found by unmasking drawKey with the hdb byte at the new turn, then gets the button
    /// back and enters Main1.
    /// </summary>
    public void enemyEndTurn(byte drawKey) {
        UR.SH.changePhaseTurnSoud();
        gameTurn++;
        gController.increaseMana(true);
        gController.drawCard(UR.CrH.decryptCard(gameTurn, drawKey), true);
        turnTracker.text = "PLAYER TURN";
        playerTurn = true;
        phaseTurnBtn.interactable = true;
        phaseTurnBtnText.text = "NEXT PHASE";
        // The icon follows the phase being left, as in the local flow.
        iconUI_change(subTurn);
        subTurn = SubTurn.Main1;
        gController.eController.checkEffect(false, effectActivation.Activation.OnTurnEnd);
        gController.eController.checkEffect(true, effectActivation.Activation.OnTurnStart);
    }

    public void enemyNextPhase() {
        UR.SH.changePhaseTurnSoud();
        iconUI_change(subTurn);
        // Advances by one modulo three, so Main2 (2) wraps to Main1 (0).
        subTurn = (SubTurn) (((int)subTurn+1)%3);
        adjustAllVisuals(true);
        adjustAllVisuals(false);
    }

    void resetAttackTurn() {
        // An empty list returns early because First would be null.
        if(gController.getFieldList(true).Count == 0)
            return;
        LinkedListNode<GameObject> seeker = gController.getFieldList(true).First;
        seeker.Value.GetComponent<CardField>().canAttack_turn = true;
        // Walks the linked list from First for Count-1 Next steps, so each node is visited once.
        for(int i = 1; i < (gController.getFieldList(true)).Count; i++) {
            seeker = seeker.Next;
            seeker.Value.GetComponent<CardField>().canAttack_turn = true;
        }
    }

    void resetCounterAttck(bool playerField) {
        if(gController.getFieldList(playerField).Count == 0)
            return;
        LinkedListNode<GameObject> seeker = gController.getFieldList(playerField).First;
        CardField pseudoSeeker = seeker.Value.GetComponent<CardField>();
        // Counter attack is refilled from the card's current attack.
        pseudoSeeker.cCounterAttck = pseudoSeeker.cAtck;
        for(int i = 1; i < (gController.getFieldList(playerField)).Count; i++) {
            seeker = seeker.Next;
            pseudoSeeker = seeker.Value.GetComponent<CardField>();
            pseudoSeeker.cCounterAttck = pseudoSeeker.cAtck;
        }
    }

    void adjustAllVisuals(bool playerField) {
        if(gController.getFieldList(playerField).Count == 0)
            return;
        LinkedListNode<GameObject> seeker = gController.getFieldList(playerField).First;
        seeker.Value.GetComponent<CardField>().adjustVisuals();
        for(int i = 1; i < (gController.getFieldList(playerField)).Count; i++) {
            seeker = seeker.Next;
            seeker.Value.GetComponent<CardField>().adjustVisuals();
        }
    }

    /// <summary>
    /// Snaps each player field card to its currentTarget, at z 0.
    /// </summary>
    void prepForCombat() {
        if(gController.getFieldList(true).Count == 0)
            return;
        LinkedListNode<GameObject> seeker = gController.getFieldList(true).First;
        seeker.Value.transform.position = seeker.Value.GetComponent<CardField>().currentTarget;
        for(int i = 1; i < (gController.getFieldList(true)).Count; i++) {
            seeker = seeker.Next;
            seeker.Value.transform.position = seeker.Value.GetComponent<CardField>().currentTarget;
        }
    }

    void setUIIcon(int newIcon) {

        // Speed is a quarter of the vertical gap, so FixedUpdate closes it in about three steps. A
        // gap of 8 gives speed 2: the indicator moves to 6 left, then 4 left, and since 4 is not
        // above 2 × 2 it snaps.
        float dif = phaseIcons[newIcon].transform.position.y - indicator.transform.position.y;
        indicatorSpeed = (Mathf.Abs(dif))/4.0f;

        selIcon = newIcon;
        // Only the selected icon is white; all the others are grey.
        for(int i = 0; i < phaseIcons.Count; ++i) {
            if(i == selIcon) {
                phaseIcons[i].GetComponent<SpriteRenderer>().color = Color.white;
            } else {
                phaseIcons[i].GetComponent<SpriteRenderer>().color = Color.grey;
            }
        }
    }

    void FixedUpdate() {
        float finalPosY = phaseIcons[selIcon].transform.position.y;
        float diff = finalPosY - indicator.transform.position.y;
        // Farther than twice the speed, the indicator moves one speed step toward the icon's y;
        // closer, it snaps to it. x and z are kept either way.
        if(Mathf.Abs(diff) > 2 * indicatorSpeed) {
            //Chase movement
            indicator.transform.position = new Vector3(indicator.transform.position.x, 
            indicator.transform.position.y + (Mathf.Sign(diff) * indicatorSpeed), 
            indicator.transform.position.z);
        } else {
            //Snap movement
            indicator.transform.position = new Vector3(indicator.transform.position.x, 
            finalPosY, 
            indicator.transform.position.z);
        }
    }

    void iconUI_change(SubTurn st) {
        switch(st) {
            case SubTurn.Main1: 
                // Any pending delayed icon change is stopped first, so it cannot override the new
                // selection later.
                if(indocatorTrackerCor != null) {
                    StopCoroutine(indocatorTrackerCor);
                }
                setUIIcon(2);
                break;
            case SubTurn.Combat: 
                if(indocatorTrackerCor != null) {
                    StopCoroutine(indocatorTrackerCor);
                }
                setUIIcon(3);
                break;
            case SubTurn.Main2: 
                if(indocatorTrackerCor != null) {
                    StopCoroutine(indocatorTrackerCor);
                }
                setUIIcon(0);
                // Leaving Main2 shows icon 0, then icon 1 after 0.4 seconds unless another change
                // stops the coroutine first.
                indocatorTrackerCor = StartCoroutine(delayerUISet(0.4f, 1));                
                break;
            default:
                break;
        }
    }

    IEnumerator delayerUISet(float delay, int nextIcon = 1) {
        yield return new WaitForSeconds(delay);
        setUIIcon(nextIcon);
    }

}
