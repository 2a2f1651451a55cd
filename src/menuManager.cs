/*
 * Drives the menu scene. Each goTo method calls UR.SH.changePhaseTurnSoud, activates one of the
 * four panels and hides the rest, and shows the title only on the main panel. Start wires the two
 * sliders to UR.SH audio source volumes, so volume changes take effect while the slider moves.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class menuManager : MonoBehaviour
{
    [SerializeField]
    private GameObject mainMenu;
    [SerializeField]
    private GameObject tutorialMenu;
    [SerializeField]
    private GameObject settingsMenu;
    [SerializeField]
    private GameObject factionsMenu;
    [SerializeField]
    private SpriteRenderer TitleRenderer;
    [SerializeField]
    private UnityEngine.UI.Slider sliderSFX;
    [SerializeField]
    private UnityEngine.UI.Slider sliderMusic;

    private void Start()
    {
        // The listeners are added in code, so each slider change reaches adjustSFX or adjustMusic
        // with the new value.
        sliderSFX.onValueChanged.AddListener(adjustSFX);
        sliderMusic.onValueChanged.AddListener(adjustMusic);
        UR.SH.playMainMusic();
    }

    public void goToMain()
    {
        UR.SH.changePhaseTurnSoud();
        mainMenu.SetActive(true);
        tutorialMenu.SetActive(false);
        settingsMenu.SetActive(false);
        factionsMenu.SetActive(false);
        // Only the main panel shows the title; every other goTo method disables it.
        TitleRenderer.enabled = true;
    }
    public void goToTutorial()
    {
        UR.SH.changePhaseTurnSoud();
        mainMenu.SetActive(false);
        tutorialMenu.SetActive(true);
        settingsMenu.SetActive(false);
        factionsMenu.SetActive(false);
        TitleRenderer.enabled = false;
    }
    public void goToSettings()
    {
        UR.SH.changePhaseTurnSoud();
        mainMenu.SetActive(false);
        tutorialMenu.SetActive(false);
        settingsMenu.SetActive(true);
        factionsMenu.SetActive(false);
        TitleRenderer.enabled = false;
    }
    public void goToFactions()
    {
        UR.SH.changePhaseTurnSoud();
        mainMenu.SetActive(false);
        tutorialMenu.SetActive(false);
        settingsMenu.SetActive(false);
        factionsMenu.SetActive(true);
        TitleRenderer.enabled = false;
    }

    public void adjustSFX(float value)
    {
        // Clamp01 keeps the volume within 0 to 1 even if the slider range is wider, and both SFX
        // sources get the same value.
        UR.SH.audioSingularPrimary.volume = Mathf.Clamp01(value);
        UR.SH.audioSingularSecondary.volume = Mathf.Clamp01(value);
    }
    public void adjustMusic(float value)
    {
        UR.SH.audioLoop.volume = Mathf.Clamp01(value);

    }
    /// <summary>
    /// Start does not wire this to a slider; it only calls UR.SH.playCardDrawSound.
    /// </summary>
    public void doneAdjusting()
    {
        UR.SH.playCardDrawSound();
    }

}
