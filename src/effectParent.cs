/*
 * Abstract base for effect components; requiring effectActivation keeps trigger settings on the
 * same object.
 */
using UnityEngine;

[RequireComponent(typeof(effectActivation))]
public abstract class effectParent : MonoBehaviour
{
}
