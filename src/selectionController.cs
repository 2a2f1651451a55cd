/*
 * Builds the deck-selection screen: a scrollable grid of card copies for the chosen factions, a
 * list of picked names on the canvas, and the final write of the picks into UR.CH.playerDeck.
 * Start lays out four copies of each matching card, preselects a stored deck for the faction
 * choice and sizes the scroll range. A pick flies a copy to its list slot; when it lands,
 * endSelectCard swaps it for a CardSelect name entry, and returnSelected or resetSelection undo
 * that. selectedNum counts both landed and moving picks, so slots and the deck limit stay right
 * while cards travel. doneSelection writes the deck and loads queueScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;

/// <summary>
/// Holds ten serialized card-id lists, one per single faction and one per faction pair, which
/// selectPreConfDeck reads. Each getter returns the stored list itself, so changes made through it
/// alter the stored data.
/// </summary>
[System.Serializable]
public class PreConfDecks
{
    [SerializeField]
    private List<int> piratePreConfDeck;
    public List<int> PiratePreConfDeck
    {
        get { return piratePreConfDeck; }
    }

    [SerializeField]
    private List<int> builderPreConfDeck;
    public List<int> BuilderPreConfDeck
    {
        get { return builderPreConfDeck; }
    }

    [SerializeField]
    private List<int> noblessePreConfDeck;
    public List<int> NoblessePreConfDeck
    {
        get { return noblessePreConfDeck; }
    }

    [SerializeField]
    private List<int> nightwalkersPreConfDeck;
    public List<int> NightwalkersPreConfDeck
    {
        get { return nightwalkersPreConfDeck; }
    }


    [SerializeField]
    private List<int> pirateBuilderPreConfDeck;
    public List<int> PirateBuilderPreConfDeck
    {
        get { return pirateBuilderPreConfDeck; }
    }

    [SerializeField]
    private List<int> pirateNoblessePreConfDeck;
    public List<int> PirateNoblessePreConfDeck
    {
        get { return pirateNoblessePreConfDeck; }
    }

    [SerializeField]
    private List<int> pirateNightwalkerPreConfDeck;
    public List<int> PirateNightwalkerPreConfDeck
    {
        get { return pirateNightwalkerPreConfDeck; }
    }

    
    [SerializeField]
    private List<int> builderNoblessePreConfDeck;
    public List<int> BuilderNoblessePreConfDeck
    {
        get { return builderNoblessePreConfDeck; }
    }

    [SerializeField]
    private List<int> builderNightwalkerPreConfDeck;
    public List<int> BuilderNightwalkerPreConfDeck
    {
        get { return builderNightwalkerPreConfDeck; }
    }


    [SerializeField]
    private List<int> noblesseNightwalkerPreConfDeck;
    public List<int> NoblesseNightwalkerPreConfDeck
    {
        get { return noblesseNightwalkerPreConfDeck; }
    }
}



public class selectionController : MonoBehaviour
{
    [SerializeField] private GameObject selectedNamePrefab;
    [SerializeField] private Transform selectMark;
    [SerializeField] private GameObject canvas;
    [SerializeField] private GameObject cam;
    [SerializeField] private Scrollbar scroll;
    [SerializeField] private Button doneBtn;
    [SerializeField] private GameObject emptyObj;

    /// <summary>
    /// Top of the picked-name list; getProperSelPos measures every slot from this point.
    /// </summary>
    public Transform placeMark;
    /// <summary>
    /// Grid spacing for the card copies: 5.5 units per column and 8 units per row.
    /// </summary>
    private Vector3 spaceSelect = new Vector3(5.5f, 8, 0);
    /// <summary>
    /// Number of slots taken, counting name entries plus moving picks. startSelectCard uses it both
    /// as the next slot index and for the deck limit.
    /// </summary>
    public int selectedNum;
    // Picks still moving to their place, with no name entry yet.
    private int movingPicks = 0;
    /// <summary>
    /// Distance the camera travels down at scroll value 1. A value of zero or less means there is
    /// no scrolling.
    /// </summary>
    private float maxCameraScroll;
    public string filter = "";

    private const int cardReps = 4;
    private const int MAX_COLS = 8;
    private const float SEL_Y_SPACE = 1.15f;

    /// <summary>
    /// Every copy built in Start, in build order. Picked copies stay in the list, inactive, so each
    /// copy keeps its grid slot by index.
    /// </summary>
    [SerializeField] private List<GameObject> preSelCardsList;
    /// <summary>
    /// Name entries, kept in slot order.
    /// </summary>
    private LinkedList<GameObject> selNamesList;

    [SerializeField]
    [Space]
    private PreConfDecks preConfDecks;

    void Start()
    {
        doneBtn.interactable = false;

        preSelCardsList = new List<GameObject>();
        selNamesList = new LinkedList<GameObject>();

        int row = 0;
        int col = 0;
        // cId / 10 gives the faction number, so ids 20–29 belong to faction 2.
        for (int j = 0; j < UR.CH.cards.Length; j++)
        {
            int cFac = UR.CH.cards[j].GetComponent<CardGeneral>().cId / 10; //Wichtige Info wegen weglassen validation
            if (cFac == UR.chosenFaction[0] || cFac == UR.chosenFaction[1])
            {
                for (int i = 0; i < cardReps; i++)
                {
                    // Copies fill rows of MAX_COLS from left to right. The eleventh copy (index
                    // 10) lands at col 2, row 1, which is 11 units right of selectMark and 8 units
                    // below it.
                    Vector3 pos = new Vector3(selectMark.position.x + col * spaceSelect.x, selectMark.position.y - row * spaceSelect.y);
                    Instantiate(emptyObj, pos, Quaternion.identity, transform);
                    GameObject card = Instantiate(UR.CH.cards[j].GetComponent<CardGeneral>().cHandRef.gameObject, pos, Quaternion.identity, transform);
                    card.GetComponent<CardHand>().selectInit();

                    preSelCardsList.Add(card);

                    col++;
                    if (col >= MAX_COLS)
                    {
                        col = 0;
                        row++;
                    }
                }
            }
        }
        orderPreSelected();
        // Needs preSelCardsList to be filled first, since the stored deck is picked from those
        // copies.
        selectPreConfDeck();

        // 1080 / (8 × 4 × 8) = 4.22, floored to 4, so the range is 8 units for each row beyond the
        // fourth. For example, 80 copies make 10 rows, giving 8 × (10 − 4) = 48.
        maxCameraScroll = (float)(spaceSelect.y * (System.Math.Ceiling((double)preSelCardsList.Count / MAX_COLS) - System.Math.Floor(1080 / (spaceSelect.y * (cardReps * MAX_COLS)))));

        // When every row fits, the scrollbar is hidden and the mouse wheel leaves it alone (see
        // Update).
        if (maxCameraScroll > 0)
        {
            scroll.onValueChanged.AddListener((val) => camScroll(val));
        }
        else
        {
            scroll.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Sends every copy, picked or not, toward the slot given by its list index. A copy put back by
    /// returnSelected or resetSelection moves home from the name list this way.
    /// </summary>
    private void orderPreSelected()
    {
        if (preSelCardsList.Count == 0)
        {
            return;
        }
        int row = 0;
        int col = 0;
        for (int i = 0; i < preSelCardsList.Count; i++)
        {
            preSelCardsList[i].GetComponent<CardHand>().selectMoveTowards(new Vector2(selectMark.position.x + col * spaceSelect.x, selectMark.position.y - row * spaceSelect.y));
            col++;
            if (col >= MAX_COLS)
            {
                col = 0;
                row++;
            }
        }
    }


    private void selectPreConfDeck()
    {
        UR.SH.playCardDrawSound();

        // For each id, takes the first copy with that cId not already taken in this call. Taken
        // copies are tracked by hash code, so a repeated id gets the next copy; an id with no copy
        // left, such as a fifth copy when cardReps is 4, is skipped.
        void pickCards(List<int> cardIds)
        {
            List<int> selectedCards = new List<int>();

            foreach(int cardId in cardIds)
            {

                GameObject searchedCard = preSelCardsList.Find((card) =>   // first is the findfunc, second is the already included list
                    !selectedCards.Contains(card.GetHashCode()) &&    //filter the hashes already included
                    (card.GetComponent<CardHand>().cGenRef.cId == cardId));     //filter the card itself

                if (searchedCard != null) {
                    selectedCards.Add(searchedCard.GetHashCode());
                    // Picks go through startSelectCard without sound, so the deck limit and slot
                    // order apply just as for clicks.
                    startSelectCard(searchedCard, false);
                }
            }
        }

        // A single faction leaves -1 in one slot, so Max() yields the chosen faction.
        if (UR.chosenFaction.Contains(-1))  //single faction, in either slot
        {
            switch(UR.chosenFaction.Max())
            {
                case 0: //Pirate
                    pickCards(preConfDecks.PiratePreConfDeck);
                    return;

                case 1: //Builder
                    pickCards(preConfDecks.BuilderPreConfDeck);
                    return;

                case 2: //Nobility
                    pickCards(preConfDecks.NoblessePreConfDeck);
                    return;

                case 3: //Nightwalkers
                    pickCards(preConfDecks.NightwalkersPreConfDeck);
                    return;

                default:
                    return;
            }
        }
        else  //two factions
        {
            // Pairs are matched by their lower faction first: 0 with 1, 2 or 3, then 1 with 2 or
            // 3. When neither 0 nor 1 is present, the pair is taken to be 2 and 3.
            if(UR.chosenFaction.Contains(0))
            {   //Pirate
                if (UR.chosenFaction.Contains(1))       
                {   //Builder
                    pickCards(preConfDecks.PirateBuilderPreConfDeck);
                    return;
                }
                else if (UR.chosenFaction.Contains(2))   
                {   //Nobility
                    pickCards(preConfDecks.PirateNoblessePreConfDeck);
                    return;
                }
                else if (UR.chosenFaction.Contains(3))   
                {   //Nightwalkers
                    pickCards(preConfDecks.PirateNightwalkerPreConfDeck);
                    return;
                }
            }
            else if (UR.chosenFaction.Contains(1))  //Builder
            {   
                if (UR.chosenFaction.Contains(2))   
                {   //Nobility
                    pickCards(preConfDecks.BuilderNoblessePreConfDeck);
                    return;
                }
                else if (UR.chosenFaction.Contains(3))   
                {   //Nightwalkers
                    pickCards(preConfDecks.BuilderNightwalkerPreConfDeck);
                    return;
                }
            }
            else //Nobility and Nightwalkers
            {
                pickCards(preConfDecks.NoblesseNightwalkerPreConfDeck);
                return;
            }
        }

    }


    /// <summary>
    /// Slots 0–19 form a column at placeMark.x − 1.5, and slots from 20 on form a second column at
    /// +3.5; both step 1.15 down, so slot 23 sits 3.5 right and 3.45 down. The y also subtracts
    /// scroll.value × maxCameraScroll, the same amount camScroll moves the camera.
    /// </summary>
    private Vector2 getProperSelPos(int n)
    {
        if (n < 20)
        {
            return new Vector2(placeMark.position.x - 1.5f, placeMark.position.y - SEL_Y_SPACE * (n)- scroll.value * maxCameraScroll);
        }
        else
        {
            return new Vector2(placeMark.position.x + 3.5f, placeMark.position.y - SEL_Y_SPACE * (n-20)- scroll.value * maxCameraScroll);
        }
    }
    
    /// <summary>
    /// Moves each entry to the slot of its list position, which closes gaps, then recomputes
    /// selectedNum.
    /// </summary>
    private void orderSelected()
    {
        if (selNamesList.Count != 0)
        {
            LinkedListNode<GameObject> node = selNamesList.First;
            node.Value.transform.position = Camera.main.WorldToScreenPoint(getProperSelPos(0));
            for (int j = 1; j < selNamesList.Count; j++)
            {
                node = node.Next;
                node.Value.transform.position = Camera.main.WorldToScreenPoint(getProperSelPos(j));
            }
        }
        selectedNum = selNamesList.Count + movingPicks;
    }

    public void startSelectCard(GameObject selectedCard, bool sound)
    {
        // selectedNum already counts moving picks, so rapid picks stop at DECK_SIZE_MAX.
        if (selectedNum < cardHandler.DECK_SIZE_MAX)
        {
            if(sound)
                UR.SH.playCardDrawSound();

            selectedCard.GetComponent<CardHand>().selectStarted = true;
            selectedCard.GetComponent<CardHand>().mouseExitFunc();
            // The slot is fixed now from selectedNum. selectMoveTowards returns the travel time
            // that endSelectCard waits for.
            Vector2 target = getProperSelPos(selectedNum);
            float timer = selectedCard.GetComponent<CardHand>().selectMoveTowards(target);
            StartCoroutine(endSelectCard(selectedCard, target, timer));
            selectedNum++;
            movingPicks++;

        }
    }

    IEnumerator endSelectCard(GameObject selectedCard, Vector2 target, float timer)
    {
        // The screen point is taken before the wait, so it uses the scroll position at pick time.
        Vector2 canvasTarger = Camera.main.WorldToScreenPoint(target);

        yield return new WaitForSeconds(timer);
        selectedCard.GetComponent<CardHand>().selectStarted = false;
        GameObject selNameObj = Instantiate(selectedNamePrefab, canvasTarger, Quaternion.identity, canvas.transform);
        selNameObj.GetComponent<CardSelect>().initS(selectedCard, this);
        selNamesList.AddLast(selNameObj);
        movingPicks--;
        // Entries returned while this card moved leave gaps that are closed now.
        orderSelected();

        // The copy is hidden only after its entry exists; returnSelected shows it again.
        selectedCard.SetActive(false);

        int numSelectedNames = selNamesList.Count;
        // Done is enabled only for DECK_SIZE_MIN to DECK_SIZE_MAX entries inclusive, and moving
        // picks do not count toward this.
        doneBtn.interactable = !(numSelectedNames > cardHandler.DECK_SIZE_MAX || numSelectedNames < cardHandler.DECK_SIZE_MIN);
    }

    /// <summary>
    /// Places the copy where its entry sat on screen, so orderPreSelected moves it from there back
    /// to its grid slot. The entry is destroyed last because its position is read first.
    /// </summary>
    public void returnSelected(GameObject selectedName)
    {
        selNamesList.Remove(selectedName);
        int numSelectedNames = selNamesList.Count;
        doneBtn.interactable = !(numSelectedNames > cardHandler.DECK_SIZE_MAX || numSelectedNames < cardHandler.DECK_SIZE_MIN);

        orderSelected();

        selectedName.GetComponent<CardSelect>().selectedCard.SetActive(true);
        selectedName.GetComponent<CardSelect>().selectedCard.transform.position = Camera.main.ScreenToWorldPoint(selectedName.transform.position);
        // removeSelStarted stays set on the returned copy for 0.5 s.
        StartCoroutine(removeSelStartedCor(selectedName.GetComponent<CardSelect>().selectedCard.GetComponent<CardHand>()));

        orderPreSelected();
        
        Destroy(selectedName);
    }

    IEnumerator removeSelStartedCor(CardHand cH)
    {
        cH.removeSelStarted = true;
        yield return new WaitForSeconds(0.5f);
        cH.removeSelStarted = false;
    }

    /// <summary>
    /// Maps scroll values 0–1 to camera y from 0 down to −maxCameraScroll, leaving x and z as they
    /// are.
    /// </summary>
    public void camScroll(float value)
    {
        cam.transform.position = new Vector3(cam.transform.position.x, - value * maxCameraScroll, cam.transform.position.z);
    }

    public void resetSelection()
    {
        UR.SH.playCardDrawSound();
        doneBtn.interactable = false;

        // editLimit caps the loop at 1000 removals.
        int editLimit = 0;
        // Entries are undone from the last one, each copy placed at its entry's screen point
        // before orderPreSelected sends them all home. Picks still moving are not touched and land
        // afterwards.
        while(selNamesList.Count > 0 && editLimit < 1000)
        {
            editLimit++;
            GameObject selectedName = selNamesList.Last.Value;
            selNamesList.RemoveLast();

            selectedName.GetComponent<CardSelect>().selectedCard.SetActive(true);
            selectedName.GetComponent<CardSelect>().selectedCard.transform.position = Camera.main.ScreenToWorldPoint(selectedName.transform.position);
            StartCoroutine(removeSelStartedCor(selectedName.GetComponent<CardSelect>().selectedCard.GetComponent<CardHand>()));

            Destroy(selectedName);
        }

        orderPreSelected();
        // With the list empty, this resets selectedNum to the number of moving picks only.
        orderSelected();
    }

    public void doneSelection()
    {
        UR.SH.changePhaseTurnSoud();
        // With no entries, playerDeck is left as it was.
        if (selNamesList.Count != 0)
        {
            LinkedListNode<GameObject> node = selNamesList.First;
            // Ids go into playerDeck in list order, starting at index 0.
            UR.CH.playerDeck[0] = node.Value.GetComponent<CardSelect>().selectedCard.GetComponent<CardHand>().cGenRef.cId;

            for (int j = 1; j < selNamesList.Count; j++)
            {
                node = node.Next;
                UR.CH.playerDeck[j] = node.Value.GetComponent<CardSelect>().selectedCard.GetComponent<CardHand>().cGenRef.cId;
            }

            // With n picks, indexes n to DECK_SIZE_MAX − 1 are filled with 255.
            for (int j = selNamesList.Count; j < cardHandler.DECK_SIZE_MAX; j++)
            {
                UR.CH.playerDeck[j] = 255;
            }
        }
        SceneManager.LoadScene("queueScene");
    }

    private void Update()
    {
        if (Input.mouseScrollDelta.y != 0 && maxCameraScroll > 0)
        {
            // One wheel step moves the bar by 0.025, clamped to 0–1. The change fires
            // onValueChanged, which calls camScroll.
            scroll.value = Mathf.Clamp(scroll.value - Input.mouseScrollDelta.y * 0.025f, 0f, 1f);
        }
    }
}
