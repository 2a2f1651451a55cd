/*
 * Places each child at an offset from the world origin, scaled by the mouse's distance from the
 * screen centre, giving a parallax effect.
 */
using UnityEngine;
using UnityEngine.Events;

public class parallax : MonoBehaviour
{
    int centerX = Screen.width / 2;
    int centerY = Screen.height / 2;


    [SerializeField]
    private float globalParallaxAdjust = .5f;
    [SerializeField]
    private float[] parrallaxOffsets = new float[10];
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

        // Example: width 1920 and mouse x 1440 give (1440 - 960) / 960 = 0.5; results are clamped
        // to -1..1.
        float xOffset = Mathf.Clamp((Input.mousePosition.x - centerX) / (Screen.width/2),-1,1);
        float yOffset = Mathf.Clamp((Input.mousePosition.y - centerY) / (Screen.height/2),-1,1);
        
        // Child i uses parrallaxOffsets[i], so the array needs an entry for every child.
        for (int i = 0; i < transform.childCount; i++)
        {
        transform.GetChild(i).transform.position = new Vector3
            (   xOffset* parrallaxOffsets[i] * globalParallaxAdjust, 
                yOffset* parrallaxOffsets[i] * globalParallaxAdjust,
                0f
            );
        }
    }
}
