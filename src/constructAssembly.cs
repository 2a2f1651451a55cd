/*
 * Effect data giving attack and HP gained per scrap, one each by default.
 */
using UnityEngine;

public class constructAssembly : effectParent
{
    public int atckPerScrap = 1;
    public int hpPerScrap = 1;
}
