/*
 * Resolves card effects in a card battle. activateCardEffect gathers a card's effectActivation
 * components for one activation moment and sends each, by the runtime type of its effect, to a
 * handler. The handlers change attack, health, life, coins, scrap, hand, aegis, focus or cemetery
 * state through gameController. checkEffect runs this for every card on one side's field, while
 * instantEffectActivation and delayedEffectActivation run it for one card, the latter after the
 * effect's delay. While the player holds a card, updateHoldTargets builds the candidate targets,
 * and FixedUpdate keeps definiteTarget, nearestTeam and nearestPos on the candidate nearest the
 * held card and draws the aiming arrow. On the enemy's turn the handlers rebuild the target from
 * nearestTeam_Enemy and nearestPos_Enemy, and in offline tests an enemy card picks a default
 * target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class effectController : MonoBehaviour {

    //Accessable reference objects

    private gameController gController;



    /// <summary>
    /// Aiming arrow, shown only while a held card has candidates; its active state also gates the
    /// nearest-target search in FixedUpdate.
    /// </summary>
    [SerializeField] private GameObject handArrowBody;

    /// <summary>
    /// True when the nearest candidate under the player's aim is on the player's side; written each
    /// FixedUpdate while the arrow is shown.
    /// </summary>
    [HideInInspector] public bool nearestTeam = true;
    /// <summary>
    /// Side and position used instead of the local aim when an effect resolves outside the player's
    /// turn; this class only reads them.
    /// </summary>
    [HideInInspector] public bool nearestTeam_Enemy = true;

    /// <summary>
    /// Resurrected hand copies are spawned here before they move to their grid slot.
    /// </summary>
    [SerializeField] private Transform cemeteryPlayerSpawnPos;
    /// <summary>
    /// Top-left origin of the grid that resurrected copies are laid out on.
    /// </summary>
    [SerializeField] private Transform cemeteryMovePos;
    [SerializeField] private Transform cemeteryEnemySpawnPos;

    /// <summary>
    /// Hand copies created by a resurrection; this class only adds to it.
    /// </summary>
    [HideInInspector] public List<GameObject> cemeterySelection; //resurrection

    //Internal references

    private LinkedList<GameObject> holdTargets;

    /// <summary>
    /// Target the next targeted effect hits: set from the player's aim in FixedUpdate, cleared when
    /// a card is picked up, and overwritten on the enemy-turn and offline paths. When null,
    /// targeted effects fizzle.
    /// </summary>
    private GameObject definiteTarget;


    /// <summary>
    /// Position of that candidate in its side's field list, or 255 for a face.
    /// </summary>
    [HideInInspector] public int nearestPos;
    [HideInInspector] public int nearestPos_Enemy;

    void Awake() {
        // Needs a gameController on the same GameObject; every handler reaches field, hand,
        // cemetery and resource state through it.
        gController = GetComponent<gameController>();      
    }

    /// <summary>
    /// Adds the effect's attack and health change to the chosen target or targets, then runs death
    /// checks for both sides. A pure damage effect is absorbed whole by aegis, which is then spent.
    /// Against a card whose general has a focus component, damage also caps both stats at their
    /// originals and ends focusing. Example: hp 6 with original 4, hit for -1, becomes 5 and is
    /// then capped to 4.
    /// </summary>
    private void activateAlterHP(effectActivation effect_params, CardGeneral cGen, CardField cF) { // THE TARGET OF FACE IS CONSIDERED PLAYER AND FIELD IS REDUNDANT

        alterHP ah = (alterHP)effect_params.effect; //sets the variable ah currently effect as alterHP
        int atkChange = ah.atckChange;
        int hpChange = ah.hpChange;

        // Only a pure loss of health counts as damage; any attack change, even alongside damage,
        // bypasses aegis and the focus cap.
        bool willDamage = hpChange < 0 && atkChange == 0;

        switch (effect_params.cardTarget) {
            // Self changes the acting field card directly, with no aegis or focus checks.
            case effectActivation.CardTarget.Self:
                cF.cAtck += atkChange;
                cF.cHp += hpChange;
                cF.adjustVisuals();
                break;
            case effectActivation.CardTarget.All:
                // All acts only when aimed at the enemy field, which is the field opposite the
                // card's owner; any other field target does nothing here.
                if (effect_params.fieldTarget == effectActivation.FieldTarget.Enemy) {
                    LinkedList<GameObject> finalTargets = gController.getFieldList(!cGen.cPlayer);

                    // An empty field returns early, which also skips the death checks at the end.
                    if (finalTargets.Count == 0) return;
                    // The first node is handled here and the rest by walking Next Count-1 times in
                    // the loop below; both bodies apply the same rules.
                    LinkedListNode<GameObject> tempNode = finalTargets.First;
                    CardField tempCard = tempNode.Value.GetComponent<CardField>();

                    if (willDamage && tempNode.Value.GetComponent<combatEffects>().aegis) {
                        tempNode.Value.GetComponent<combatEffects>().aegis = false;
                    } else {
                        tempCard.cAtck += atkChange;
                        tempCard.cHp += hpChange;

                        if (willDamage && tempCard.cGenRef.GetComponent<focus>() != null) {

                            tempCard.cHp = Math.Min(tempCard.cHp, tempCard.cHp_original);
                            tempCard.cAtck = Math.Min(tempCard.cAtck, tempCard.cAtck_original);

                            tempNode.Value.GetComponent<combatEffects>().focusing = false;
                        }
                    }

                    tempCard.adjustVisuals();



                    for (int i = 1; i < finalTargets.Count; i++) {
                        tempNode = tempNode.Next;
                        tempCard = tempNode.Value.GetComponent<CardField>();
                        if (willDamage && tempNode.Value.GetComponent<combatEffects>().aegis) {
                            tempNode.Value.GetComponent<combatEffects>().aegis = false;
                        }else {
                            tempCard.cAtck += atkChange;
                            tempCard.cHp += hpChange;

                            if (willDamage && tempCard.cGenRef.GetComponent<focus>() != null) {

                                tempCard.cHp = Math.Min(tempCard.cHp, tempCard.cHp_original);
                                tempCard.cAtck = Math.Min(tempCard.cAtck, tempCard.cAtck_original);

                                tempNode.Value.GetComponent<combatEffects>().focusing = false;
                            }
                        }
                        tempCard.adjustVisuals();

                    }
                }
                break;
            // Both nearest kinds share this path: the target is the aim taken while holding, or is
            // rebuilt below for enemy and offline plays.
            case effectActivation.CardTarget.NearestCreature:
            case effectActivation.CardTarget.NearestFace:
                // An offline enemy card picks its default target first; on the enemy's turn the
                // block below may then replace it with the recorded enemy aim.
                if(gController.offlineTest && cGen.cPlayer == false) {
                    definiteTarget = selectDefaultOfflineTarget(effect_params, cGen.GetComponent<customTargetting>()?.customTargetIds);
                }

                // Position 255 picks the face of the side that nearestTeam_Enemy names; any other
                // value indexes that side's field list.
                if (gController.tController.playerTurn == false) {
                    // Aiming at position 0 of the enemy side while the enemy field holds at most
                    // one card makes the effect fizzle, except for card id 18.
                    if(nearestTeam_Enemy == false && nearestPos_Enemy == 0 && gController.getFieldList(false).Count <= 1 && cGen.cId != 18) {
                        return;
                    }
                    definiteTarget = nearestPos_Enemy == 255 ? (nearestTeam_Enemy ? gController.facePos_Player : gController.facePos_Enemy).gameObject
                        : gController.findInList(gController.getFieldList(nearestTeam_Enemy), nearestPos_Enemy);
                    // Card id 14 fizzles when aimed at position 0 while the player field is empty;
                    // card id 11 proceeds only against targets with ids 12, 13, 14, 16 or 17.
                    if(cGen.cId == 14 && nearestPos_Enemy == 0 && gController.getFieldList(true).Count == 0) {
                        return;
                    }else if(cGen.cId == 11) {
                        int targetCid = definiteTarget.GetComponent<CardField>().cGenRef.cId;
                        if(targetCid != 12 && targetCid != 13 && targetCid != 14 && targetCid != 16 && targetCid != 17) {
                            return;
                        }
                    }
                }
                // No target means the effect fizzles, and the death checks are skipped.
                if (definiteTarget == null) return;

                // A face has no CardField, so the health change goes to that side's life and the
                // attack change is dropped. The side comes from the effect's field target, not
                // from which face was picked: Player and PlayerCustom mean the owner, anything
                // else the opponent. The early return skips the death checks.
                if (effect_params.cardTarget == effectActivation.CardTarget.NearestFace && definiteTarget.GetComponent<CardField>() == null) {
                    bool pTeam;

                    switch (effect_params.fieldTarget) {
                        default:
                            pTeam = !cGen.cPlayer;
                            break;
                        case effectActivation.FieldTarget.Player:
                        case effectActivation.FieldTarget.PlayerCustom:
                            pTeam = cGen.cPlayer;
                            break;
                    }

                    gController.modifyLife(pTeam, hpChange);
                    return;
                }
                CardField card = definiteTarget.GetComponent<CardField>();

                // Single-target form of the aegis and focus rules used for All.
                if (willDamage && definiteTarget.GetComponent<combatEffects>().aegis) {
                    definiteTarget.GetComponent<combatEffects>().aegis = false;
                } else {
                    card.cAtck += atkChange;
                    card.cHp += hpChange;

                    if (willDamage && card.cGenRef.GetComponent<focus>() != null) {
                        
                        card.cHp = Math.Min(card.cHp, card.cHp_original);
                        card.cAtck = Math.Min(card.cAtck, card.cAtck_original);

                        definiteTarget.GetComponent<combatEffects>().focusing = false;
                    }
                }
                card.adjustVisuals();

                break;
            case effectActivation.CardTarget.None:
                break;
            default:
                break;
        }

        // Both sides are checked because the target may have been on either.
        gController.checkDeath(true);
        gController.checkDeath(false);
    }

    /// <summary>
    /// Applies the life, coin and scrap changes together, to the owner for Player or to the
    /// opponent for Enemy; custom and None targets do nothing.
    /// </summary>
    private void activateAlterResources(effectActivation effect_params, CardGeneral cGen) {

        alterResources resources = (alterResources)effect_params.effect;
        int life = resources.lifeChange;
        int coins = resources.coinsChange;
        int scrap = resources.scrapChange;

        bool pTeam = cGen.cPlayer;

        switch (effect_params.fieldTarget) {
            case effectActivation.FieldTarget.Player:
                gController.modifyLife(pTeam, life);
                gController.modifyCoins(pTeam, coins);
                gController.modifyScrap(pTeam, scrap);
                break;
            case effectActivation.FieldTarget.Enemy:
                gController.modifyLife(!pTeam, life);
                gController.modifyCoins(!pTeam, coins);
                gController.modifyScrap(!pTeam, scrap);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Draws cardsDrawn cards by emulating the draw button of the side that should draw: Player and
    /// PlayerCustom draw for the owner, Enemy for the opponent.
    /// </summary>
    private void activateCardDraw(effectActivation effect_params, CardGeneral cGen) {

        cardDraw draw = (cardDraw)effect_params.effect;
        int count = draw.cardsDrawn;

        bool pTeam = cGen.cPlayer;

        switch (effect_params.fieldTarget) {
            case effectActivation.FieldTarget.Player:
            case effectActivation.FieldTarget.PlayerCustom:
                if (pTeam) {
                    for (int i = 0; i < count; i++) {
                        gController.playerDrawBtnEmulation();
                    }
                    // For a player-owned card, PlayerCustom also makes the newly drawn cards free
                    // when their id is in the card's custom list; this relies on new draws being
                    // the last count entries of the hand.
                    if(effect_params.fieldTarget == effectActivation.FieldTarget.PlayerCustom) {
                        customTargetting custom = cGen.GetComponent<customTargetting>();
                        var drawnCards = gController.getHandList(true).TakeLast(count).Where(drawnCard => custom.customTargetIds.Contains(drawnCard.GetComponent<CardHand>().cGenRef.cId)).ToArray();
                        foreach(GameObject card in drawnCards) {
                            card.GetComponent<CardHand>().changeCost(0);
                        }
                    }
                } else {
                    for (int i = 0; i < count; i++) {
                        gController.drawEnemyCardBtnEmulation();
                    }
                }
                break;
            case effectActivation.FieldTarget.Enemy:
                if (!pTeam) {
                    for (int i = 0; i < count; i++) {
                        gController.playerDrawBtnEmulation();
                    }
                } else {
                    for (int i = 0; i < count; i++) {
                        gController.drawEnemyCardBtnEmulation();
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Spends all of the owner's scrap and rebuilds the card's attack and health from it, both
    /// current and original. Example: 3 scrap at 2 attack and 1 health per scrap gives 6/3 and
    /// leaves 0 scrap, while 0 scrap gives 0/0. The owner's side is death-checked right after.
    /// </summary>
    private void activateConstructAssembly(effectActivation effect_params, CardField cF) {

        constructAssembly con = (constructAssembly)effect_params.effect;

        bool pTeam = cF.PlayerCard;

        int neutralScrap = pTeam ? gController.scrapPlayer : gController.scrapEnemy;


        // Scrap is removed first; the saved amount still drives the stats below.
        gController.modifyScrap(pTeam, -neutralScrap); 

        int newAtck = con.atckPerScrap * neutralScrap;
        int newHp = con.hpPerScrap * neutralScrap;

        cF.cAtck_original = newAtck;
        cF.cAtck = newAtck;

        cF.cHp_original = newHp;
        cF.cHp = newHp;

        cF.adjustVisuals();

        gController.checkDeath(pTeam);
    }

    /// <summary>
    /// Sets aegis on the acting card, on one targeted creature, or on every card on the acting
    /// card's own field, optionally filtered by custom ids.
    /// </summary>
    private void activateGrantAegis(effectActivation effect_params, CardGeneral cGen, CardField cF) {

        switch (effect_params.cardTarget) {
            case effectActivation.CardTarget.Self:
                cF.GetComponent<combatEffects>().aegis = true;
                break;
            case effectActivation.CardTarget.NearestCreature:
                if (gController.offlineTest && cGen.cPlayer == false) {
                    definiteTarget = selectDefaultOfflineTarget(effect_params, cGen.GetComponent<customTargetting>()?.customTargetIds);
                }
                if (gController.tController.playerTurn == false) {
                    definiteTarget = gController.findInList(gController.getFieldList(nearestTeam_Enemy), nearestPos_Enemy);
                }
                // As in alterHP, no target means the effect fizzles.
                if (definiteTarget == null) break;
                definiteTarget.GetComponent<combatEffects>().aegis = true;
                break;
            case effectActivation.CardTarget.All:

                // PlayerCustom keeps only own-field cards whose ids are in the effect's custom
                // list; any other field target covers the whole own field.
                if (effect_params.fieldTarget == effectActivation.FieldTarget.PlayerCustom) {
                    List<int> custom = effect_params.GetComponent<customTargetting>().customTargetIds;

                    var finalTargets = findCustomMathces(custom, gController.getFieldList(cF.PlayerCard));
                    foreach(GameObject target in finalTargets) {
                        target.GetComponent<combatEffects>().aegis = true;
                    }
                } else {
                    var finalTargets = gController.getFieldList(cF.PlayerCard);
                    foreach (GameObject target in finalTargets) {
                        target.GetComponent<combatEffects>().aegis = true;
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Only NearestCreature does anything: the target is taken off its field list, that field is
    /// re-laid out, and then the card is destroyed.
    /// </summary>
    private void activateDestroyMinion(effectActivation effect_params, CardGeneral cGen) {
        if (effect_params.cardTarget == effectActivation.CardTarget.NearestCreature) {
            if (gController.offlineTest && cGen.cPlayer == false) {
                definiteTarget = selectDefaultOfflineTarget(effect_params, cGen.GetComponent<customTargetting>()?.customTargetIds);
            }
            if (gController.tController.playerTurn == false) {
                definiteTarget = gController.findInList(gController.getFieldList(nearestTeam_Enemy), nearestPos_Enemy);
            }
            // No target means the effect fizzles.
            if (definiteTarget == null) return;
            CardField cF = definiteTarget.GetComponent<CardField>();

            gController.getFieldList(cF.PlayerCard).Remove(cF.gameObject); //REMOVES THE FIELD CARD FROM THE FIELD LIST BEFORE DESTROYING IT, BECAUSE IF IN SAME FRAME THERE IS A FIELD EVENT, IT COULD CAUSE NULL HANDLER IN THE FIELD FUNCTION
            // getFieldOrderFunc returns the layout method for that side, which is called at once
            // so the remaining cards close the gap.
            gController.getFieldOrderFunc(cF.PlayerCard)();

            cF.cardDestroy();
        }
    }

    /// <summary>
    /// Focus takes two steps: the first activation only marks the card as focusing, and each later
    /// one, while the mark lasts, adds the bonus. Damage in activateAlterHP clears the mark, so the
    /// bonus must be built up again. Example: a +1/+1 bonus leaves 3/3 unchanged on the first
    /// activation and makes it 4/4 on the next.
    /// </summary>
    private void activateFocus(effectActivation effect_params, CardField cF) {
        if(effect_params.cardTarget == effectActivation.CardTarget.Self) {

            focus foc = (focus)effect_params.effect;

            if (cF.GetComponent<combatEffects>().focusing) {
                cF.cHp += foc.hpChange;
                cF.cAtck += foc.atckChange;                
            } else {
                cF.GetComponent<combatEffects>().focusing = true;
            }
            cF.adjustVisuals();
        }
    }

    /// <summary>
    /// Discards the first card of the acting card's own hand and re-lays out that hand. For the
    /// player, a non-spell card's general goes to the cemetery first; the enemy's discard is only
    /// destroyed.
    /// </summary>
    private void activateTransmutedHorror(CardField cF) {
        LinkedList<GameObject> hand = gController.getHandList(cF.PlayerCard);
        // Takes the first card in hand; with an empty hand there is nothing to discard.
        if (hand.Count == 0) return;
        GameObject firstCard = hand.First.Value;
        if (cF.PlayerCard == true) {
            // A card with no effectActivation counts as a non-spell.
            if (firstCard.GetComponent<CardHand>().cGenRef.GetComponent<effectActivation>() == null || !firstCard.GetComponent<CardHand>().cGenRef.GetComponent<effectActivation>().isSpell) {
                gController.getCemeteryList(cF.PlayerCard).AddLast(firstCard.GetComponent<CardHand>().cGenRef.gameObject);
            }            
            Destroy(firstCard); 
            hand.RemoveFirst();
            gController.orderPlayerHand();
        } else {
            Destroy(firstCard);
            hand.RemoveFirst();
            gController.orderEnemyHand();
        }        
    }

    /// <summary>
    /// Works only for a player-owned card and only when checkResurrectionPlayer allows it. It
    /// filters the player's cemetery, spawns a hand copy of each match at the spawn point, sends it
    /// to a grid slot, adds it to cemeterySelection and sets gController.resurrecting. Player picks
    /// cards cheaper than the player's current life; any other field target picks cards whose ids
    /// are in the custom list and initialises the copies with pTeam false.
    /// </summary>
    private void activateResurrectMinion(effectActivation effect_params, CardGeneral cGen) {

        if (cGen.cPlayer && gController.checkResurrectionPlayer()) {
            Vector3 cardOffset = new Vector3(5.5f, 8f, 0);


            int rowCount = 0;
            int tillNextRow = 0;

            GameObject[] retrieveList;

            bool pTeam;

            if (effect_params.fieldTarget == effectActivation.FieldTarget.Player) { // summon indie lib

                pTeam = true;

                retrieveList = gController.getCemeteryList(true)
                    .Where(card => card.GetComponent<CardGeneral>().cCost < gController.lifePlayer).ToArray();

                if (retrieveList.Length == 0) {
                    UR.debug("NO CARDS TO RESURRECT SAFELY");
                    return;
                }

            } else {
                pTeam = false;

                List<int> custom = effect_params.GetComponent<customTargetting>().customTargetIds;

                retrieveList = gController.getCemeteryList(true)
                    .Where(card => custom.Contains(card.GetComponent<CardGeneral>().cId)).ToArray();

                if (retrieveList.Length == 0) {
                    UR.debug("NO ROBOTS TO RESURRECT");
                    return;
                }
                
            }

            gController.resurrecting = true;

            foreach (GameObject cCard in retrieveList) {
                // Ten slots per row, 5.5 units apart across and 8 units down between rows.
                // Example: index 11 lands at column 1 of row 1.
                Vector2 cardTargetPos = new Vector2(cemeteryMovePos.position.x + tillNextRow * cardOffset.x, cemeteryMovePos.position.y - rowCount * cardOffset.y);
                tillNextRow++;
                if (tillNextRow == 10) {
                    rowCount++;
                    tillNextRow = 0;
                }
                GameObject temp = Instantiate(cCard.GetComponent<CardGeneral>().cHandRef.gameObject, cemeteryPlayerSpawnPos.position, Quaternion.identity, transform);

                temp.GetComponent<CardHand>().resurrectInit(pTeam);

                temp.GetComponent<CardHand>().setTarget(cardTargetPos);

                cemeterySelection.Add(temp);
            }
        }
    }

    /// <summary>
    /// Runs every effectActivation on the general whose activation matches, in component order,
    /// each through the handler for the exact runtime type of its effect; types not listed below,
    /// including subclasses, are skipped.
    /// </summary>
    private void activateCardEffect(effectActivation.Activation act, CardGeneral cGen, CardField cF) {

        effectActivation[] effects = cGen.GetComponents<effectActivation>().Where(effectActivation => effectActivation.activation == act).ToArray();
        if (effects.Length == 0) return;


        // A field card's side overrides cPlayer on the general, so handlers that read cGen.cPlayer
        // see the side the card is on; without a field card the stored value stays.
        if (cF != null) { //change for not null pPlayer if at battle stat
            cGen.cPlayer = cF.PlayerCard;
        } 

        foreach (effectActivation e in effects) {
            var type = e.effect.GetType();

            if (type == typeof(alterHP)) {
                activateAlterHP(e, cGen, cF);
                continue;
            }

            if (type == typeof(alterResources)) {
                activateAlterResources(e, cGen);
                continue;

            }

            if (type == typeof(cardDraw)) {
                activateCardDraw(e, cGen);
                continue;
            }

            if (type == typeof(constructAssembly)) {
                activateConstructAssembly(e, cF);
                continue;
            }

            if (type == typeof(grantAegis)) {
                activateGrantAegis(e, cGen, cF);
                continue;
            }

            if (type == typeof(destroyMinion)) {
                activateDestroyMinion(e, cGen);
                continue;
            }

            if (type == typeof(focus)) {
                activateFocus(e, cF);
                continue;
            }

            if (type == typeof(transmutedHorror)) {
                activateTransmutedHorror(cF);
                continue;
            }

            if (type == typeof(resurrectMinion)) {
                activateResurrectMinion(e,cGen);
                continue;
            }
        }
    }

    /// <summary>
    /// Runs the activation for every card on one side's field, in field order.
    /// </summary>
    public void checkEffect(bool player ,effectActivation.Activation act) {

        // A copy, so effects that kill or remove cards of this field do not break the walk.
        LinkedList<GameObject> fList = new LinkedList<GameObject>(gController.getFieldList(player));
        if (fList.Count == 0) { return; }

        LinkedListNode<GameObject> node = fList.First;


        activateCardEffect(act, node.Value.GetComponent<CardField>().cGenRef, node.Value.GetComponent<CardField>());

        for (int i = 1; i < fList.Count; i++) {
            node = node.Next;

            activateCardEffect(act, node.Value.GetComponent<CardField>().cGenRef, node.Value.GetComponent<CardField>());

        }
    }

    /// <summary>
    /// Waits for the delay of the first matching effect, or half a second if none matches, then
    /// resolves all matching effects at once.
    /// </summary>
    private IEnumerator delayedEffectCor(effectActivation.Activation act, CardGeneral cGen, CardField cF) {

        effectActivation eff = cGen.GetComponents<effectActivation>().Where(effectActivation => effectActivation.activation == act).FirstOrDefault<effectActivation>();

        if(eff != null) {
            yield return new WaitForSeconds(eff.delay); //extra small window for nothing to move after target chosen
        } else {
            yield return new WaitForSeconds(.5f);
        }

        activateCardEffect(act, cGen, cF);

    }

    /// <summary>
    /// Returns at once; the effects resolve after the wait, against whatever definiteTarget holds
    /// then.
    /// </summary>
    public void delayedEffectActivation(effectActivation.Activation act, CardGeneral cGen, CardField cF) {
        StartCoroutine(delayedEffectCor(act, cGen, cF));
    }

    /// <summary>
    /// Same resolution with no wait.
    /// </summary>
    public void instantEffectActivation(effectActivation.Activation act, CardGeneral cGen, CardField cF) {

        activateCardEffect(act, cGen, cF);
    }

    /// <summary>
    /// Linear scan of holdTargets for the smallest 2D distance to the held card; on a tie the
    /// earlier entry wins. Returns null when there are no candidates.
    /// </summary>
    private GameObject findNearest() {
        if (holdTargets == null || holdTargets.Count == 0) {
            return null;
        }

        GameObject nearest = null;
        float min = 100000000;
        float cDist = 0;

        LinkedListNode<GameObject> node = holdTargets.First;

        cDist = (Vector2.Distance(node.Value.transform.position, gController.heldCard.transform.position));

        if (cDist<min) {
            nearest = node.Value;
            min = cDist;
        }


        for (int i = 1; i < holdTargets.Count; i++) {
            node = node.Next;

            cDist = (Vector2.Distance(node.Value.transform.position, gController.heldCard.transform.position));
            if (cDist < min) {
                nearest = node.Value;
                min = cDist;
            }
        }
        return nearest;
    }

    /// <summary>
    /// Called with true when a card is picked up and false when it is released. It takes the held
    /// card's first effect aimed at a nearest creature or face and builds holdTargets from the
    /// field that its fieldTarget names, adding that side's face for NearestFace. The arrow shows
    /// only when there is at least one candidate.
    /// </summary>
    public void updateHoldTargets(bool startedHolding) {
        if (startedHolding) {
            // A new card starts with no target, so one with nothing to aim at does not reuse the last.
            definiteTarget = null;

            effectActivation effect = gController.heldCard.GetComponent<CardHand>().cGenRef.GetComponents<effectActivation>().Where(effect => effect.cardTarget == effectActivation.CardTarget.NearestCreature ||
            effect.cardTarget == effectActivation.CardTarget.NearestFace).FirstOrDefault<effectActivation>();



            if (effect != null) {
                bool pTeam = false;

                // pTeam starts false, so each Player case sets it and falls through to its Enemy
                // case to share the code.
                switch (effect.fieldTarget) {
                    case effectActivation.FieldTarget.Player:
                        if (!pTeam) {
                            pTeam = true;
                        }
                        goto case effectActivation.FieldTarget.Enemy;
                    case effectActivation.FieldTarget.Enemy:
                        holdTargets = new LinkedList<GameObject>(gController.getFieldList(pTeam));
                        if (effect.cardTarget == effectActivation.CardTarget.NearestFace) {
                            holdTargets.AddLast(pTeam ? gController.facePos_Player.gameObject : gController.facePos_Enemy.gameObject);
                            
                        }
                        handArrowBody.SetActive(holdTargets != null && holdTargets.Count > 0);
                        break;
                    case effectActivation.FieldTarget.PlayerCustom:
                        if (!pTeam) {
                            pTeam = true;
                        }
                        goto case effectActivation.FieldTarget.EnemyCustom;
                    case effectActivation.FieldTarget.EnemyCustom:
                        // Custom cases keep only field cards whose ids are listed; a null result
                        // from an empty field is replaced by an empty list so that a face can
                        // still be added.
                        customTargetting cT = gController.heldCard.GetComponent<CardHand>().cGenRef.GetComponent<customTargetting>();
                        LinkedList<GameObject> matches = findCustomMathces(cT.customTargetIds, gController.getFieldList(pTeam));
                        if(effect.cardTarget == effectActivation.CardTarget.NearestFace) {
                            if (matches == null) {
                                matches = new LinkedList<GameObject>();
                            }
                            matches.AddLast(pTeam ? gController.facePos_Player.gameObject : gController.facePos_Enemy.gameObject);

                        }
                        if (matches == null || matches.Count == 0) {
                            holdTargets = null;

                            handArrowBody.SetActive(false);

                            break;
                        }
                        holdTargets = matches;

                        handArrowBody.SetActive(true);

                        break;
                    // None and unlisted targets hide the arrow, so FixedUpdate stops tracking an
                    // aim.
                    case effectActivation.FieldTarget.None:
                    default:

                        handArrowBody.SetActive(false);
                        break;
                }

            } else {
                holdTargets = null;

                handArrowBody.SetActive(false);
            }
        } else {
            holdTargets = null;

            handArrowBody.SetActive(false);
        }

    }

    /// <summary>
    /// While the arrow is shown, picks the nearest candidate again on every physics step and
    /// stretches the arrow from it to the mouse. The y scale is the distance, the position is the
    /// midpoint, and the rotation is the signed angle of that vector plus 90 degrees.
    /// </summary>
    void FixedUpdate() {
        if (handArrowBody.activeSelf) { // more performant to have this check in this function than each handler on and off with it
            definiteTarget = findNearest();

            // Face targets from NearestFace have no CardField and no place in a field list: they
            // are sent as position 255 of their side.
            if (definiteTarget != null) {
                CardField targetCard = definiteTarget.GetComponent<CardField>();
                // A face counts as the player's side only when it is the player's face object.
                nearestTeam = targetCard != null ? targetCard.PlayerCard : definiteTarget == gController.facePos_Player.gameObject;
                nearestPos = targetCard != null ? gController.findPosList(gController.getFieldList(nearestTeam), definiteTarget) : 255;
            }

            Vector2 arrowPos = Camera.main.ScreenToWorldPoint(Input.mousePosition) - definiteTarget.transform.position;

            handArrowBody.transform.localScale = new Vector3(handArrowBody.transform.localScale.x, arrowPos.magnitude, handArrowBody.transform.localScale.x);
            handArrowBody.transform.position = (Vector2)definiteTarget.transform.position + arrowPos / 2;
            handArrowBody.transform.eulerAngles = new Vector3(0, 0, Vector2.SignedAngle(Vector2.right, arrowPos) + 90);
        }
    }

    /// <summary>
    /// Returns the entries of objList whose general's id is in ids, in list order. A null or empty
    /// list gives null, but no matches give an empty list, so callers meet both.
    /// </summary>
    private LinkedList<GameObject> findCustomMathces(List<int> ids, LinkedList<GameObject> objList) {
        if (objList == null || objList.Count == 0) return null;
        LinkedList<GameObject> tempResults = new LinkedList<GameObject>();

        LinkedListNode<GameObject> node = objList.First;

        if (ids.Contains(node.Value.GetComponent<CardField>().cGenRef.cId)) {
            tempResults.AddLast(node.Value);
        }

        for (int i = 1; i < objList.Count; i++) {
            node = node.Next;
            
            if (ids.Contains(node.Value.GetComponent<CardField>().cGenRef.cId)) {
                tempResults.AddLast(node.Value);
            }
        }
        return tempResults;
    }

    /// <summary>
    /// Default target for an offline enemy card. Enemy and EnemyCustom look at the enemy field and
    /// anything else at the player's field. NearestFace adds the face opposite that field: the
    /// enemy face when looking at the player's field.
    /// </summary>
    private GameObject selectDefaultOfflineTarget(effectActivation effectParams, List<int> customTargets = null) {
        bool pTeam;
        LinkedList<GameObject> options;

        switch (effectParams.fieldTarget) {
            default:
                pTeam = true;
                break;
            case effectActivation.FieldTarget.Enemy:
            case effectActivation.FieldTarget.EnemyCustom:
                pTeam = false;
                break;
        }
        options = new LinkedList<GameObject>(gController.getFieldList(pTeam));


        if (pTeam == false && effectParams.isSpell == false) { //remove draw box on the enemy side
            options.RemoveLast();
        }

        if (effectParams.cardTarget == effectActivation.CardTarget.NearestFace) {
            options.AddLast(pTeam ? gController.facePos_Enemy.gameObject : gController.facePos_Player.gameObject);
        }

        switch (effectParams.fieldTarget) {
            default:
                // Returns the first option, or null when there are none; custom targets take the
                // first id match, where no match also gives null.
                return options.First?.Value;
            case effectActivation.FieldTarget.PlayerCustom:
            case effectActivation.FieldTarget.EnemyCustom:
                LinkedList<GameObject> custom = findCustomMathces(customTargets, options);
                if(custom == null) {
                    UR.debug("NO TARGET EXISTS FOR CUSTOM ACTION -> FIZZLE");
                    return null;
                }
                return custom.First?.Value;
            case effectActivation.FieldTarget.None:
                return null;
        }
    }
}
