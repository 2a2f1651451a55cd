/*
 * Effect type with no fields or logic of its own.
 */
using UnityEngine;

public class transmutedHorror : effectParent
{

}
