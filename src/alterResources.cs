/*
 * Effect component holding life, coin and scrap change amounts; data only.
 */
using UnityEngine;

public class alterResources : effectParent
{
    public int lifeChange;

    public int coinsChange;

    public int scrapChange;
}
