/*
 * Moves a Rigidbody2D in a straight line to the point given to init, at a speed that covers the
 * distance in one second. It destroys itself once within 0.1 units, and the alive flag keeps end
 * from running twice.
 */
using UnityEngine;

public class summonTemp : MonoBehaviour
{
    private float timeToArrive = 1;
    private Vector2 currentTarget;
    private Rigidbody2D rb;
    private bool alive = true;
    public void init(Vector2 target)
    {
        currentTarget = target;
        getRb().velocity = (currentTarget - (Vector2)transform.position)/ timeToArrive;
    }
    
    public void end()
    {
        if (alive)
        {
            alive = false;
            getRb().velocity = Vector2.zero;
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The Rigidbody2D is fetched lazily, so init works right after Instantiate.
    /// </summary>
    private Rigidbody2D getRb()
    {
        if(rb == null)
        {
            rb = GetComponent<Rigidbody2D>();
        }
        return rb;
    }

    
    void FixedUpdate()
    {
        if ( (currentTarget - (Vector2)transform.position).magnitude <= 0.1f )
        {
            end();
        }
    }
}
