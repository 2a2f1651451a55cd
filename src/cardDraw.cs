/*
 * Effect component holding how many cards are drawn; data only.
 */
using UnityEngine;

public class cardDraw : effectParent 
{
    public int cardsDrawn;
}
