/*
 * Keeps one catalogue of card prefabs indexed by card id, plus a player deck of ids. Awake
 * destroys this object when UR.CH already exists; otherwise it loads every prefab under
 * Prefabs/Cards.
 */
using UnityEngine;

public class cardHandler : MonoBehaviour
{
    [HideInInspector]
    public GameObject[] cards;

    public const int DECK_SIZE_MAX = 40;
    public const int DECK_SIZE_MIN = 20;
    public int[] playerDeck;

    void Awake() {
        if(UR.CH != null) {        
            Destroy(gameObject);
        }
        else {
            GameObject[] loadedCards = Resources.LoadAll<GameObject>("Prefabs/Cards");
            cards = new GameObject[loadedCards.Length];
            for (int i = 0; i < loadedCards.Length; i++) {
                // Each prefab goes to the slot given by its cId, so ids must run from 0 to the
                // count minus one. A larger id throws, and a gap leaves a null that the next loop
                // reports.
                cards[loadedCards[i].GetComponent<CardGeneral>().cId] = loadedCards[i]; 
            }
            for (int i = 0; i < loadedCards.Length; i++) {
                if (cards[i] == null) {
                    UR.debugError("ERROR: IDs in card prefabs not properly created");
                }
            }
            playerDeck = new int[DECK_SIZE_MAX];
            for(int i = 0; i < DECK_SIZE_MAX; i++) {
                // The starting deck cycles ids 0 to 9, giving four copies of each across 40 slots.
                playerDeck[i] = i%10;
            }
        }
    }
    public string getCardString() {
        string returnValue = "";
        for(int i = 0; i < DECK_SIZE_MAX; i++) {
            // Each id is written as three digits, so 7 becomes 007 and 40 entries make a
            // 120-character string; it reads UR.CH's deck.
            returnValue += UR.CH.playerDeck[i].ToString("000");
        }
        return returnValue;
    }
}
