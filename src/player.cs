/*
 * Shows two highlight objects while the mouse is over this object during a card drag, and hides
 * them when it leaves.
 */
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.EventSystems;


public class player : MonoBehaviour
{
    public bool isPlayer;

    public GameObject highlight1;
    public GameObject highlight2;

    gameController gController;
    // Start is called before the first frame update
    void Start()
    {
        // Needs an object tagged gControl that has a gameController, looked up once in Start.
        gController = GameObject.FindGameObjectWithTag("gControl").GetComponent<gameController>();
    }

    private void OnMouseEnter()
    {
        if(gameController.holdingCard == false)
        {
            if (gController.cController.dragged == true)
            {
                highlight1.SetActive(true);
                highlight2.SetActive(true);
            }
        }
    }
    private void OnMouseExit()
    {
        // Leaving hides both highlights, whatever the drag state.
        highlight1.SetActive(false);
        highlight2.SetActive(false);
    }

}
