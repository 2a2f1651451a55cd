/*
 * Lets the player mark up to two factions on a selection screen. chooseFact toggles a faction in
 * the shared two-slot UR.chosenFaction, where -1 means an empty slot, and colorBtns tints the
 * chosen buttons green and enables the done button once either slot is filled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class factionController : MonoBehaviour{
    [SerializeField] private Button doneBtn;
    [SerializeField] private List<Button> facts;

    [SerializeField] private int chosenFactions;

    private const int MAX_FACTS = 2;

    private void Start() {
        doneBtn.interactable = false;
        colorBtns();
    }

    /// <summary>
    /// Picking an already chosen faction clears its slot; otherwise it fills the first free slot,
    /// and with both slots full, slot 0 moves to slot 1 and the old slot 1 is dropped. Example:
    /// [2,5] then 7 gives [7,2].
    /// </summary>
    public void chooseFact(int n) {
        UR.SH.playCardDrawSound();

        if (UR.chosenFaction[0] == n) {
            UR.chosenFaction[0] = -1;
        }else if (UR.chosenFaction[1] == n) {
            UR.chosenFaction[1] = -1;
        }else if (UR.chosenFaction[0] == -1) {
            UR.chosenFaction[0] = n;
        } else if (UR.chosenFaction[1] == -1) {
            UR.chosenFaction[1] = n;
        } else {
            UR.chosenFaction[1] = UR.chosenFaction[0];
            UR.chosenFaction[0] = n;
        }

        colorBtns();
    }
    void colorBtns() {
        for (int i = 0; i<facts.Count; i++) {
            if (UR.chosenFaction[0] == i || UR.chosenFaction[1] == i) {
                facts[i].gameObject.GetComponent<Image>().color = Color.green;
            } else {
                facts[i].gameObject.GetComponent<Image>().color = Color.white;
            }
        }

        if(UR.chosenFaction[0] != -1 || UR.chosenFaction[1] != -1) {
            doneBtn.interactable = true;
        } else {
            doneBtn.interactable = false;
        }
    }


}
