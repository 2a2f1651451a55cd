using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

//Class to handle multiple ui elements that act as tokens (pearls appear, crystals appear....)
public class resourceTokenTracker : MonoBehaviour
{

    /// <summary>
    /// Indexes here must line up with animationTracker; every token added to one list gets a
    /// matching entry in the other.
    /// </summary>
    [SerializeField] private List<GameObject> tokens = new List<GameObject>();
    [SerializeField] private float initSpace=1;     //Initial space between start of the bar and first token
    [SerializeField] private float spacing=0.4f;      //Space between tokens
    [SerializeField] private bool iddleAnimationOnStart = true;
    [SerializeField] private bool player = true;       //Used for extra animation
    [UnityEngine.HideInInspector] public gameController gController;     //game controller for gamestate specific animations
    public GameObject visuals;                    //Visuals of the tokens to iterate through
    [SerializeField] GameObject mHighlight;     //indicator of modification
    [SerializeField] GameObject token;            //only used in "changeTokenMaxCount"
    [SerializeField] Sprite full;
    [SerializeField] Sprite empty;

    /// <summary>
    /// A value of -1 means the token is at rest; any other value is the Time.time at which its bob
    /// started.
    /// </summary>
    private List<float> animationTracker = new List<float>();      //Keep track of the animation timing per token
    private float iddleSpeed = 4f;
    private float iddleAmplitud = 0.075f;
    private float animOffset = 0.1f; //each token triggered sequentially

    private void Start()
    {
        if (mHighlight != null) mHighlight.SetActive(false);
        if (iddleAnimationOnStart) StartCoroutine(animLoop());
    }

    public void changeTokenMaxCount(int maxAmount, bool fill)
    {
        // When the count is unchanged, fill is ignored, so callers cannot use this to refill the
        // row.
        if (maxAmount == tokens.Count) return;

        if (maxAmount < tokens.Count)
        {
            // Shrinking only logs; no tokens are removed, although the layout and fill below still
            // run.
            Debug.LogError("REMOVING MAX MANA NOT IMPLEMENTED YET");
        }

        else
        {
            for (int i = tokens.Count; i < maxAmount; i++)
            {
                tokens.Add(Instantiate(token, visuals.transform));
                animationTracker.Add(-1);
            }
        }

        for(int i=0; i<tokens.Count; i++)
        {
            // Example: with initSpace 1 and spacing 0.4, the third token (i = 2) sits at x = 1.8.
            tokens[i].transform.localPosition = new Vector3(initSpace + spacing * i, 0, 0);
            if(fill) tokens[i].GetComponentInChildren<SpriteRenderer>().sprite = full;
        }
    }

    public void changeTokenState(int amount)
    {
        for(int i=0; i<tokens.Count; i++)
        {
            // An amount of zero or less empties every token; an amount above the count fills them
            // all.
            if (i < amount) tokens[i].GetComponentInChildren<SpriteRenderer>().sprite = full;
            else tokens[i].GetComponentInChildren<SpriteRenderer>().sprite = empty;
        }
    }

    private void Update()
    {
        //Update the animation of idle of the tokens of the bar
        for (int i=0; i<tokens.Count; i++)
        {
            // The sine starts at zero at the recorded time, so a token starts its bob from rest.
            if(animationTracker[i] != -1) tokens[i].transform.GetChild(0).localPosition = new Vector3(0, iddleAmplitud * Mathf.Sin(iddleSpeed * (Time.time - animationTracker[i])), 0);
        }
    }

    IEnumerator animLoop()
    {
        yield return new WaitForSeconds(Random.Range(3f, 4f));

        // Bobbing runs only while the turn belongs to the side this row is set up for.
        if (gController != null && gController.tController.playerTurn == player)
        {
            // The count is captured once so both passes walk the same tokens even if the row grows
            // meanwhile.
            int currentTokens = tokens.Count;
            StartCoroutine(modifyAnimations(true, currentTokens));
            // PI / iddleSpeed is half a sine period (about 0.785 s at speed 4), so each token
            // rises and lands back near rest.
            yield return new WaitForSeconds(Mathf.PI / iddleSpeed);
            StartCoroutine(modifyAnimations(false, currentTokens));
        }

        // This loops for the component's whole life, one cycle every 3 to 4 seconds plus the bob
        // time.
        StartCoroutine(animLoop());
    }

    IEnumerator modifyAnimations(bool activate, int currentTokens)
    {
        for(int i=0; i< currentTokens; i++)
        {
            yield return new WaitForSeconds(animOffset);
            if (activate)
            {
                // Only full tokens start bobbing; empty ones stay still.
                if (tokens[i].GetComponentInChildren<SpriteRenderer>().sprite == full)
                    animationTracker[i] = Time.time;
            }
                
            else
            {
                animationTracker[i] = -1;
                // The child is reset to rest because Update stops moving it once the tracker is
                // -1.
                tokens[i].transform.GetChild(0).localPosition = Vector3.zero;
            }
        }
    }

    /* used to blink the modification indicator (when mana is spent)
     */
    Coroutine blinkCorRef;
    public void blink()
    {
        // A blink that is cut off could leave the highlight on, so it is hidden before the new
        // blink starts.
        if (blinkCorRef != null) { 
            StopCoroutine(blinkCorRef);
            if (mHighlight != null) mHighlight.SetActive(false);
        }
        blinkCorRef = StartCoroutine(blinkCor());
    }

    IEnumerator blinkCor()
    {
        // Three flashes of 0.1 s on and 0.2 s off, 0.9 s in total.
        for (int i=0; i<3; i++)
        {
            if (mHighlight != null) mHighlight.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            if (mHighlight != null) mHighlight.SetActive(false);
            yield return new WaitForSeconds(0.2f);
        }
    }
}
