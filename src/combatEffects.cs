/*
 * Holds a field card's keyword flags and shows each one every frame through its matching icon on
 * the CardField; taunt uses shieldSprite.
 */
using UnityEngine;

public class combatEffects : MonoBehaviour
{
    public bool lifeLeech, taunt, intangible, aegis;
    [HideInInspector]
    public bool focusing = true;
    void Update()
    {
        GetComponent<CardField>().lifeLeechSprite.SetActive(lifeLeech);
        GetComponent<CardField>().shieldSprite.SetActive(taunt);
        GetComponent<CardField>().intangibleSprite.SetActive(intangible);
        GetComponent<CardField>().aegisSprite.SetActive(aegis);
    }
}
