// Scene 0, menuScene: the objects that menuManager and factionController look up, buttons wired to
// the handlers these scripts offer.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Build;

static class MenuScene
{
    public static void Build()
    {
        Camera(20);
        SpriteRenderer title = Sprite("Title", null, 0, 10, "title");
        Transform canvas = Obj("Canvas").transform;
        menuManager menu = Add<menuManager>("Menu", canvas);
        changeScene scenes = menu.gameObject.AddComponent<changeScene>();

        GameObject main = Obj("MainMenu", canvas);
        GameObject tutorial = Obj("TutorialMenu", canvas);
        GameObject settings = Obj("SettingsMenu", canvas);
        GameObject factions = Obj("FactionsMenu", canvas);
        // Only the main menu is visible at start.
        tutorial.SetActive(false);
        settings.SetActive(false);
        factions.SetActive(false);

        Button("Play", main.transform, menu.goToFactions);
        Button("Tutorial", main.transform, menu.goToTutorial);
        Button("Settings", main.transform, menu.goToSettings);
        Button("Exit", main.transform, scenes.exitGame);

        Add<Image>("TutorialPage", tutorial.transform);
        Button("Back", tutorial.transform, menu.goToMain);

        Slider sfx = Add<Slider>("SFX", settings.transform);
        Slider music = Add<Slider>("Music", settings.transform);
        // Both volume sliders start at 1.
        sfx.value = 1;
        music.value = 1;
        Button done = Button("Done", settings.transform, menu.doneAdjusting);
        // Done runs doneAdjusting first, then returns to the main menu.
        done.onClick.AddListener(menu.goToMain);
        Button("Back", settings.transform, menu.goToMain);

        factionController choice = factions.AddComponent<factionController>();
        List<Button> facts = new List<Button>();
        string[] names = { "Pirates", "Builders", "Noblesse", "Nightwalkers" };
        for (int i = 0; i < names.Length; i++)
        {
            // Each lambda needs its own copy of the index. Capturing i directly would pass 4 to
            // every chooseFact call.
            int n = i;
            facts.Add(Button(names[i], factions.transform, () => choice.chooseFact(n)));
        }
        // Done leaves the menu for selectionScene.
        Button factionsDone = Button("Done", factions.transform, () => scenes.changeSceneTo("selectionScene"));
        Button("Back", factions.transform, menu.goToMain);
        SetAll(choice, "doneBtn", factionsDone, "facts", facts);

        SetAll(menu, "mainMenu", main, "tutorialMenu", tutorial, "settingsMenu", settings, "factionsMenu", factions,
            "TitleRenderer", title, "sliderSFX", sfx, "sliderMusic", music);
    }
}
