// Scene 1, selectionScene: the deck builder. The objects that selectionController looks up, its two
// prefabs, the ten preset decks and the Done, Reset and scroll controls wired to its handlers.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Build;

static class SelectionScene
{
    public static void Build()
    {
        GameObject cam = Camera(20);
        Transform canvas = Obj("Canvas").transform;
        selectionController selection = Add<selectionController>("Selection");
        Transform selectMark = Obj("SelectMark", null, -32, 14).transform;
        selection.placeMark = Obj("PlaceMark", null, 26, 17).transform;

        Scrollbar scroll = Add<Scrollbar>("Scrollbar", canvas);
        Button done = Button("Done", canvas, selection.doneSelection);
        Button("Reset", canvas, selection.resetSelection);

        GameObject emptyObj = null, selectedName = null;
        Engine.BuildAssets(() => {
            emptyObj = Obj("DropPoint");
            selectedName = Obj("SelectedName");
            CardSelect entry = selectedName.AddComponent<CardSelect>();
            Set(entry, "sNametMesh", selectedName.AddComponent<TextMeshProUGUI>());
        });

        // Per faction the copies of its ten cards, ids faction*10 to faction*10+9: the single-faction
        // presets take 30 cards, the pairs 15 of each faction.
        int[] single = { 4, 4, 4, 3, 3, 3, 3, 2, 2, 2 };
        int[] half = { 2, 2, 2, 2, 2, 1, 1, 1, 1, 1 };
        PreConfDecks decks = new PreConfDecks();
        SetAll(decks, "piratePreConfDeck", preset(0, single), "builderPreConfDeck", preset(1, single),
            "noblessePreConfDeck", preset(2, single), "nightwalkersPreConfDeck", preset(3, single),
            "pirateBuilderPreConfDeck", preset(0, half).Concat(preset(1, half)).ToList(),
            "pirateNoblessePreConfDeck", preset(0, half).Concat(preset(2, half)).ToList(),
            "pirateNightwalkerPreConfDeck", preset(0, half).Concat(preset(3, half)).ToList(),
            "builderNoblessePreConfDeck", preset(1, half).Concat(preset(2, half)).ToList(),
            "builderNightwalkerPreConfDeck", preset(1, half).Concat(preset(3, half)).ToList(),
            "noblesseNightwalkerPreConfDeck", preset(2, half).Concat(preset(3, half)).ToList());

        SetAll(selection, "selectedNamePrefab", selectedName, "selectMark", selectMark, "canvas", canvas.gameObject, "cam", cam,
            "scroll", scroll, "doneBtn", done, "emptyObj", emptyObj, "preConfDecks", decks);
    }

    static List<int> preset(int faction, int[] copies)
    {
        List<int> ids = new List<int>();
        for (int i = 0; i < copies.Length; i++) ids.AddRange(Enumerable.Repeat(faction * 10 + i, copies[i]));
        return ids;
    }
}
