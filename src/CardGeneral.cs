/*
 * Holds a card's base data (id, name, cost, attack, HP, owner flag) and links to its hand and
 * field views.
 */
using UnityEngine;

public class CardGeneral : MonoBehaviour
{
    [Header("Card Info")]
    public int cId;
    public string cName = "default";
    public int cCost;
    public int cAtck;
    public int cHp;
    [HideInInspector]
    public bool cPlayer = true;

    [Header("Card References")]
    public CardHand cHandRef;
    public CardField cFieldRef;
}
