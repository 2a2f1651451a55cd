/*
 * Holds a list of card ids used for custom targeting; data only.
 */
using System.Collections.Generic;
using UnityEngine;

public class customTargetting: MonoBehaviour
{
    public List<int> customTargetIds;

}
