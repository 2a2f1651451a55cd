/*
 * Holds the match state for both sides: life, mana, coins and scrap counters, plus linked lists of
 * card objects in hand, on the field and in the cemetery. It keeps the on-screen counters and card
 * positions in step with that state. The local player's actions come in through public methods
 * such as drawCard, onPlayerCardUse and onPlayerCardResurrection, and these are sent out through
 * UR.WrH.pushOutgoingMsg. Opponent actions arrive as byte arrays in messageRecieved, which
 * dispatches on an ID to the enemy-side counterparts. Every change to a hand or field list is
 * followed by the matching order method, which re-lays the cards out from a marker. Awake links
 * the controllers and resource trackers before Start sets the starting values and deals the
 * opening hands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

public class gameController : MonoBehaviour {
	[Header("Game Params")]
    public int lifePlayer, lifeEnemy;
	/// <summary>
	/// Only manaEnemy has an initializer, so the other mana values start at zero; increaseMana
	/// later overwrites both current and max mana for a side.
	/// </summary>
	public int manaPlayer, manaEnemy = 1, maxManaPlayer, maxManaEnemy;
    public int coinsPlayer, coinsEnemy;
    public int scrapPlayer, scrapEnemy;
    /// <summary>
    /// List order is table order: the node at index i is placed at its marker position plus spacing
    /// times i, so removing a node shifts every later card one slot left on the next reorder.
    /// </summary>
    private LinkedList<GameObject> cardsInHand_Player = new LinkedList<GameObject>();
    private LinkedList<GameObject> cardsOnField_Player = new LinkedList<GameObject>();
    private LinkedList<GameObject> cardsOnCemetery_Player = new LinkedList<GameObject>();
    private LinkedList<GameObject> cardsInHand_Enemy = new LinkedList<GameObject>();
    private LinkedList<GameObject> cardsOnField_Enemy = new LinkedList<GameObject>();
    private LinkedList<GameObject> cardsOnCemetery_Enemy = new LinkedList<GameObject>();
    [Header("Position Markers")]
    public Transform hMark_Player, fMark_Player;
    public Transform hMark_Enemy, fMark_Enemy;
    public Transform markCorner1, markCorner2;
    /// <summary>
    /// Each card sits 5 units to the right of the previous one, so the card at index 2 lands 10
    /// units right of its marker.
    /// </summary>
    private Vector3 spaceHand = new Vector3(5, 0, 0);
    private Vector3 spaceField = new Vector3(5, 0, 0);
    [SerializeField] private Transform deckPos_Player, deckPos_Enemy;
    public Transform facePos_Player, facePos_Enemy;
    public float handLine;
    [Header("Other")]
	[SerializeField] private GameObject testBtns;
	public TextMeshPro life_Player, life_Enemy;
    [SerializeField] private Transform life_Player_mask, life_Enemy_mask;
    [SerializeField] private resourceTokenTracker
        mana_Player, mana_Enemy,
        coins_Player, coins_Enemy;
    [SerializeField] private TextMeshPro scrap_Player, scrap_Enemy;
    public GameObject cardBack;
    public bool offlineTest;
    /// <summary>
    /// Cursor into UR.CH.playerDeck for offline draws; Start and playerDrawBtnEmulation advance it
    /// after every draw attempt, including attempts dropped because the hand is full.
    /// </summary>
    [HideInInspector] public int drawnCard;
    int cardsNum_Enemy;
    //Game constants
    const int STARTING_CARD_NUM = 5, 
        MANA_PER_TURN = 1, MANA_MAX_GAME = 10,
        COINS_MAX_GAME = 10;
    public const int 
		STARTING_LIFE = 20,
		MAX_HAND_CARDS = 6,
        MAX_FIELD_CARDS = 5;
    //Life Bar constants
    const float ONE_MASK_X = -0.14f, ZERO_MASK_X = -4.05f,
        DIST_MASK_X = 3.91f;
    //Used in order to be able to tell the agents what's up
    public static bool holdingCard;
    public GameObject heldCard;
    //Flags
    public bool resurrecting;
    //Controller Scripts
    [HideInInspector] public turnController tController;
    [HideInInspector] public combatController cController;
    [HideInInspector] public effectController eController;
    [HideInInspector] public cheatController chController;
    /// <summary>
    /// Looks up the sibling controllers on this same GameObject and gives each resource tracker a
    /// back-reference to this controller, before Start or any tracker call uses them.
    /// </summary>
    void Awake() {
        tController = GetComponent<turnController>();
        cController = GetComponent<combatController>();
        eController = GetComponent<effectController>();
        chController = GetComponent<cheatController>();

        mana_Player.gController = this;
        mana_Enemy.gController = this;
        coins_Player.gController = this;
        coins_Enemy.gController = this;
    }
    /// <summary>
    /// These getters return the live lists, not copies, so a caller that adds or removes cards must
    /// also run the matching order delegate to re-lay the cards out.
    /// </summary>
    public LinkedList<GameObject> getHandList(bool player) {
        return player ? cardsInHand_Player : cardsInHand_Enemy;
    }
    public LinkedList<GameObject> getFieldList(bool player) {
        return player ? cardsOnField_Player : cardsOnField_Enemy;
    }
    public LinkedList<GameObject> getCemeteryList(bool player) {
        return player ? cardsOnCemetery_Player : cardsOnCemetery_Enemy;
    }
    /// <summary>
    /// Returns the order method as a delegate so side-agnostic code, such as checkDeath, can re-lay
    /// out whichever side it touched.
    /// </summary>
    public Action getHandOrderFunc(bool player) {
        return player ? orderPlayerHand : orderEnemyHand;
    }
    public Action getFieldOrderFunc(bool player) {
        return player ? orderPlayerField : orderEnemyField;
    }

	void Start() {
        //Depending on which scene is loaded, true or false will be given to offlineTest
        offlineTest = UR.introScene != 0;

		//WebRTC Networking
		if(!offlineTest) {
            // Incoming messages are routed to messageRecieved only in online mode; offline play is
            // driven by the emulation buttons instead, which is why those are hidden here.
            UR.WrH.msgRecievedEvents[0] += delegate(byte[] msgRaw) { messageRecieved(msgRaw); };
            testBtns.SetActive(false); //Physical buttons are disabled
		}
        //Universal Parameters
        handLine = ((fMark_Player.position.y + hMark_Player.position.y) / 2) + 2.3f;
        lifePlayer = STARTING_LIFE; lifeEnemy = STARTING_LIFE;
        life_Player.text = "" + lifePlayer; life_Enemy.text = "" + lifeEnemy;
        // Both sides start showing one mana token while maxMana is still zero, so the first
        // increaseMana call raises max mana to 1 and refills it.
        mana_Player.changeTokenMaxCount(MANA_PER_TURN, true);
        mana_Enemy.changeTokenMaxCount(MANA_PER_TURN, true);
        // Coin and scrap displays start hidden; modifyCoins and modifyScrap reveal them only while
        // their count is positive.
        coins_Player.visuals.SetActive(false);
        coins_Enemy.visuals.SetActive(false);
        coins_Player.changeTokenMaxCount(COINS_MAX_GAME, false);
        coins_Enemy.changeTokenMaxCount(COINS_MAX_GAME, false);
        scrap_Player.transform.parent.gameObject.SetActive(false);
        scrap_Enemy.transform.parent.gameObject.SetActive(false);
        //Start each player with 5 cards
        //From test controller
        if(offlineTest) {
            // Offline mode deals from the top of playerDeck using drawnCard as the cursor, so
            // later draws continue from the sixth card.
            for(int i = 0; i < STARTING_CARD_NUM; i++) {
                drawCard(UR.CH.playerDeck[drawnCard], false);
                ++drawnCard;
            }
        }
        //From agent
        else {
            for(int i = 0; i < STARTING_CARD_NUM; i++) {
                // Online mode deals the first five entries of UR.CrH.hdb and leaves drawnCard
                // untouched.
                drawCard(UR.CrH.hdb[i], false);
            }
        }
        //Enemy just has backs of cards, same on all modes
        drawEnemyCard(STARTING_CARD_NUM, false);
        UR.SH.playCardDrawSound();
        //Update the hands of agents (does nothing for humans)
        UR.CrH.initializeState(this);
    }
    //Mana and coin management
    public void increaseMana(bool player) {
        if(player) {
            maxManaPlayer = Math.Min(maxManaPlayer + MANA_PER_TURN, MANA_MAX_GAME);
            manaPlayer = maxManaPlayer;
            mana_Player.changeTokenMaxCount(maxManaPlayer, true);
        } else {
            maxManaEnemy = Math.Min(maxManaEnemy + MANA_PER_TURN, MANA_MAX_GAME);
            manaEnemy = maxManaEnemy;
            mana_Enemy.changeTokenMaxCount(maxManaEnemy, true);
        }
    }
    /// <summary>
    /// Any shortfall is paid from coins: with 2 mana and a cost of 5, mana becomes -3, modifyCoins
    /// takes 3 coins, and mana is set to 0. A negative cost adds mana with no cap, which the cheat
    /// in message 8 relies on.
    /// </summary>
    public void spendMana(bool player, int cost) {
        if(player) {
            manaPlayer -= cost;
            if(manaPlayer < 0) {
                modifyCoins(true, manaPlayer); //Negative number, i.e., spend coins instead
                manaPlayer = 0;
            }
            mana_Player.changeTokenState(manaPlayer);
        } else {
            manaEnemy -= cost;
            if(manaEnemy < 0) {
                modifyCoins(false, manaEnemy); //Ibid
                manaEnemy = 0;
            }
            mana_Enemy.changeTokenState(manaEnemy);
        }
        UR.SH.playManaSpendSound();
    }
    /// <summary>
    /// Healing is capped at STARTING_LIFE, but damage is not floored, so the stored life can go
    /// negative while the text shows "0". When life reaches zero, the game-over state is set in the
    /// branch, and the disconnect and scene change follow once the display has been updated.
    /// </summary>
    public void modifyLife(bool player, int amount) {
        bool over = false;
        if(player) {
            lifePlayer = Math.Min(lifePlayer + amount, STARTING_LIFE);
            if(lifePlayer > 0) life_Player.text = "" + lifePlayer;
            else {life_Player.text = "0"; gameOverController.GameState = gameOverController.GameOverState.Lose; over = true;}
            // Mask x follows the life-bar formula above, applied to the already-capped life value;
            // the y position is kept.
            life_Player_mask.position = new Vector2(2 * (ZERO_MASK_X + DIST_MASK_X * (lifePlayer / (float)STARTING_LIFE)), life_Player_mask.position.y);
        } else {
            lifeEnemy = Math.Min(lifeEnemy + amount, STARTING_LIFE);
            if(lifeEnemy > 0) life_Enemy.text = "" + lifeEnemy;
            else {life_Enemy.text = "0"; gameOverController.GameState = gameOverController.GameOverState.Win; over= true;}
            life_Enemy_mask.position = new Vector2(2 * (ZERO_MASK_X + DIST_MASK_X * (lifeEnemy / (float)STARTING_LIFE)), life_Enemy_mask.position.y);
        }
        //Ending the game in our little menu
        if(over) {
            UR.WrH.disconnectWebRTC();
            UR.inBase(true);
            GetComponent<changeScene>().changeSceneTo("gameOverScene");
        }
    }
    /// <summary>
    /// Coins are capped at COINS_MAX_GAME but not floored. When the count drops to zero or below,
    /// the tokens are hidden and the token state is left as it was. The sound is chosen by the sign
    /// of amount.
    /// </summary>
    public void modifyCoins(bool player, int amount) {
        if(player) {
            coinsPlayer = Math.Min(coinsPlayer + amount, COINS_MAX_GAME);
            if(coinsPlayer > 0) {
                coins_Player.changeTokenState(coinsPlayer);
                coins_Player.visuals.SetActive(true);
            } else {
                coins_Player.visuals.SetActive(false);
            }
        } else {
            coinsEnemy = Math.Min(coinsEnemy + amount, COINS_MAX_GAME);
            if(coinsEnemy > 0) {
                coins_Enemy.changeTokenState(coinsEnemy);
                coins_Enemy.visuals.SetActive(true);
            } else {
                coins_Enemy.visuals.SetActive(false);
            }
        }
        UR.SH.playModifyCoinsSound(amount >= 0);
    }
    /// <summary>
    /// Scrap has no upper cap; its display is shown only while the total is positive.
    /// </summary>
    public void modifyScrap(bool player, int amount) {
        if(player) {
            scrapPlayer += amount;
            if(scrapPlayer > 0) {
                scrap_Player.text = "" + scrapPlayer;
                scrap_Player.transform.parent.gameObject.SetActive(true);
            } else {
                scrap_Player.transform.parent.gameObject.SetActive(false);
            }
        } else {
            scrapEnemy += amount;
            if(scrapEnemy > 0) {
                scrap_Enemy.text = "" + scrapEnemy;
                scrap_Enemy.transform.parent.gameObject.SetActive(true);
            } else {
                scrap_Enemy.transform.parent.gameObject.SetActive(false);
            }
        }
        UR.SH.playScrapModifySound(amount >= 0);
    }
    //Order positions of cards
    public void orderPlayerHand() {
        genericOrder(cardsInHand_Player, hMark_Player.position, spaceHand, 
            (GameObject obj, Vector3 o, Vector3 s, int iter) => { obj.GetComponent<CardHand>().setTarget(o + s * iter, false, false); });
    }
    public void orderPlayerField() {
        genericOrder(cardsOnField_Player, fMark_Player.position, spaceField,
            (GameObject obj, Vector3 o, Vector3 s, int iter) => { obj.GetComponent<CardField>().setTarget(o + s * iter, false, false); });
    }
    public void orderEnemyHand() {
        genericOrder(cardsInHand_Enemy, hMark_Enemy.position, spaceHand, 
            (GameObject obj, Vector3 o, Vector3 s, int iter) => { obj.GetComponent<enemyBackCard>().setTarget(o + s * iter, false, false); });
    }
    public void orderEnemyField() {
        genericOrder(cardsOnField_Enemy, fMark_Enemy.position, spaceField,
            (GameObject obj, Vector3 o, Vector3 s, int iter) => { obj.GetComponent<CardField>().setTarget(o + s * iter, false, false); });
    }
    /// <summary>
    /// Walks the list from the head and passes each node's index to the action. An empty list
    /// returns early because list.First would be null.
    /// </summary>
    private void genericOrder(LinkedList<GameObject> list, Vector3 origin, 
            Vector3 spacing, Action<GameObject, Vector3, Vector3, int> a) {
        if(list.Count == 0) return;
        LinkedListNode<GameObject> node = list.First;
        a(node.Value, origin, spacing, 0);
        for(int i = 1; i < list.Count; i++) {
            node = node.Next;
            a(node.Value, origin, spacing, i);
        }
    }
    public void drawCard(int id, bool playSound = true) {
        // Card ids of 40 or more are logged and rejected before the hand limit is checked.
        if(id >= 40) { UR.debug("" + id); return; };
        //Hand Limit of 6 cards max
        if(cardsInHand_Player.Count >= MAX_HAND_CARDS) return;
        
        //Get Card, instantiate a copy, and add it to the appropriate collection (Player or Enemy)
        GameObject newCard = Instantiate(UR.CH.cards[id].GetComponent<CardGeneral>().cHandRef.gameObject,
            deckPos_Player.position, Quaternion.identity, transform);
        // The new card is spawned at the deck marker and appended last; the reorder below then
        // gives it the rightmost hand slot.
        cardsInHand_Player.AddLast(newCard);
        //Tell the card it's been added
        newCard.GetComponent<CardHand>().gameInit();
        //Refresh the Order
        orderPlayerHand();
        //SFX
        if(playSound) UR.SH.playCardDrawSound();
    }
    /// <summary>
    /// Adds up to n face-down backs but stops at MAX_HAND_CARDS. The reorder and sound still run
    /// even if no card was added.
    /// </summary>
    public void drawEnemyCard(int n = 1, bool playSound = true) {
        for(int i = 0; i < n; i++) {
            //Hand Limit of 6 cards max
            if(cardsInHand_Enemy.Count >= MAX_HAND_CARDS) break;
            
            //Get card, instantiate a copy, and add it to the appropriate collection
            cardsInHand_Enemy.AddLast(Instantiate(cardBack, 
                deckPos_Enemy.position, Quaternion.identity, transform));
        }

        //Refresh the Order
        orderEnemyHand();
        //SFX
        if(playSound) UR.SH.playCardDrawSound();
    }
    /// <summary>
    /// Passing null means the card was released; the static flag, the held reference and the effect
    /// controller's targets are all updated together.
    /// </summary>
    public void holdCard(GameObject hCard) {
        bool holding = hCard != null;
        holdingCard = holding;
        heldCard = hCard;
        //Update possible targets
        eController.updateHoldTargets(holding);
    }
    /// <summary>
    /// The card must be dropped inside the play box and the field must have room. Affordability
    /// counts coins as well as mana: with 2 mana, 3 coins and a cost of 5 it returns true, matching
    /// how spendMana pays the shortfall. The blink only fires for an unaffordable card, not for a
    /// bad drop spot.
    /// </summary>
    public bool checkSummonPlayer(CardHand cH, bool blink) {
        //If there's space in the field
        bool space = cardsOnField_Player.Count < MAX_FIELD_CARDS;
        bool spot = inBox(cH.transform);
        if(!space || !spot) return false;
        //Check if player has enough mana
        bool mana = manaPlayer + coinsPlayer >= cH.actualCost;
        //Blink
        if(blink && !mana) blinkMana();
        return mana;
    }
    public void blinkMana() { mana_Player.blink(); }
    public bool checkResurrectionPlayer() {
        return cardsOnField_Player.Count < MAX_FIELD_CARDS;
    }
    /// <summary>
    /// Strict bounds check; markCorner1 must be the lower-left corner and markCorner2 the
    /// upper-right, and a card exactly on an edge counts as outside.
    /// </summary>
    private bool inBox(Transform obj) {
        return obj.position.x > markCorner1.position.x && obj.position.y > markCorner1.position.y
            && obj.position.x < markCorner2.position.x && obj.position.y < markCorner2.position.y;
    }
    /// <summary>
    /// The order of steps matters: the outgoing message needs the card's hand index, so it is built
    /// before the card leaves the hand, and the hand instance is destroyed last because cH and cGen
    /// are read throughout.
    /// </summary>
    public void onPlayerCardUse(GameObject usedCard) {
        //On card use by the player
        Vector2 targetPos = new Vector2(usedCard.transform.position.x, usedCard.transform.position.y);
        CardField cF = null;
        //Get ID
        CardHand cH = usedCard.GetComponent<CardHand>();
        CardGeneral cGen = cH.cGenRef;

        //Send card use signal over WebRTC (2)
        if(!offlineTest) UR.WrH.pushOutgoingMsg(2, 0, new byte[] { (byte)cGen.cId,
            (byte)findPosList(cardsInHand_Player, usedCard), (byte)cH.actualCost, 
            eController.nearestTeam ? (byte)1 : (byte)0, (byte)eController.nearestPos});

        //Spend Money
        spendMana(true, cH.actualCost);

        //Remove from hand
        cardsInHand_Player.Remove(usedCard);
        orderPlayerHand();

        //If the tag doesn't exist OR is set to false, instantiate this card's
        //equivalent in the field IF there is space in the field
        if(cGen.GetComponent<effectActivation>() == null
            || (cGen.GetComponent<effectActivation>() != null
            && !cGen.GetComponent<effectActivation>().isSpell)) {
            GameObject newField = Instantiate(cGen.cFieldRef.gameObject,
                targetPos, Quaternion.identity, transform);
            //Increase count
            cardsOnField_Player.AddLast(newField);
            cF = newField.GetComponent<CardField>();
            cF.setPlayerCard(true);
            //Refresh the Order
            orderPlayerField();
        }
        
        //Tell the card it's been summoned
        cGen.cPlayer = true;
        // The on-summon effect is scheduled after the field card exists, so it receives the new
        // CardField, or null for spells.
        eController.delayedEffectActivation(effectActivation.Activation.OnSummon, cGen, cF);

        //Destroy the hand instance after all logic related to it is finished
        Destroy(usedCard);
    }
    /// <summary>
    /// Removes the card from the cemetery and optionally pays its base cost in life; with a cCost
    /// of 3, life drops by 3 through modifyLife, which can end the game. The card is then placed on
    /// the field, the cemetery selection objects are cleared, and message 11 is sent.
    /// </summary>
    public void onPlayerCardResurrection(GameObject usedCard, bool payWithLife) {
        //On card resurrection by the player
        UR.SH.playReviveSound();
        resurrecting = false;
        Vector2 targetPos = new Vector2(usedCard.transform.position.x, usedCard.transform.position.y);
        //Get ID
        CardGeneral cGen = usedCard.GetComponent<CardHand>().cGenRef;

        //Remove from Cemetery
        cardsOnCemetery_Player.Remove(cGen.gameObject);
        if(payWithLife) modifyLife(true, -cGen.cCost);

        //Instantiate this card's equivalent in the field
        GameObject newField = Instantiate(cGen.cFieldRef.gameObject,
            targetPos, Quaternion.identity, transform);
        //Increase count
        cardsOnField_Player.AddLast(newField);
        newField.GetComponent<CardField>().setPlayerCard(true);
            //Refresh the Order
        orderPlayerField();
        
        //Tell the card it's been summoned
        cGen.cPlayer = true;
        //Reset cemetery selection (any send to back and emerge)
        foreach(GameObject obj in eController.cemeterySelection) {
            Destroy(obj);
        }
        eController.cemeterySelection.Clear();

        //Send card resurrection signal over WebRTC (11)
        UR.WrH.pushOutgoingMsg(11, 0, new byte[] { (byte)newField.GetComponent<CardField>().cGenRef.cId,
            payWithLife ? (byte)1 : (byte)0 });
    }
    /// <summary>
    /// Enemy mirror of resurrection without the message or selection cleanup; the field card spawns
    /// at the origin and orderEnemyField moves it to its slot.
    /// </summary>
    private void onEnemyCardResurrection(CardGeneral cGen, bool payWithLife) {
        UR.SH.playReviveSound();
        cardsOnCemetery_Enemy.Remove(cGen.gameObject);
        if(payWithLife) modifyLife(false, -cGen.cCost);
        GameObject newField = Instantiate(cGen.cFieldRef.gameObject,
            Vector3.zero, Quaternion.identity, transform);
        cardsOnField_Enemy.AddLast(newField);
        newField.GetComponent<CardField>().setPlayerCard(false);
        orderEnemyField();
        cGen.cPlayer = false;
    }
    //Online function
    public void onEnemyCardUse(uint cardID, byte posInHand, byte costClain,
        byte targetField, byte targetPos) {
        // Rejects unknown card ids and hand positions past the enemy hand size, which keeps
        // findInList within the list.
        if(!isCardId(cardID) || posInHand >= cardsInHand_Enemy.Count) {
            UR.debugError("RECIEVED INVALID CARD USE");
            return;
        }
        // A targetField of 1 sets nearestTeam_Enemy to false and any other value sets it to true,
        // the inverse of the flag the sender encoded from its own nearestTeam.
        eController.nearestTeam_Enemy = !(targetField == 1);
        eController.nearestPos_Enemy = targetPos;
        //Remove from hand (instance destroyed after all logic)
        GameObject usedCard = findInList(cardsInHand_Enemy, posInHand);
        // The enemy card's position is read before the back is destroyed, so the field card
        // appears where the back was.
        Vector2 targetPos_ = new Vector2(usedCard.transform.position.x, usedCard.transform.position.y);
        cardsInHand_Enemy.Remove(usedCard);
        Destroy(usedCard);
        orderEnemyHand();

        //Get ID
        CardGeneral cGen = UR.CH.cards[cardID].GetComponent<CardGeneral>();
        CardField cF = null;

        //Spend Money
        if(costClain == 255) spendMana(false, cGen.cCost);
        else spendMana(false, costClain);

        //If the tag doesn't exist OR is set to false, instantiate this card's
        //equivalent in the field IF there is space in the field
        if(cGen.GetComponent<effectActivation>() == null
            || (cGen.GetComponent<effectActivation>() != null
            && !cGen.GetComponent<effectActivation>().isSpell)) {
            GameObject newField = Instantiate(cGen.cFieldRef.gameObject,
                targetPos_, Quaternion.identity, transform);
            //Increase count
            cardsOnField_Enemy.AddLast(newField);
            cF = newField.GetComponent<CardField>();
            cF.setPlayerCard(false);
            //Refresh the Order
            orderEnemyField();
        }

        //Tell the card it's been summoned
        cGen.cPlayer = false;
        eController.delayedEffectActivation(effectActivation.Activation.OnSummon, cGen, cF);
    }
    //Use these as buttons to test game without need for agent or another player
    //When WebRTC is not ready
    public void playerDrawBtnEmulation() {
        // Draws only on the player's turn and advances drawnCard even if the hand limit dropped
        // the draw.
        if(tController.playerTurn) {
            drawCard(UR.CH.playerDeck[drawnCard]);
            ++drawnCard;
        }
    }
    public void drawEnemyCardBtnEmulation() {
        drawEnemyCard();
    }
    /// <summary>
    /// Takes a long, so both the uint card ids and the raw message bytes passed in convert to it
    /// without a cast.
    /// </summary>
    private bool isCardId(long id) {
        return id >= 0 && id < UR.CH.cards.Count();
    }
    public void onEnemyCardUseBtnEmulation() {
        int[] cardArr = { 0,1,2,3,4,5,6,7 };
        // Random.Range with int arguments excludes the upper bound, so p is 0 through 7 and picks
        // one of the eight listed ids.
        int p = UnityEngine.Random.Range(0, cardArr.Length);
        onEnemyCardUse((uint)cardArr[p], 
            0, 255,
            0, 0);
    }
	//Call this function to message enemy, where the message will be a byte array, where
	//for [i] in message, each byte is a parameter storing a number of functions
	//Function ID's 0 to 30 are reserved for case-specific online messages where one or more
	//of the byte parameters may not be used
	//Function ID 31 is reserved to all messages that require "specialized therapy,"
	//Meaning that, whatever the case may be, there's a rule for each allowed case.
	//We don't call the function directly, however. Instead, we use the Event List
	//that is provided by the WebRTC service, which is asynchronous.
	public void messageRecieved(byte[] msg) {
		//Message Format:
		//0, 1, 2, 3      4, 5, 6, 7        8 to Max
		//Negotiation     SEQ ID           Actual Data (Cum max 8 bytes)
		//(Done by Error  Sequence ID of   Divided as follows:
		//Handler)        Message          0-3 : Function Pointer
		//								 4-7 : Seq ID of context message
		// 								4 to Max : Function Parameters
		if(msg.Length >= 8 && msg.Length <= UR.WrH.getMaxMsgSize()) {
            switch(BitConverter.ToUInt32(msg, 4)) {
                case 1:
                    drawEnemyCard();
                    break;
                case 2:
                    // Message 2 reads bytes 12 to 16, so any message of 16 bytes or fewer is
                    // rejected.
                    if(msg.Length <= 8+8) { UR.debugError("RECIEVED INVALID ACTION LENGTH"); break; }
                    onEnemyCardUse(msg[8+4], msg[8+5], msg[8+6], msg[8+7], msg[8+8]);
                    break;
                case 3:
                    // Attack parameters are bytes 12 and 13, so the message must be at least 14
                    // bytes.
                    if(msg.Length <= 8+5) { UR.debugError("RECIEVED INVALID ACTION LENGTH"); break; }
                    cController.enemyAttack(msg[8+4], msg[8+5]);
                    break;
                case 4:
                    tController.enemyNextPhase();
                    break;
                case 5:
                    if(msg.Length <= 8+4) { UR.debugError("RECIEVED INVALID ACTION LENGTH"); break; }
                    tController.enemyEndTurn(msg[8+4]);
                    break;
                //Cheats
                case 6:
                    drawEnemyCard();
                    chController.cheatTimer();
                    break;
                case 7:
                    // Cheat messages apply the opponent's gain to the enemy side; mana is added by
                    // spending a negative amount, so it can go above max mana.
                    modifyLife(false, chController.hpGain);
                    chController.cheatTimer();
                    break;
                case 8:
                    spendMana(false, -chController.manaGain);
                    chController.cheatTimer();
                    break;
                case 9:
                    if(msg.Length <= 8+4) { UR.debugError("RECIEVED INVALID ACTION LENGTH"); break; }
                    // A flag byte of 1 deals 99 damage to every player field card, then runs death
                    // checks on both fields before the marks change; any other value only changes
                    // the marks.
                    if(msg[8+4] == 1) {
                        UR.SH.playCrabSound();
                        if(getFieldList(true).Count != 0) {
                            //CardField id in the field
                            LinkedListNode<GameObject> cF = getFieldList(true).First;
                            cF.Value.GetComponent<CardField>().cHp -= 99;
                            for(int i = 1; i < getFieldList(true).Count; i++) {
                                cF = cF.Next;
                                cF.Value.GetComponent<CardField>().cHp -= 99;
                            }
                            checkDeath(true);
                            checkDeath(false);
                        }
                        chController.changeMarks(false);
                    } else chController.changeMarks(true);
                    break;
                case 10:
                    chController.cheatSuccessPlayer();
                    break;
                case 11:
                    // Validates both the length (bytes 12 and 13 needed) and the card id before
                    // indexing UR.CH.cards.
                    if(msg.Length <= 8+5 || !isCardId(msg[8+4])) { UR.debugError("RECIEVED INVALID CARD RESURRECTION"); break; }
                    onEnemyCardResurrection(UR.CH.cards[msg[8+4]].
                        GetComponent<CardGeneral>(), msg[8+5] == 1);
                    break;
				default: UR.debugError("RECIEVED INVALID ACTION ID");
					break;
			}
			return;
		}
	}
    /// <summary>
    /// Steps pos nodes from the head, so pos 2 makes two Next moves. The caller must keep pos below
    /// Count, as onEnemyCardUse does.
    /// </summary>
    public GameObject findInList(LinkedList<GameObject> list, int pos) {
        LinkedListNode<GameObject> node = list.First;
        if(pos == 0) return node.Value;
        for(int i = 1; i < pos+1; i++) node = node.Next;
        return node.Value;
    }
    /// <summary>
    /// Returns the zero-based index of obj, or -1 if it is not in the list; the head is read before
    /// the loop, so the list must not be empty.
    /// </summary>
    public int findPosList(LinkedList<GameObject> list, GameObject obj) {
        LinkedListNode<GameObject> node = list.First;
        if(node.Value.Equals(obj)) return 0;
        for(int i = 1; i < list.Count; i++) {
            node = node.Next;
            if(node.Value.Equals(obj)) return i;
        }
        return -1;
    }
    /// <summary>
    /// Removes every field card with hp at or below zero, then re-lays out the survivors.
    /// </summary>
    public void checkDeath(bool playerField) {
        LinkedList<GameObject> list = getFieldList(playerField);
        if(list.Count == 0) return;
        //Iterate over a doubly linked list
        int l = list.Count;
        LinkedListNode<GameObject> node = list.First;
        CardField cF;
        // The scan starts at the second node. After removing a dead card it steps back to that
        // node's predecessor, so the next Next lands on the card that followed the removed one.
        for(int i = 1; i < l; i++) {
            node = node.Next;
            cF = node.Value.GetComponent<CardField>();
            //Death!
            if(cF.cHp <= 0) {
                LinkedListNode<GameObject> toSet = node.Previous;
                list.Remove(cF.gameObject);
                node = toSet;
                cF.cardDestroy();
            }
        }
        // The head has no predecessor to step back to, so it is checked separately after the scan.
        node = list.First;
        cF = node.Value.GetComponent<CardField>();
        if(cF.cHp <= 0) {
            list.Remove(node);
            cF.cardDestroy();
        }
        //Reorder cards
        getFieldOrderFunc(playerField)();
    }
}
