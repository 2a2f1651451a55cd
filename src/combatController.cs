/*
 * Runs every attack of the combat phase, whether it comes from mouse drag input or from enemy
 * messages, one at a time through a FIFO queue of attackPair entries. playerAttackCard,
 * playerAttackMain and enemyAttack each add an entry and start it only when the queue was empty
 * before. executeAttackPair peeks at the head and starts the clash or face coroutine, and each
 * coroutine removes its own entry at the end before starting the next. The head of attackQueue is
 * therefore the attack in progress, and any new entry waits behind it. Update drives the drag
 * arrow during the player's combat subturn and hands the release point to initAttack, which picks
 * the target by physics overlap; results are written to CardField, combatEffects and the
 * gameController life counters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TMPro;
using System;

/// <summary>
/// Controls attacks
/// </summary>
[RequireComponent(typeof(gameController))]
public class combatController : MonoBehaviour
{
    /// <summary>
    /// Taken in Awake from the same GameObject; RequireComponent guarantees a gameController is
    /// present there.
    /// </summary>
    private gameController gController;
    // Creature attacking, used for card dragging
    public CardField selected;

    // Mouse dragging
    public bool dragged;

    /// <summary>
    /// Arrow stretched between the selected card and the cursor while dragging, and hidden again
    /// when the mouse is released.
    /// </summary>
    [SerializeField]
    private GameObject combatArrowBody;
    /// <summary>
    /// Point an enemy attacker flies toward when it hits the player's face.
    /// </summary>
    [SerializeField]
    private Transform playerBody;
    /// <summary>
    /// Point a player attacker flies toward when it hits the enemy face.
    /// </summary>
    [SerializeField]
    private Transform enemyBody;
    // Timer for blinking targets visual
    private const float BLINK_TIMER = 0.25f;

    // Queue for card attacks. This combatController either deals with remote or local attacks
    private Queue<attackPair> attackQueue;
    /// <summary>
    /// One queued attack. A null targetP means a hit to the opposing face rather than to a card.
    /// </summary>
    private struct attackPair
    {
        public CardField targetP;
        public CardField attackerP;
        public bool dir; // DIR: (true -> player) or (false -> enemy) 
    }

    private void Awake()
    {
        this.gController = this.GetComponent<gameController>();
    }

    private void Start()
    {
        // Created here rather than at declaration, so no attack method may run before Start, or
        // Enqueue would throw on a null queue.
        this.attackQueue = new Queue<attackPair>();
        // A Y scale of zero keeps the arrow at no length until Update stretches it to the drag
        // distance.
        this.combatArrowBody.transform.localScale = new Vector3(0.3f, 0, 1);
    }

    private void executeAttackPair()
    {
        // Peek, not Dequeue: the entry stays at the head while its coroutine runs. That is what
        // makes Count == 1 in the enqueue methods mean nothing is running, and the coroutine
        // removes the entry when it is done.
        attackPair toExe = this.attackQueue.Peek();
        // A null target routes to face; a card target routes to clash.
        if (toExe.targetP == null)
        {
            StartCoroutine(this.face(toExe.attackerP, toExe.dir));
            return;
        }
        StartCoroutine(this.clash(toExe.targetP, toExe.attackerP, toExe.dir));
    }

    /// <summary>
    /// Attack card to card
    /// </summary>
    public void playerAttackCard(CardField attacker, CardField target)
    { 
        // Spends the dragged card's attack before the attack resolves. clash gives it back if the
        // target is already dead or a taunt rule blocks the attack.
        this.selected.canAttack_turn = false;
        if (!this.gController.offlineTest)
        {
            // Online, the attack is sent as two bytes: the attacker's position in the player's
            // field list and the target's position in the enemy field list. enemyAttack reads the
            // same layout on the receiving side, where the sender's field is the enemy list.
            UR.WrH.pushOutgoingMsg(oMsg.attack,
                                   0,
                                   new byte[2] { (byte)this.gController.findPosList(this.gController.getFieldList(true), attacker.gameObject),
                                                 (byte)this.gController.findPosList(this.gController.getFieldList(false), target.gameObject)});
        }
        UR.debug("(Player)  " + attacker.cGenRef.cName + " ATTACK => " + target.cGenRef.cName);
        // dir true marks the player as the attacking side.
        this.attackQueue.Enqueue(new attackPair{ targetP = target, attackerP = attacker, dir = true});
        // A count of 1 means the queue was empty before this entry, so nothing is running and the
        // attack must be started here. Otherwise the running coroutine reaches it when it
        // finishes.
        if (this.attackQueue.Count == 1)
        {
            this.executeAttackPair();
        }
    }

    /// <summary>
    /// Attack Main directly (enemy field is empty or attacker is intangible)
    /// </summary>
    public void playerAttackMain(CardField attacker)
    {
        // Can only attack if enemy field is empty, unless attacker is intangible
        if (this.gController.getFieldList(false).Count != 0 && !attacker.GetComponent<combatEffects>().intangible)
        {
            // Refused face attack: the enemy field is not empty and the attacker is not
            // intangible. The valid targets flash, and the method returns without spending the
            // attack or sending anything.
            StartCoroutine(this.remindBlinkAll(attacker));
            return;
        }

        this.selected.canAttack_turn = false;
        if (!this.gController.offlineTest)
        {
            // 255 in the target byte signals a face attack; enemyAttack checks for the same value.
            UR.WrH.pushOutgoingMsg(oMsg.attack,
                                   0,
                                   new byte[2] { (byte)this.gController.findPosList(this.gController.getFieldList(true), attacker.gameObject),
                                                 255});
        }
        UR.debug("(Player)  " + attacker.cGenRef.cName + " ATTACK => ENEMY FACE");
        this.attackQueue.Enqueue(new attackPair{ targetP = null, attackerP = attacker, dir = true});
        if (this.attackQueue.Count == 1)
        {
            this.executeAttackPair();
        }
    }

    /// <summary>
    /// Attack from Enemy
    /// </summary>
    public void enemyAttack(byte idAttacker, byte idTarget)
    {
        // Ids are positions in the enemy field list, as written by the sender's playerAttackCard
        // or playerAttackMain. findInList resolves them back to card objects.
        CardField attacker = this.gController.findInList(this.gController.getFieldList(false), idAttacker).GetComponent<CardField>(); 
        // 255 is the face marker written by playerAttackMain.
        if (idTarget == 255)
        {
            UR.debug("(Enemy)  " + attacker.cGenRef.cName + " ATTACK => PLAYER FACE");
            this.attackQueue.Enqueue(new attackPair{ targetP = null, attackerP = attacker, dir = false});
            if (this.attackQueue.Count == 1)
            {
                this.executeAttackPair();
            }
        }
        else
        {
            // The target is looked up in the player's own field list, since the enemy's attack
            // lands on this side.
            CardField target = this.gController.findInList(this.gController.getFieldList(true), idTarget).GetComponent<CardField>();
            UR.debug("(Enemy)  " + attacker.cGenRef.cName + " ATTACK => " + target.cGenRef.cName);
            // dir false makes the enemy the attacking side, which flips in clash which field and
            // which life counter each effect applies to.
            this.attackQueue.Enqueue(new attackPair{ targetP = target, attackerP = attacker, dir = false});
            if (this.attackQueue.Count == 1)
            {
                this.executeAttackPair();
            } 
        }
    }

    /// <summary>
    /// Attack logic for card to card
    /// </summary>
    private IEnumerator clash(CardField target, CardField attacker, bool player)
    {
        // If target dead by something else
        if (!target.combatAlive)
        {
            // The target already died in an earlier queued clash. The attack is refunded and the
            // card goes back to its resting layers before the queue moves on.
            attacker.canAttack_turn = true;
            attacker.restoreLayers();
            this.attackQueue.Dequeue(); 
            // If more, continue
            if (this.attackQueue.Count > 0)
            {
                this.executeAttackPair();
            }
            yield break;
        }

        if (!attacker.combatAlive)
        {
            // A dead attacker gets no refund or layer restore; its entry is simply dropped.
            this.attackQueue.Dequeue(); 
            // If more, continue
            if (this.attackQueue.Count > 0)
            {
                this.executeAttackPair();
            }
            yield break;
        }

        // Reached only after both cards are confirmed alive at the moment this entry runs, not
        // when it was queued.
        combatEffects cEffAtt = attacker.GetComponent<combatEffects>(),
                      cEffTar = target.GetComponent<combatEffects>();

        // A target with taunt is always a legal target. Otherwise the defending field is searched
        // for any taunt card, and finding one blocks the attack.
        if (!cEffTar.taunt)
        {
            // Attack must be applied to a TAUNT minion
            if (this.gController.getFieldList(!player).Any(cardField => cardField.GetComponent<combatEffects>().taunt))
            {
                UR.debug("MUST ATTACK TAUNT MINION");
                // getFieldList(!player) is the defending side's field, which is the enemy's when
                // player is true.
                CardField[] tauntCards = this.gController.getFieldList(!player).Where(card => card.GetComponent<combatEffects>().taunt).Select(card => card.GetComponent<CardField>()).ToArray();
                // Make blink
                foreach (var card in tauntCards)
                {
                    card.highlighted = true;
                    card.cHighlight.SetActive(true);
                }
                // Highlights stay on for BLINK_TIMER, 0.25 s, and are then switched off.
                yield return new WaitForSeconds(BLINK_TIMER);
                foreach (var card in tauntCards)
                {
                    card.highlighted = false;
                    card.cHighlight.SetActive(false);
                }
                // The blocked attack is refunded so the player can choose a taunt card instead.
                attacker.canAttack_turn = true;
                attacker.restoreLayers();
                this.attackQueue.Dequeue(); 
                // If more, continue
                if (this.attackQueue.Count > 0)
                {
                    this.executeAttackPair();
                }
                yield break;
            }
        }

        // Card's location during combat is maintained
        attacker.selectLayers();

        // If from enemy, make attacker blink
        if (!player)
        {
            // An enemy attacker flashes for BLINK_TIMER before it moves, marking which card is
            // acting.
            attacker.highlighted = true;
            attacker.cHighlight.SetActive(true);
            // Wait
            yield return new WaitForSeconds(BLINK_TIMER);
            // Turn off
            attacker.highlighted = false;
            attacker.cHighlight.SetActive(false);
        }

        // Calculate damage
        if (!cEffTar.aegis)
        {
            // Aegis on the target absorbs the whole hit. Damage may push cHp below zero; only its
            // sign is checked later.
            target.cHp -= attacker.cAtck; 
            // Lifeleach attack
            if (cEffAtt.lifeLeech)
            {
                if (player)
                {
                    // Lifeleech heals the attacking side by the attack value, clamped so life
                    // stays between 0 and STARTING_LIFE.
                    this.gController.lifePlayer = Math.Clamp(this.gController.lifePlayer + attacker.cAtck, 0, gameController.STARTING_LIFE);
                }
                else
                {
                    this.gController.lifeEnemy = Math.Clamp(this.gController.lifeEnemy + attacker.cAtck, 0, gameController.STARTING_LIFE);
                }
            }
        }

        if (!cEffAtt.aegis)
        {
            // Counter attack dmg: Cannot go below 0 hp
            int outDMG = Math.Min(attacker.cHp, target.cCounterAttck);
            // The attacker takes the full counter value, but the target's counter pool only loses
            // what the attacker could absorb. For example, attacker hp 3 and counter 5 give outDMG
            // 3, attacker hp -2 and 2 counter left.
            attacker.cHp -= target.cCounterAttck;
            target.cCounterAttck -= outDMG;
            // Lifeleach counter
            if (cEffTar.lifeLeech)
            {
                if (player)
                {
                    // Counter lifeleech heals the defending side, the enemy when player is true,
                    // by the target's attack value rather than by its counter value.
                    this.gController.lifeEnemy = Math.Clamp(this.gController.lifeEnemy + target.cAtck, 0, gameController.STARTING_LIFE);
                }
                else
                {
                    this.gController.lifePlayer = Math.Clamp(this.gController.lifePlayer + target.cAtck, 0, gameController.STARTING_LIFE);
                }
            }
        }

        // Focus: Effect lasts until enemy attack (aegis removes daze)
        if (!cEffTar.aegis && target.cGenRef.GetComponent<focus>() != null)
        {
            // Need to restore both Atk and Hp after attack stops
            target.cHp = Math.Min(target.cHp, target.cHp_original);
            // Min only lowers values above the originals, so damage already taken in this clash is
            // kept.
            target.cAtck = Math.Min(target.cAtck, target.cAtck_original);
            cEffTar.focusing = false;
        }

        // These aegis checks read the flags before they are cleared below, so a shielded card
        // keeps its focus bonus through this clash.
        if (!cEffAtt.aegis && attacker.cGenRef.GetComponent<focus>() != null)
        {
            // Need to restore both Atk and Hp after attack stops 
            attacker.cHp = Math.Min(attacker.cHp, attacker.cHp_original);
            attacker.cAtck = Math.Min(attacker.cAtck, attacker.cAtck_original);
            cEffAtt.focusing = false;
        }

        // Fade away effects
        cEffTar.aegis = false;       
        // Both shields are used up by this clash whether or not either one blocked anything.
        cEffAtt.aegis = false;

        // Survival is decided now, before any animation, from the sign of cHp; zero counts as
        // dead.
        bool targetAlive = target.cHp > 0,
             attackerAlive = attacker.cHp > 0;

        // Update internal life for marked unit if applicable
        if (!targetAlive)
        {
            // combatAlive is set before the coroutine yields, so entries queued behind this one
            // detect the death in their opening checks.
            target.combatAlive = false;
        }

        if (!attackerAlive)
        {
            attacker.combatAlive = false;
        }

        // World-space offset from attacker to target, used to aim the windup and the lunge.
        Vector2 lim = (target.transform.position - attacker.transform.position);

        // Animation
        attacker.startWindup(lim, 12f, 0.45f);
        yield return new WaitForSeconds(0.4f);
        // Update direction (target might be dead)
        lim = (target.transform.position - attacker.transform.position);
        attacker.startAttack(lim, 75f);
        // Travel time is the distance minus 3 units, at speed 75. An offset of 18 units waits (18
        // - 3) / 75 = 0.2 s.
        yield return new WaitForSeconds((lim.magnitude - 3f) / 75f);
        // Update direction (target might be dead)
        lim = (target.transform.position - attacker.transform.position);
        attacker.endAttack(lim);

        // Update visual life
        this.gController.life_Player.text = this.gController.lifePlayer.ToString();
        // Labels refresh at impact and include any lifeleech change made above.
        this.gController.life_Enemy.text = this.gController.lifeEnemy.ToString();
        UR.SH.playClashSound();

        // Attacked animation
        if (targetAlive)
        {
            target.adjustVisuals();
            // Knockback along the lunge direction; the card recovers 0.021 s later.
            target.takeDmg(lim, 30f);
            yield return new WaitForSeconds(0.021f);
            target.recoverFromDmg();
        }
        else
        {
            // The dead target is removed from the defending field list before cardDestroy and the
            // reorder call, so the reorder lays out only the remaining cards.
            UR.SH.destroyCard();
            // Remove from field
            this.gController.getFieldList(!player).Remove(target.gameObject);
            target.cardDestroy();
            // Reorder
            this.gController.getFieldOrderFunc(!player)();
        }

        // Attacker animation
        if (attackerAlive)
        {
            attacker.adjustVisuals();
        }
        else
        {
            // A dead attacker follows the same removal path on its own side's field list.
            UR.SH.destroyCard();
            // Remove from field
            this.gController.getFieldList(player).Remove(attacker.gameObject);
            attacker.cardDestroy();
            // Reorder
            this.gController.getFieldOrderFunc(player)();
        }

        // Dequeued only after every animation wait, so a later attack never starts in the middle
        // of a clash.
        this.attackQueue.Dequeue(); 
        // If more, continue
        if (this.attackQueue.Count > 0)
        {
            this.executeAttackPair();
        }
    }

    /// <summary>
    /// Face attack. player true hits the enemy body and enemy life; false hits the player's. No
    /// taunt or target checks are made, only whether the attacker still lives.
    /// </summary>
    private IEnumerator face(CardField attacker, bool player)
    {
        // If attacker already dead
        if (!attacker.combatAlive)
        {
            // A dead attacker drops out without a refund.
            this.attackQueue.Dequeue(); 
            // If more, continue
            if (this.attackQueue.Count > 0)
            {
                this.executeAttackPair();
            }
            yield break;
        }

        // Read once here; lifeLeech is checked after the animation.
        combatEffects cEff = attacker.GetComponent<combatEffects>();

        attacker.selectLayers();

        if (player)
        {

            Vector2 lim = this.enemyBody.position - attacker.transform.position;

            // Animation
            attacker.startWindup(lim, 12f, 0.45f);
            yield return new WaitForSeconds(0.4f);
            // Update direction (target might be dead)
            lim = this.enemyBody.position - attacker.transform.position;
            attacker.startAttack(lim, 75f);
            yield return new WaitForSeconds((lim.magnitude - 3f) / 75f);

            UR.SH.playFaceSound();
            // Update direction (target might be dead)
            lim = this.enemyBody.position - attacker.transform.position;
            attacker.endAttack(lim);

            // Lifeleech effect active
            if (cEff.lifeLeech) {
                // Lifeleech heals the player by the attack value, clamped to STARTING_LIFE.
                this.gController.lifePlayer = Math.Clamp(this.gController.lifePlayer + attacker.cAtck, 0, gameController.STARTING_LIFE);
                this.gController.life_Player.text = this.gController.lifePlayer.ToString();
            }
            // Damage point of life
            if (this.gController.lifeEnemy > 0)
            {
                this.gController.life_Enemy.text = this.gController.lifeEnemy.ToString();
            }
            else
            {
                // At zero or below, the label is pinned to "0", the WebRTC link is closed, the
                // game-over state is set to Win and gameOverScene is loaded. The coroutine still
                // goes on to modifyLife and the dequeue.
                this.gController.life_Enemy.text = "0";
                UR.WrH.disconnectWebRTC();
                UR.inBase(true);
                gameOverController.GameState = gameOverController.GameOverState.Win;
                this.GetComponent<changeScene>().changeSceneTo("gameOverScene");
            }

            // Internal life tracking
            this.gController.modifyLife(false, -attacker.cAtck);
        }
        else
        {
            // Make target blink
            attacker.highlighted = true;
            // As in clash, the enemy attacker flashes before it moves.
            attacker.cHighlight.SetActive(true);

            // Wait
            yield return new WaitForSeconds(BLINK_TIMER);

            // Turn off
            attacker.highlighted = false;
            attacker.cHighlight.SetActive(false);

            Vector2 lim = this.playerBody.position - attacker.transform.position;

            // Animation
            attacker.startWindup(lim, 12f, 0.45f);
            yield return new WaitForSeconds(0.4f);
            // Update direction (target might be dead)
            lim = this.playerBody.position - attacker.transform.position;
            attacker.startAttack(lim, 75f);
            yield return new WaitForSeconds((lim.magnitude - 3f) / 75f);

            UR.SH.playFaceSound();
            // Update direction (target might be dead)
            lim = this.playerBody.position - attacker.transform.position;
            attacker.endAttack(lim);

            // Lifeleech effect active
            if (cEff.lifeLeech) { 
                this.gController.lifeEnemy = Math.Clamp(this.gController.lifeEnemy + attacker.cAtck, 0, gameController.STARTING_LIFE);
                this.gController.life_Enemy.text = this.gController.lifeEnemy.ToString();
            }
            // Damage point of life
            if (this.gController.lifePlayer > 0)
            {
                this.gController.life_Player.text = this.gController.lifePlayer.ToString();
            }
            else
            {
                // In this branch the label is only set to "0"; no scene change happens in this
                // coroutine.
                this.gController.life_Player.text = "0";
            }

            // Internal life tracking
            this.gController.modifyLife(true, -attacker.cAtck);
        }

        // Dequeued after the full animation, and then the next queued attack starts.
        this.attackQueue.Dequeue(); 
        // If more, continue
        if (this.attackQueue.Count > 0)
        {
            this.executeAttackPair();
        }
    }

    /// <summary>
    /// Release handler: resolves whatever lies under the cursor on the EnemyTargets layer.
    /// </summary>
    private void initAttack()
    {
        // Look dragging position
        Vector2 wp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Collider2D col = Physics2D.OverlapPoint(wp, LayerMask.GetMask("EnemyTargets"));
        if (col != null)
        {
            // The "enemyHit" tag marks the enemy face collider. Any other hit on this layer is
            // treated as an enemy card.
            if (col.gameObject.CompareTag("enemyHit"))
            {
                this.playerAttackMain(this.selected);
            }
            else
            {
                this.playerAttackCard(this.selected, col.gameObject.GetComponent<CardField>());
            }
        }
        else
        {
            // Released over empty space: the card returns to its resting layers and keeps its
            // attack for this turn.
            this.selected.restoreLayers();
            UR.debug("NO TARGET");
        }
    }

    /// <summary>
    /// Main viewer: Manages input for queueing combat interactions from player and updates main visual
    /// </summary>
    private void Update()
    {        
        // Input is ignored outside the player's turn and the Combat subturn.
        if (this.gController.tController.playerTurn && this.gController.tController.subTurn == turnController.SubTurn.Combat)
        {
            if (this.dragged)
            {
                // Offset from the selected card to the cursor. The arrow's Y scale becomes its
                // length, its centre sits halfway along it, and its Z rotation is the angle from
                // world right plus 90. For example, a cursor 4 units straight up gives scale y 4,
                // a centre 2 units above the card and a rotation of 180.
                Vector2 dragging = Camera.main.ScreenToWorldPoint(Input.mousePosition) - this.selected.transform.position;
                // Enlarge based on distance
                this.combatArrowBody.transform.localScale = new Vector3(this.combatArrowBody.transform.localScale.x,
                                                                        dragging.magnitude,
                                                                        this.combatArrowBody.transform.localScale.x);
                // Update position
                this.combatArrowBody.transform.position = (Vector2)this.selected.transform.position + dragging/2;
                // Update orientation
                this.combatArrowBody.transform.eulerAngles = new Vector3(0f, 
                                                                       0f,
                                                                       Vector2.SignedAngle(Vector2.right, dragging) + 90f);

                if (Input.GetMouseButtonUp(0))
                {
                    // Release order: stop dragging, hide the arrow, then resolve the target.
                    this.dragged = false;
                    this.combatArrowBody.SetActive(false);
                    this.initAttack();
                }

            }
            else
            {
                Vector2 wp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                // When not dragging, this detects which of the player's cards the cursor is
                // hovering over.
                Collider2D col = Physics2D.OverlapPoint(wp, LayerMask.GetMask("PlayerCards"));
                if (col != null)
                {
                    CardField tempSelected = col.gameObject.GetComponent<CardField>();
                    // Highlights are swapped only when the hovered card changes, not every frame.
                    if (tempSelected != this.selected)
                    {
                        this.mouseExit();
                        this.selected = tempSelected;
                        this.mouseEnter();
                    }


                    // Start dragging
                    if (Input.GetMouseButtonDown(0) && this.selected.canAttack_turn)
                    {
                        // Only a card with its attack still unspent can start a drag. While
                        // dragged is true the hover branch is skipped, so selected stays fixed
                        // until release.
                        this.dragged = true;
                        // Look card combat position in UI, this requires hard coding of the layers
                        this.selected.selectLayers();
                        // Activate arrow
                        this.combatArrowBody.SetActive(true);

                    }
                }
                else
                {
                    // The cursor has left every player card, so the highlight and the selection
                    // are cleared.
                    if (this.selected != null)
                    {
                        this.mouseExit();
                        this.selected = null;
                    }
                }       
            }
        }
    }

    private void mouseEnter()
    {
        // The hover highlight shows only for cards that can still attack this turn.
        if (this.selected != null && this.selected.canAttack_turn)
        {
            this.selected.higligthActive();
        }
    }

    private void mouseExit()
    {
        if (this.selected != null)
        {
            this.selected.higligthNotActive();
        }
    }

    /// <summary>
    /// If conditions are not met for player attack (enemy field has minions) then jingle allowed targets
    /// </summary>
    private IEnumerator remindBlinkAll(CardField attacker)
    {
        // Called only from playerAttackMain while the enemy field is non-empty, which the walk
        // below relies on when it reads First.
        UR.debug("CAN ONLY ATTACK IF ENEMY FIELD IS EMPTY");
        if (this.gController.getFieldList(false).Any(cardField => cardField.GetComponent<combatEffects>().taunt))
        {
            // When taunts are present, only taunt cards flash, since they are the only legal
            // targets.
            CardField[] tauntCards = this.gController.getFieldList(false).Where(card => card.GetComponent<combatEffects>().taunt).Select(card => card.GetComponent<CardField>()).ToArray();
            foreach (var card in tauntCards)
            {
                card.highlighted = true;
                card.cHighlight.SetActive(true);
            }
            yield return new WaitForSeconds(BLINK_TIMER);
            foreach (var card in tauntCards)
            {
                card.highlighted = false;
                card.cHighlight.SetActive(false);
            }
        }
        else
        {
            // Make enemy cards blink
            LinkedListNode<GameObject> current = gController.getFieldList(false).First;
            // Just mark all cards with taunt, else mark all oponents cards
            current.Value.GetComponent<CardField>().highlighted = true;
            current.Value.GetComponent<CardField>().cHighlight.SetActive(true);
            // Walks the linked list node by node for Count cards, starting after First, which was
            // already lit.
            for (int i = 1; i < gController.getFieldList(false).Count; i++)
            {
                current = current.Next;
                current.Value.GetComponent<CardField>().highlighted = true;
                current.Value.GetComponent<CardField>().cHighlight.SetActive(true);
            }
            yield return new WaitForSeconds(BLINK_TIMER);
            // Turn off
            current = gController.getFieldList(false).First;
            current.Value.GetComponent<CardField>().highlighted = false;
            current.Value.GetComponent<CardField>().cHighlight.SetActive(false);
            for (int i = 1; i < gController.getFieldList(false).Count; i++)
            {
                current = current.Next;
                current.Value.GetComponent<CardField>().highlighted = false;
                current.Value.GetComponent<CardField>().cHighlight.SetActive(false);
            }
        }
    }
}
