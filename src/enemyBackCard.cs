/*
 * Moves a face-down enemy card toward currentTarget with proportional steering, stopping and
 * snapping once close enough.
 */
using UnityEngine;

public class enemyBackCard : MonoBehaviour
{
    private Rigidbody2D rb;
    private Rigidbody2D getRb() {
        if (rb == null) {
            rb = GetComponent<Rigidbody2D>();
        }
        return rb;
    }
    private float travelAdjust = 6.67f;
    [HideInInspector]
    public Vector2 currentTarget;
    /// <summary>
    /// A teleport flag snaps that axis at once; FixedUpdate covers the rest.
    /// </summary>
    public void setTarget(Vector2 target, bool teleportX = false, bool teleportY = false) {
        transform.position = new Vector2(teleportX ? target.x : transform.position.x, teleportY ? target.y :transform.position.y);
        currentTarget = target;
    }
    /// <summary>
    /// Velocity is distance times 6.67, so 0.3 units away gives about 2 units per second. Within
    /// 0.025 the card stops and is placed exactly on the target.
    /// </summary>
    void FixedUpdate() {
        Vector2 diffVector = currentTarget - (Vector2)transform.position;
        if(diffVector.magnitude > 0.025f) {
            getRb().velocity = (diffVector)*travelAdjust;
        }
        else {
            getRb().velocity = Vector2.zero;
            if (currentTarget.x != transform.position.x || currentTarget.y != transform.position.y) {
                transform.position = currentTarget;
            }
        }
    }
}
