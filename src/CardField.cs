/*
 * Runs a card once it is on the board. Awake copies its attack and HP from its CardGeneral. Each
 * physics step it steers its Rigidbody2D toward currentTarget, and a small state machine covers
 * summon, windup, attack and damage knockback. Combat code drives the moves through startWindup,
 * startAttack, endAttack, takeDmg and recoverFromDmg; only in PreSummon or Default does
 * FixedUpdate pull the card back to its target. adjustVisuals redraws the attack and HP text from
 * the turn state held by gController, and cardDestroy plays and detaches the death particles, runs
 * OnDeath effects, files the card in its owner's cemetery and destroys it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using TMPro;

public class CardField : MonoBehaviour
{
    private enum CardState {
        PreSummon,
        Default,
        Winding,
        Attacking,
        Damaged
    }
    private bool playerCard = true;
    public bool PlayerCard {
        get { return playerCard; }
    }
    /// <summary>
    /// Moves the object to the "PlayerCards" or "EnemyTargets" layer, so the object's physics layer
    /// always matches its owner.
    /// </summary>
    public void setPlayerCard(bool pC) {
        playerCard = pC;
        if (pC) {
            gameObject.layer = LayerMask.NameToLayer("PlayerCards");
        }
        else {
            gameObject.layer = LayerMask.NameToLayer("EnemyTargets");
        }
    }

    [Header("Parent")]
    public CardGeneral cGenRef;

    [Header("Visuals")]
    public GameObject cBckg;
    public GameObject cSprite;
    public GameObject cHighlight;
    public TextMeshPro cNametMesh;
    public TextMeshPro cCostMesh;
    public TextMeshPro cAtckMesh;
    public TextMeshPro cHpMesh;
    public ParticleSystem summonPart;
    public ParticleSystem summonTrail;
    public ParticleSystem highlightPart1;
    public ParticleSystem highlightPart2;
    public ParticleSystem impactPart1;
    public ParticleSystem impactPart2;
    public ParticleSystem impactPart3;
    public ParticleSystem deathPart1;
    public ParticleSystem deathPart2;
    public GameObject aegisSprite;
    public GameObject shieldSprite;
    public GameObject intangibleSprite;
    public GameObject lifeLeechSprite;
    private Vector2 fieldPos;
    [HideInInspector]
    public bool highlighted = false, draged = false;
    public bool canAttack_turn = true;
    /// <summary>
    /// cCounterAttck is the value adjustVisuals shows while this card is on the defending side of a
    /// combat sub-turn.
    /// </summary>
    public int cAtck, cCounterAttck;
    public int cHp;
    /// <summary>
    /// Base values captured in Awake; adjustVisuals colours the current stats by comparing against
    /// them.
    /// </summary>
    public int cAtck_original, cHp_original;
    /// <summary>
    /// Starts as PreSummon because that is the enum's first value, so a new card plays its summon
    /// visuals on its first arrival.
    /// </summary>
    private CardState cState;
    [HideInInspector]
    public Vector2 currentTarget;
    /// <summary>
    /// Makes the arrival branch in FixedUpdate run once per approach; it is cleared whenever the
    /// card is more than 0.25 units from its target.
    /// </summary>
    private bool arrived = false;
    /// <summary>
    /// Gain turning distance into velocity: 10 while the card travels in to be summoned, 2.5 for
    /// every later move.
    /// </summary>
    private float travelAdjust = 10f;
    public bool combatAlive = true;
    private gameController gController;
    private Rigidbody2D rb;
    private Rigidbody2D getRb() {
        if (rb == null) {
            rb = GetComponent<Rigidbody2D>();
        }
        return rb;
    }
    /// <summary>
    /// A teleport flag snaps that axis at once; any axis not snapped is covered by FixedUpdate's
    /// steering.
    /// </summary>
    public void setTarget(Vector2 target, bool teleportX = false, bool teleportY = false) {
        transform.position = new Vector2(teleportX ? target.x : transform.position.x, teleportY ? target.y :transform.position.y);
        currentTarget = target;
    }

    /// <summary>
    /// Pushes the card backwards from dir with drag so it slows down. FixedUpdate ignores the
    /// Winding state, so no pull toward the target fights this motion.
    /// </summary>
    public void startWindup(Vector2 dir, float speed, float newDrag) {
        cState = CardState.Winding;
        getRb().drag = newDrag;
        getRb().velocity = -dir.normalized * speed;
    }
    /// <summary>
    /// Drag is zeroed so the card keeps its speed until the caller ends the attack with endAttack.
    /// </summary>
    public void startAttack(Vector2 dir, float speed) {
        cState = CardState.Attacking;
        getRb().drag = 0;
        getRb().velocity = dir.normalized * speed;
    }
    public void endAttack(Vector2 dir) {
        // dir is used as given, so the impact point lies 0.8 times its length ahead of the card.
        Vector2 impactPos = (Vector2)this.transform.position + dir * 0.8f;
        // Degrees measured counterclockwise from up; a dir pointing right gives -90.
        float angle = Vector2.SignedAngle(Vector2.up, dir);
        
        this.impactPart1.gameObject.transform.position = impactPos;
        this.impactPart2.gameObject.transform.position = impactPos;
        this.impactPart3.gameObject.transform.position = impactPos;

        
        var impPM = this.impactPart1.main;
        // startRotation takes radians, so the offset angle is converted: angle -90 gives -135
        // degrees, about -2.36 radians. The other two systems take their rotation in degrees
        // through eulerAngles.
        impPM.startRotation = (angle - 45)*Mathf.PI/180;
        this.impactPart2.gameObject.transform.eulerAngles = new Vector3(0,0,angle+45);
        this.impactPart3.gameObject.transform.eulerAngles = new Vector3(0,0,angle+45);
     
        this.impactPart1.Play();
        this.impactPart2.Play();
        this.impactPart3.Play();
        
        // Back in Default, FixedUpdate resumes pulling the card to currentTarget.
        cState = CardState.Default;
    }
    /// <summary>
    /// Knocks the card along the attacker's direction. The card stays outside the steering states
    /// until recoverFromDmg is called.
    /// </summary>
    public void takeDmg(Vector2 attackerDir, float speed) {
        cState = CardState.Damaged;
        getRb().drag = 0;
        getRb().velocity = attackerDir.normalized * speed;
    }
    public void recoverFromDmg() {
        cState = CardState.Default;
    }
    /// <summary>
    /// Stats are copied in Awake, before any Start runs, so other scripts can read cAtck and cHp as
    /// soon as the card exists.
    /// </summary>
    private void Awake() {
        fieldPos = transform.position;
        cAtck_original = cGenRef.cAtck;
        cAtck = cAtck_original;
        cHp_original = cGenRef.cHp;
        cHp = cHp_original;
    }

    private void Start()
    {
        cNametMesh.text = cGenRef.cName;
        cCostMesh.text = cGenRef.cCost.ToString();
        cAtckMesh.text = cAtck.ToString();
        cHpMesh.text = cHp.ToString();
        // gController is only found here, so adjustVisuals and cardDestroy need Start to have run
        // first.
        gController = GetComponentInParent<gameController>();
    }

    void FixedUpdate() {
        // Three distance bands: beyond 0.25 the card travels and the arrival flag resets. Between
        // 0.025 and 0.25 it keeps moving and fires its arrival step once. At 0.025 or less it
        // stops and snaps onto the target. Example with gain 10 and 0.2 units to go: velocity is 2
        // units per second toward the target and the arrival step fires.
        Vector2 diffVector = currentTarget - (Vector2)transform.position;
        if (cState == CardState.PreSummon || cState == CardState.Default) {
            getRb().drag = 0;
            if(diffVector.magnitude > 0.25f) {
                getRb().velocity = (diffVector)*travelAdjust;
                arrived = false;
            } else if(diffVector.magnitude > 0.025f) {
                getRb().velocity = (diffVector)*travelAdjust;

                if (!arrived) {
                    arrived = true;
                    // summonVisuals checks for PreSummon, so it must be called before the state
                    // changes to Default.
                    if (cState == CardState.PreSummon) {
                        summonVisuals();                        
                        cState = CardState.Default;
                        travelAdjust = 2.5f;
                    }
                    else {
                        cState = CardState.Default;
                        // Later arrivals move the sprites back to the Field sorting layer, undoing
                        // selectLayers.
                        restoreLayers();
                    }
                }
            }
            else {
                getRb().velocity = Vector2.zero;
                // Snapping removes the last sub-threshold gap that the zero velocity would leave.
                if (currentTarget.x != transform.position.x || currentTarget.y != transform.position.y) {
                    transform.position = currentTarget;
                }
            }
        }
    }

    public void adjustVisuals()
    {
        // Each flag is true when this card belongs to the side not taking its turn during the
        // combat sub-turn. In that case the counter-attack value is shown instead of cAtck.
        bool enemyCombatAttack = !playerCard && gController.tController.playerTurn && gController.tController.subTurn == turnController.SubTurn.Combat;
        bool playerCombatAttack = playerCard && !gController.tController.playerTurn && gController.tController.subTurn == turnController.SubTurn.Combat;
        int attackToDisplay;
        if(enemyCombatAttack || playerCombatAttack) {
            attackToDisplay = cCounterAttck;
        }
        else {
            attackToDisplay = cAtck;
        }
        cAtckMesh.text = attackToDisplay.ToString();
        // Attack shows red below its base value, white when equal and green above it; HP uses the
        // same rule with a light red.
        if (attackToDisplay < cAtck_original) {
            cAtckMesh.color = Color.red;
        }
        else{
            if (attackToDisplay == cAtck_original) {
                cAtckMesh.color = Color.white;
            }
            else {
                cAtckMesh.color = Color.green;
            }
        }
        cHpMesh.text = cHp.ToString();
        if (cHp < cHp_original)
        {
            cHpMesh.color = new Color(1.0f,0.5f,0.5f,1.0f);
        }
        else
        {
            if (cHp == cHp_original)
            {
                cHpMesh.color = Color.white;
            }
            else
            {
                cHpMesh.color = Color.green;
            }
        }
    }

    /// <summary>
    /// Moves every renderer to the "Select" sorting layer; cBckg is optional and skipped when null.
    /// </summary>
    public void selectLayers() {
        if (cBckg != null) {
            cBckg.GetComponent<SpriteRenderer>().sortingLayerName = "Select";
        }
        cSprite.GetComponent<SpriteRenderer>().sortingLayerName = "Select";
        cNametMesh.renderer.sortingLayerName = "Select";
        cCostMesh.renderer.sortingLayerName = "Select";
        cAtckMesh.renderer.sortingLayerName = "Select";
        cHpMesh.renderer.sortingLayerName = "Select";
    }

    public void restoreLayers() {
        if (cBckg != null) {
            cBckg.GetComponent<SpriteRenderer>().sortingLayerName = "Field";
        }
        cSprite.GetComponent<SpriteRenderer>().sortingLayerName = "Field";
        cNametMesh.renderer.sortingLayerName = "Field";
        cCostMesh.renderer.sortingLayerName = "Field";
        cAtckMesh.renderer.sortingLayerName = "Field";
        cHpMesh.renderer.sortingLayerName = "Field";
    }

    public void higligthActive() {
        // Only player cards react, and only while gameController.holdingCard is false.
        if (playerCard && !gameController.holdingCard) {
            highlighted = true;
            cHighlight.SetActive(true);
            highlightPart1.Play();
            highlightPart2.Play();
        }
    }
    public void higligthNotActive()
    {
        if (playerCard && !gameController.holdingCard) {
            highlighted = false;
            cHighlight.SetActive(false);
            // StopEmitting lets particles already emitted finish their lifetime.
            highlightPart1.Stop(false,ParticleSystemStopBehavior.StopEmitting);
            highlightPart2.Stop(false,ParticleSystemStopBehavior.StopEmitting);
        }
    }

    private void OnMouseEnter() {
        // An enemy card lights up on hover only while gController.cController.dragged is set and
        // no card is held.
        if (!playerCard && !gameController.holdingCard && gController.cController.dragged) {
            highlighted = true;
            cHighlight.SetActive(true);
        }
    }
    private void OnMouseExit() {
        // Unlike entering, leaving clears the highlight whatever the dragged flag says.
        if (!playerCard && !gameController.holdingCard) {
            highlighted = false;
            cHighlight.SetActive(false);
        }
    }
    private void summonVisuals() {
        if (cState == CardState.PreSummon) {
            // The burst is detached so it outlives its parent. It plays at the target and is
            // destroyed after its start lifetime; the trail stops emitting and is removed the same
            // way.
            summonPart.transform.position = currentTarget;
            summonPart.gameObject.transform.SetParent(null);
            summonPart.Play();
            Destroy(summonPart.gameObject,summonPart.main.startLifetime.constant);
            summonTrail.Stop(false,ParticleSystemStopBehavior.StopEmitting);
            Destroy(summonTrail.gameObject,summonTrail.main.startLifetime.constant);
        }
    }
    public void cardDestroy() {
        //Particles
        deathPart1.Play();
        deathPart2.Play();
        // The particles must be detached before Destroy(gameObject) below, or they would be
        // destroyed together with the card.
        freePartciles();

        //On death Effects
        gController.eController.instantEffectActivation(effectActivation.Activation.OnDeath,this.cGenRef,this);

        //Add to cemetery
        LinkedList<GameObject> cemetery = gController.getCemeteryList(playerCard);
        // The cemetery gets the CardGeneral object, not this field object, which is destroyed on
        // the next line.
        cemetery.AddLast(cGenRef.gameObject);

        Destroy(gameObject);
    }
    private void freePartciles() {
        impactPart1.gameObject.transform.SetParent(null);
        impactPart2.gameObject.transform.SetParent(null);
        impactPart3.gameObject.transform.SetParent(null);
        deathPart1.gameObject.transform.SetParent(null);
        deathPart2.gameObject.transform.SetParent(null);
        // Each delay reads startLifetime.constant, so it reflects the constant-mode setting of
        // that particle system.
        Destroy(impactPart1.gameObject,impactPart1.main.startLifetime.constant);
        Destroy(impactPart2.gameObject,impactPart2.main.startLifetime.constant);
        Destroy(impactPart3.gameObject,impactPart3.main.startLifetime.constant);
        Destroy(deathPart1.gameObject,deathPart1.main.startLifetime.constant);
        Destroy(deathPart2.gameObject,deathPart2.main.startLifetime.constant);
    }
}
