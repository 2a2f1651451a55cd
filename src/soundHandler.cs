/*
 * Plays the game's sound effects and music through three AudioSource fields assigned in the
 * inspector. Effects go through PlayOneShot on the primary or secondary source, so they can
 * overlap. Music swaps the clip on the loop source. Awake removes the object when UR.SH is already
 * set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class soundHandler : MonoBehaviour
{

    [Header("Setup")]
    public AudioSource audioLoop;
    public AudioSource audioSingularPrimary, audioSingularSecondary;

    [Header("SFX")]
    [SerializeField] private AudioClip faceSound;
    [SerializeField] private AudioClip canonBallSound;
    [SerializeField] private AudioClip clashSound;
    [SerializeField] private AudioClip manaCreateSound;
    [SerializeField] private AudioClip goldCreateSound;
    [SerializeField] private AudioClip goldSpendSound;
    [SerializeField] private AudioClip scrapSpendSound;
    [SerializeField] private AudioClip DestroyCard;
    [SerializeField] private AudioClip crabSound;
    [SerializeField] private AudioClip reviveSound;
    [SerializeField] private AudioClip hpLossSound;
    [SerializeField] private AudioClip battleSound;
    [SerializeField] private AudioClip cardDrawSound;
    [SerializeField] private AudioClip lifeStealSound;

    [Header("Music")]
    [SerializeField] private AudioClip mainMusic;
    /// <summary>
    /// playFactionMusic indexes this array directly, so valid values run from 0 to its length minus
    /// one; any other index throws.
    /// </summary>
    [SerializeField] private AudioClip[] factionMusic = new AudioClip[4];

    private void Awake()
    {
        // When UR.SH is non-null, the whole game object is destroyed and the return skips the rest
        // of Awake.
        if (UR.SH != null) { Destroy(this.gameObject); return; }
    }

    //Sfx
    public void playFaceSound() { audioSingularPrimary.PlayOneShot(faceSound); }
    public void changePhaseTurnSoud() { audioSingularPrimary.PlayOneShot(canonBallSound); }
    public void playClashSound() { audioSingularPrimary.PlayOneShot(clashSound); }
    /// <summary>
    /// The half-second wait runs as a coroutine on this component, so if the object is disabled or
    /// destroyed first, the sound never plays.
    /// </summary>
    public void destroyCard() { StartCoroutine(delayedSound(0.5f, () => audioSingularSecondary.PlayOneShot(DestroyCard))); }
    public void playManaSpendSound() { audioSingularSecondary.PlayOneShot(manaCreateSound); }
    public void playModifyCoinsSound(bool pos) { if (pos) audioSingularPrimary.PlayOneShot(goldCreateSound); else audioSingularPrimary.PlayOneShot(goldSpendSound); }
    /// <summary>
    /// Only a negative change (pos false) makes a sound; a positive change returns silently.
    /// </summary>
    public void playScrapModifySound(bool pos) { if (pos) return; audioSingularPrimary.PlayOneShot(scrapSpendSound); }
    public void playCrabSound() { audioSingularPrimary.PlayOneShot(crabSound); }
    public void playReviveSound() { audioSingularPrimary.PlayOneShot(reviveSound); }
    public void playHpLossSound() { audioSingularPrimary.PlayOneShot(hpLossSound); }
    public void playBattleSound() { audioSingularPrimary.PlayOneShot(battleSound); }
    public void playCardDrawSound() { audioSingularPrimary.PlayOneShot(cardDrawSound); }
    public void playLifeStealSound() { audioSingularPrimary.PlayOneShot(lifeStealSound); }

    //Music
    public void playMainMusic() { audioLoop.Stop(); audioLoop.clip = mainMusic; audioLoop.Play();}
    public void playFactionMusic(int f) { audioLoop.Stop(); audioLoop.clip = factionMusic[f]; audioLoop.Play(); }

    /// <summary>
    /// WaitForSeconds counts scaled game time, so a Time.timeScale of 0 holds the action back until
    /// time runs again.
    /// </summary>
    IEnumerator delayedSound(float secs, System.Action act)
    {
        yield return new WaitForSeconds(secs);
        act();
    }
}
