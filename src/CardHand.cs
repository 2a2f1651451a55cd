/*
 * Runs a card shown in the player's hand, in resurrection, or on the selection screen. gameInit,
 * resurrectInit or selectInit picks the mode and fetches the controller it needs, so one of them
 * must run before mouse input. FixedUpdate eases the card toward currentTarget, and hovering
 * enlarges and raises it. Clicking either requests a resurrection or starts a drag in the player's
 * non-combat turn. On release, gController.checkSummonPlayer decides whether the card is played or
 * sent back through orderPlayerHand.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using TMPro;

public class CardHand : MonoBehaviour
{
    [Header("Parent")]
    public CardGeneral cGenRef;

    [Header("Visuals")]
    public GameObject cBckg;
    public GameObject cSprite;
    public TextMeshPro cNametMesh;
    public TextMeshPro cCostMesh;
    public TextMeshPro cDescMesh;
    public TextMeshPro cAtckMesh;
    public TextMeshPro cHpMesh;
    public ParticleSystem constantPart;
    public ParticleSystem movePart;
    public GameObject sTemp;
    /// <summary>
    /// False on the selection screen; most mouse handlers branch on it.
    /// </summary>
    public bool inGame = true;
    /// <summary>
    /// Once selectStarted is set outside the game, FixedUpdate stops steering, so the velocity set
    /// by selectMoveTowards runs unopposed.
    /// </summary>
    public bool resurrection,selectStarted,removeSelStarted;
    /// <summary>
    /// STOP_DIST is the snap distance. The two gains scale distance into velocity. The scales
    /// enlarge a hovered card 1.75 times in game and 2 times on the selection screen. POS_TRANSFORM
    /// lifts a hovered hand card to heightLine plus 7.5.
    /// </summary>
    private const float STOP_DIST = 0.025f, TRAVEL_ADJUST = 6.67f, TRAVEL_ADJUST_SELECTED = 4.5f,
        SCALE_TRANSFORM = 1.75f, SCALE_TRANSFORM_2 = 2.0f, POS_TRANSFORM = 7.5f;
    public float heightLine;
    /// <summary>
    /// Keeps onPlayerCardUse from being called twice for the same card.
    /// </summary>
    private bool summon = false;
    private Vector2 startScale, selectScale, selectScale2;
    private Color startCostColor;
    /// <summary>
    /// Lets a cost set by changeCost before Start survive, because Start then skips resetting it to
    /// the base cost.
    /// </summary>
    private bool changedCost = false;
    public int actualCost;
    [HideInInspector]
    public Vector2 currentTarget;
    private bool payHP;
    private gameController gController;
    private selectionController sController;
    private Rigidbody2D rb;
    private Rigidbody2D getRb() {
        if (rb == null) {
            rb = GetComponent<Rigidbody2D>();
        }
        return rb;
    }

    /// <summary>
    /// Hover scales derive from the prefab scale: a scale of 1 gives 1.75 and 2.0. The starting
    /// cost colour is kept so changeCost can restore it.
    /// </summary>
    private void Awake() {
        startScale = transform.localScale;
        selectScale = startScale*(SCALE_TRANSFORM);
        selectScale2 = startScale*(SCALE_TRANSFORM_2);
        startCostColor = cCostMesh.color;
    }

    private void Start()
    {
        cNametMesh.text = cGenRef.cName;
        cAtckMesh.text = cGenRef.cAtck.ToString();
        cHpMesh.text = cGenRef.cHp.ToString();
        if (!changedCost) {
            actualCost = cGenRef.cCost;
            cCostMesh.text = cGenRef.cCost.ToString();
        }
    }
    public void changeCost(int newCost) {
        actualCost = newCost;
        cCostMesh.text = newCost.ToString();
        // Green only when cheaper than the base cost; an equal or higher cost uses the original
        // colour.
        if(newCost < cGenRef.cCost) {
            cCostMesh.color = Color.green;
        } else {
            cCostMesh.color = startCostColor;
        }
        changedCost = true;
    }
    public void gameInit() {
        inGame = true;
        gController = GetComponentInParent<gameController>();
        // heightLine is the y of the player hand marker and is only set here; resurrection cards
        // never use it.
        heightLine = gController.hMark_Player.position.y;
    }
    public void resurrectInit(bool payWithLife) {
        inGame = true;
        resurrection = true;
        // payHP is passed on to onPlayerCardResurrection when the card is clicked.
        payHP = payWithLife;
        gController = GetComponentInParent<gameController>();
    }
    public void selectInit() {
        inGame = false;
        sController = GetComponentInParent<selectionController>();
        // The collider is centred on the card and made 7 units tall, keeping its width.
        BoxCollider2D bColl = GetComponent<BoxCollider2D>();
        bColl.offset = Vector2.zero;
        bColl.size = new Vector2(bColl.size.x,7f);
    }
    public void setTarget(Vector2 target, bool teleportX = false, bool teleportY = false) {
        transform.position = new Vector2(teleportX ? target.x : transform.position.x, teleportY ? target.y : transform.position.y);
        currentTarget = target;
    }
    /// <summary>
    /// Sets the target without teleporting and sets velocity to distance times 4.5 once. It returns
    /// distance divided by speed, which is always 1/4.5, about 0.22 s, for any non-zero distance;
    /// when the card is already on the target both are zero and the result is NaN.
    /// </summary>
    public float selectMoveTowards(Vector2 target) {
        setTarget(target);
        Vector2 diffVector = (currentTarget - (Vector2)transform.position);      
        getRb().velocity = diffVector*TRAVEL_ADJUST_SELECTED;
        return diffVector.magnitude/getRb().velocity.magnitude;
    }

    void FixedUpdate() {
        // Steers in game, or on the selection screen until a selection move starts.
        if(inGame || !selectStarted) {
            Vector2 diffVector = currentTarget - (Vector2)transform.position;
            if(diffVector.magnitude > STOP_DIST) {
                // Example: 1 unit away gives 6.67 units per second, falling as the gap closes.
                getRb().velocity = (diffVector)*TRAVEL_ADJUST;
            }
            else {
                getRb().velocity = Vector2.zero;
                if (currentTarget.x != transform.position.x || currentTarget.y != transform.position.y) {
                    transform.position = currentTarget;
                }
            }
        }
    }

    public void selectLayers() {
        if (cBckg != null) {
            cBckg.GetComponent<SpriteRenderer>().sortingLayerName = "Select";
        }
        cSprite.GetComponent<SpriteRenderer>().sortingLayerName = "Select";
        cNametMesh.renderer.sortingLayerName = "Select";
        cCostMesh.renderer.sortingLayerName = "Select";
        cDescMesh.renderer.sortingLayerName = "Select";
        cAtckMesh.renderer.sortingLayerName = "Select";
        cHpMesh.renderer.sortingLayerName = "Select";
    }

    public void restoreLayers() {
        if (cBckg != null) {
            cBckg.GetComponent<SpriteRenderer>().sortingLayerName = "Hand";
        }
        cSprite.GetComponent<SpriteRenderer>().sortingLayerName = "Hand";
        cNametMesh.renderer.sortingLayerName = "Hand";
        cCostMesh.renderer.sortingLayerName = "Hand";
        cDescMesh.renderer.sortingLayerName = "Hand";
        cAtckMesh.renderer.sortingLayerName = "Hand";
        cHpMesh.renderer.sortingLayerName = "Hand";
    }

    void OnMouseEnter() {
        if(inGame) { 
            if(!gameController.holdingCard) {          
                transform.localScale = selectScale;
                Vector3 newPos = transform.position;
                // A z of -1 puts the hovered card in front of the others; mouseExitFunc sets it
                // back to 0.
                newPos.z = -1;
                transform.position = newPos;
                // Resurrection cards only grow and play particles; they are neither lifted nor
                // moved to the Select layer.
                if (!resurrection) {
                    currentTarget.y = heightLine + POS_TRANSFORM;
                    selectLayers();
                }
                constantPart.Play();
            }
        }
        else {
            // Selection hover is ignored once a selection or removal move is under way.
            if(!selectStarted && !removeSelStarted) {
                transform.localScale = selectScale2;
                selectLayers();
                constantPart.Play();
            }
        }
    }
    void OnMouseExit() {
        if (inGame) {
            if(!gameController.holdingCard) {
                mouseExitFunc();
                // orderPlayerHand lays the hand out again so the card gets back its slot target.
                gController.orderPlayerHand();
            }
        }
        else {
            mouseExitFunc();
        }
    }
    /// <summary>
    /// Undoes every change made by hovering: scale, depth, sorting layer and particles.
    /// </summary>
    public void mouseExitFunc() {
        transform.localScale = startScale;
        Vector3 newPos = transform.position;
        newPos.z = 0;
        transform.position = newPos;
        restoreLayers();
        constantPart.Stop(false,ParticleSystemStopBehavior.StopEmitting);
    }
    void OnMouseDown() {
        if(inGame) {
            // A resurrection click skips the turn check that the drag branch below applies.
            if (resurrection) {
                gController.onPlayerCardResurrection(gameObject,payHP);
            }
            else {
                if(gController.tController.playerTurn && gController.tController.subTurn != turnController.SubTurn.Combat && !gController.resurrecting)
                {
                    gController.holdCard(gameObject);           
                    // The Light2D on fMark_Player's parent stays on while a card is held;
                    // OnMouseUp turns it off.
                    gController.fMark_Player.parent.gameObject.GetComponent<Light2D>().enabled = true;
                    transform.localScale = startScale;
                    // The card jumps to the mouse's world point; the cast to Vector2 sets z to 0.
                    transform.position = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    constantPart.Play();
                    movePart.Play();
                }
            }
        }
    }
    void OnMouseUp() {
        if(inGame) {
            // The release repeats the drag's turn check, so a release outside that window leaves
            // the card held.
            if(gController.tController.playerTurn && gController.tController.subTurn != turnController.SubTurn.Combat && !gController.resurrecting)
            {
                gController.holdCard(null);
                constantPart.Stop(false,ParticleSystemStopBehavior.StopEmitting);
                movePart.Stop(false,ParticleSystemStopBehavior.StopEmitting);
                gController.fMark_Player.parent.gameObject.GetComponent<Light2D>().enabled = false;
                // Particles are freed before onPlayerCardUse so they stay alive after the card is
                // used.
                if(gController.checkSummonPlayer(this,true)) {                
                    if(!summon) {
                        summon = true;
                        freePartciles();
                        gController.onPlayerCardUse(gameObject);
                    }
                }
                else {
                    transform.localScale = startScale;
                    gController.orderPlayerHand();
                }
            }        
        }
        else {
            // On the selection screen, releasing starts the selection move unless one has already
            // started.
            if(!selectStarted) {
                sController.startSelectCard(gameObject,true);
            }
        }
    }
    void OnMouseDrag() {
        if (inGame && gController.tController.playerTurn && gController.tController.subTurn != turnController.SubTurn.Combat && !gController.resurrecting)
        {
            transform.localScale = startScale;
            transform.position = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }
    }

    /// <summary>
    /// True only strictly inside the rectangle from markCorner1 to markCorner2, which the
    /// comparisons require to be the lower-left and upper-right corners; points on an edge give
    /// false.
    /// </summary>
    private bool inBox() {
        return(transform.position.x > gController.markCorner1.position.x && transform.position.y > gController.markCorner1.position.y &&
            transform.position.x < gController.markCorner2.position.x && transform.position.y < gController.markCorner2.position.y);
    }

    private void freePartciles() {
        // Detaching lets the particles outlive the card until their timed Destroy.
        constantPart.gameObject.transform.SetParent(null);
        movePart.gameObject.transform.SetParent(null);
        Destroy(constantPart.gameObject,constantPart.main.startLifetime.constant);
        Destroy(movePart.gameObject,constantPart.main.startLifetime.constant);
    }
}
