// Scene 3, gameSceneDorvedor: the board that gameController, turnController, combatController,
// effectController and cheatController look up, with the dressing around it. Rows are laid out as
// gameController spaces them (5 units): enemy hand y 16, enemy field y 6, cheat marks y 0, player
// field y -6 inside the field box (x -34..34, y -10..-2), player hand y -15; the bodies, which are also the face targets, on the right.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using static Build;

static class GameScene
{
    public static void Build()
    {
        // All five controllers share the one object tagged gControl.
        Camera(20);
        GameObject control = Obj("GameController");
        control.tag = "gControl";
        gameController game = control.AddComponent<gameController>();
        turnController turns = control.AddComponent<turnController>();
        combatController combat = control.AddComponent<combatController>();
        effectController effects = control.AddComponent<effectController>();
        cheatController cheats = control.AddComponent<cheatController>();
        control.AddComponent<changeScene>();

        SpriteRenderer field = Sprite("Field", null, 0, 0);
        // The fields keep the faction order of the menu buttons, 0 Pirates to 3 Nightwalkers.
        Set(field.gameObject.AddComponent<gameSceneAdjuster>(), "fields",
            new[] { new Sprite("piratesField"), new Sprite("buildersField"), new Sprite("noblesseField"), new Sprite("nightwalkersField") });
        parallax background = Add<parallax>("Background");
        Sprite("Sky", background.transform, 0, 0, "sky");
        Sprite("Clouds", background.transform, 0, 0, "clouds");
        Sprite("Waves", background.transform, 0, 0, "waves");
        // Only the first three offsets are non-zero, one for each of Sky, Clouds and Waves.
        Set(background, "parrallaxOffsets", new float[] { 0.5f, 1f, 2f, 0, 0, 0, 0, 0, 0, 0 });

        GameObject playerArea = Obj("PlayerField", null, 0, -6);
        playerArea.AddComponent<Light2D>().enabled = false;
        game.fMark_Player = Obj("FieldMark", playerArea.transform, -10, 0).transform;
        // The corners at local (±34, ±4) around y -6 give the field box x -34..34, y -10..-2.
        game.markCorner1 = Obj("FieldCorner1", playerArea.transform, -34, -4).transform;
        game.markCorner2 = Obj("FieldCorner2", playerArea.transform, 34, 4).transform;
        game.fMark_Enemy = Obj("EnemyFieldMark", null, -10, 6).transform;
        game.hMark_Player = Obj("HandMark", null, -12.5f, -15).transform;
        game.hMark_Enemy = Obj("EnemyHandMark", null, -12.5f, 16).transform;

        Transform playerBody = body("PlayerBody", -11, true);
        Transform enemyBody = body("EnemyBody", 8, false);
        // Only the enemy body gets a collider, layer 9 (EnemyTargets) and the enemyHit tag, so
        // only it can be hit as a target.
        BoxCollider2D hit = enemyBody.gameObject.AddComponent<BoxCollider2D>();
        hit.size = new Vector2(6, 5);
        enemyBody.gameObject.layer = 9;
        enemyBody.tag = "enemyHit";
        game.facePos_Player = playerBody;
        game.facePos_Enemy = enemyBody;
        // Both life texts start at 20, one 4 below the player body and one 4 above the enemy body.
        game.life_Player = Text("Life", playerBody, 0, -4, "20");
        game.life_Enemy = Text("Life", enemyBody, 0, 4, "20");

        TextMeshPro scrapPlayer = Text("Count", Sprite("ScrapPlayer", null, -34, -15, "scrap").transform, 1, 0);
        TextMeshPro scrapEnemy = Text("Count", Sprite("ScrapEnemy", null, -34, 15, "scrap").transform, 1, 0);
        GameObject back = null, markPlayer = null, markEnemy = null;
        // These are built as assets, as Prefabs.Build is, rather than placed in the scene. The
        // locals carry them out of the callback.
        Engine.BuildAssets(() =>
        {
            back = Sprite("CardBack", null, 0, 0, "cardBack").gameObject;
            back.AddComponent<Rigidbody2D>();
            back.AddComponent<enemyBackCard>();
            markPlayer = Sprite("PlayerMark", null, 0, 0, "markPlayer").gameObject;
            markEnemy = Sprite("EnemyMark", null, 0, 0, "markEnemy").gameObject;
        });
        game.cardBack = back;
        SetAll(game, "deckPos_Player", Sprite("PlayerDeck", null, 33, -17, "deck").transform,
            "deckPos_Enemy", Sprite("EnemyDeck", null, 33, 17, "deck").transform,
            "life_Player_mask", Sprite("PlayerLifeMask", null, -0.28f, -19.5f, "lifeMask").transform,
            "life_Enemy_mask", Sprite("EnemyLifeMask", null, -0.28f, 19.5f, "lifeMask").transform,
            "mana_Player", tokens("ManaPlayer", -11, true, "mana"), "mana_Enemy", tokens("ManaEnemy", 11, false, "mana"),
            "coins_Player", tokens("CoinsPlayer", -13, true, "coin"), "coins_Enemy", tokens("CoinsEnemy", 13, false, "coin"),
            "scrap_Player", scrapPlayer, "scrap_Enemy", scrapEnemy);

        GameObject combatArrow = Sprite("CombatArrow", null, 0, 0, "arrow").gameObject;
        GameObject handArrow = Sprite("HandArrow", null, 0, 0, "arrow").gameObject;
        // Both arrows stay hidden until combat or an effect shows them.
        combatArrow.SetActive(false);
        handArrow.SetActive(false);
        SetAll(combat, "combatArrowBody", combatArrow, "playerBody", playerBody, "enemyBody", enemyBody);
        SetAll(effects, "handArrowBody", handArrow, "cemeteryPlayerSpawnPos", Obj("CemeterySpawn", null, -34, 0).transform,
            "cemeteryMovePos", Obj("CemeteryChoice", null, -22, 13.5f).transform,
            "cemeteryEnemySpawnPos", Obj("EnemyCemeterySpawn", null, 34, 0).transform);
        // The selection starts as an empty list rather than null.
        effects.cemeterySelection = new List<GameObject>();

        List<Transform> icons = new List<Transform>();
        string[] phases = { "TurnEnd", "Main1", "Combat", "Main2" };
        // The heights pair with the phases by index.
        float[] heights = { -3.5f, 4, 1.5f, -1 };
        for (int i = 0; i < phases.Length; i++)
        {
            SpriteRenderer icon = Sprite(phases[i] + "Icon", null, 33, heights[i], phases[i].ToLower());
            // Only Main2 keeps full colour, and the indicator starts beside it at y -1.
            if (i != 3) icon.color = Color.grey;
            icons.Add(icon.transform);
        }
        Transform indicator = Sprite("PhaseIndicator", null, 31, -1, "indicator").transform;

        GameObject winPlayer = Sprite("PlayerWinMark", null, -13, 0, "winMark").gameObject;
        GameObject winEnemy = Sprite("EnemyWinMark", null, 13, 0, "winMark").gameObject;
        winPlayer.SetActive(false);
        winEnemy.SetActive(false);

        Transform canvas = Obj("Canvas").transform;
        GameObject tests = Obj("TestButtons", canvas);
        Button("Draw", tests.transform, game.playerDrawBtnEmulation);
        Button("EnemyDraw", tests.transform, game.drawEnemyCardBtnEmulation, "Enemy draw");
        Button("EnemyPlays", tests.transform, game.onEnemyCardUseBtnEmulation, "Enemy plays");
        Set(game, "testBtns", tests);

        Button next = Button("NextPhase", canvas, null);
        SetAll(turns, "phaseTurnBtn", next, "phaseTurnBtnText", next.GetComponentInChildren<TextMeshProUGUI>(),
            "turnTracker", Label("TurnTracker", canvas), "indicator", indicator, "phaseIcons", icons);

        GameObject cheatButtons = Obj("Cheats", canvas);
        SetAll(cheats, "btnDraw", Button("CheatDraw", cheatButtons.transform, cheats.cheatDraw),
            "btnHP", Button("CheatHp", cheatButtons.transform, cheats.cheatHp),
            "btnMana", Button("CheatMana", cheatButtons.transform, cheats.cheatMana),
            "btnCall", Button("CallCheat", cheatButtons.transform, cheats.callCheatBtn),
            "MarkPlayerObj", markPlayer, "MarkEnemyObj", markEnemy, "winMarkPlayer", winPlayer, "winMarkEnemy", winEnemy);

        // This session object carries the lost-connection notice in the game scene as well.
        baseSceneController session = Add<baseSceneController>("Session", canvas);
        session.lostConnBox = Obj("LostConnection", canvas);
        Label("Notice", session.lostConnBox.transform, "Connection lost");
        session.lostConnBox.SetActive(false);
    }

    /// <summary>A side's body: the player script, its two highlights and the life text above or below.</summary>
    static Transform body(string name, float y, bool isPlayer)
    {
        // Both bodies sit at x 30: the player at y -11, the enemy at y 8.
        player p = Add<player>(name, null, 30, y);
        p.gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite(isPlayer ? "playerBody" : "enemyBody");
        p.isPlayer = isPlayer;
        p.highlight1 = Sprite("Highlight1", p.transform, 0, 0, "bodyHighlight").gameObject;
        p.highlight2 = Sprite("Highlight2", p.transform, 0, 0, "bodyGlow").gameObject;
        p.highlight1.SetActive(false);
        p.highlight2.SetActive(false);
        return p.transform;
    }

    /// <summary>A row of resource tokens: a prefab token (its sprite, and a child that bobs), full and empty sprites, a highlight.</summary>
    static resourceTokenTracker tokens(string name, float y, bool player, string kind)
    {
        resourceTokenTracker row = Add<resourceTokenTracker>(name, null, -34, y);
        row.visuals = Obj("Tokens", row.transform);
        Sprite full = new Sprite(kind + "Full"), empty = new Sprite(kind + "Empty");
        GameObject token = null;
        Engine.BuildAssets(() =>
        {
            token = Sprite(kind + "Token", null, 0, 0).gameObject;
            // The token prefab starts with the empty sprite.
            token.GetComponent<SpriteRenderer>().sprite = empty;
            Sprite("Glow", token.transform, 0, 0, kind + "Glow");
        });
        // The tracker gets both sprites to switch between and spaces its tokens 1 unit apart.
        SetAll(row, "player", player, "mHighlight", Sprite("Highlight", row.transform, 6, 0, "highlight").gameObject,
            "token", token, "full", full, "empty", empty, "spacing", 1f);
        return row;
    }
}
