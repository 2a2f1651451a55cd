/*
 * A UI entry on the selection screen that shows a chosen card's name. Releasing the pointer on it
 * plays the draw sound and asks selectionController to return it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class CardSelect : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private TextMeshProUGUI sNametMesh;
    private selectionController sController;
    public GameObject selectedCard;
    public void initS(GameObject selCard, selectionController sC) {
        sController = sC;
        selectedCard = selCard;
        sNametMesh.text = selCard.GetComponent<CardHand>().cGenRef.cName;
    }

    /// <summary>
    /// Left empty, but Unity's UI only sends OnPointerUp to objects that also handle pointer down.
    /// </summary>
    public void OnPointerDown(PointerEventData pointerEventData) {
        
    }
    public void OnPointerUp(PointerEventData pointerEventData) {
        UR.SH.playCardDrawSound();
        sController.returnSelected(gameObject);
    }
}
