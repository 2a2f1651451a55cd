/*
 * Describes when an effect fires, which side and which cards it targets, whether it is a spell,
 * and its delay, which defaults to half a second.
 */
using UnityEngine;

public class effectActivation : MonoBehaviour
{
    public enum Activation {
        OnSummon,
        OnDeath,
        OnTurnStart,
        OnTurnEnd
    }
    public bool isSpell;
    public Activation activation;
    public enum FieldTarget {
        Player,
        Enemy,
        PlayerCustom,
        EnemyCustom,
        None
    }
    public FieldTarget fieldTarget;
    public enum CardTarget {
        None,
        Self,
        All,
        NearestCreature,
        NearestFace
    }
    public CardTarget cardTarget;
    public effectParent effect;
    public float delay = 0.5f;
}
