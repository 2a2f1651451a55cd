/*
 * Effect component holding attack and HP change amounts; data only.
 */
using UnityEngine;
public class alterHP : effectParent
{
    public int atckChange;

    public int hpChange;
}
