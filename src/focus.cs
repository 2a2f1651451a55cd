/*
 * Effect data holding attack and HP changes, one each by default.
 */
using UnityEngine;

public class focus : effectParent
{
    public int atckChange = 1, hpChange = 1;
}
