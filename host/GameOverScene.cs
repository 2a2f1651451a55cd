// Scene 4, gameOverScene: the result text that gameOverController writes and a Menu button back to
// the queue scene.
using TMPro;
using UnityEngine;
using static Build;

static class GameOverScene
{
    public static void Build()
    {
        Camera(20);
        Transform canvas = Obj("Canvas").transform;
        gameOverController result = Add<gameOverController>("GameOver", canvas);
        changeScene scenes = result.gameObject.AddComponent<changeScene>();
        TextMeshProUGUI text = Label("Result", canvas, "GAME OVER");
        Button("Menu", canvas, () => scenes.changeSceneTo("queueScene"));
        Set(result, "gameOverStateText", text);
    }
}
