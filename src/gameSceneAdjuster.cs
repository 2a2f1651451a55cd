/*
 * Picks one faction index at scene start and uses it for both the music and the background sprite.
 */
using UnityEngine;

public class gameSceneAdjuster : MonoBehaviour
{
    [SerializeField]
    private Sprite[] fields = new Sprite[4];
    // Start is called before the first frame update
    void Start()
    {
        int factionIndex = 0;
        if (UR.chosenFaction[0] != -1)
        {
            if (UR.chosenFaction[1] != -1)
            {
                // With both slots set, the int overload of Random.Range excludes 2, so slot 0 or
                // slot 1 is picked.
                factionIndex = UR.chosenFaction[Random.Range(0, 2)];
            }
            else
            {
                factionIndex = UR.chosenFaction[0];
            }
        }
        else
        {
            if (UR.chosenFaction[1] != -1)
            {
                factionIndex = UR.chosenFaction[1];
            }
            else
            {
                factionIndex = 0;
            }
        }


        UR.SH.playFactionMusic(factionIndex);
        // The index reads fields directly, so it must be below that array's length.
        GetComponent<SpriteRenderer>().sprite = fields[factionIndex];
    }
}
