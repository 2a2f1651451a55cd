// Scene 2, queueScene: the panels that baseSceneController switches between, buttons wired to the
// handlers it offers; Offline opens the game scene.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Build;

static class QueueScene
{
    public static void Build()
    {
        Camera(20);
        Transform canvas = Obj("Canvas").transform;
        baseSceneController session = Add<baseSceneController>("Session", canvas);
        changeScene scenes = session.gameObject.AddComponent<changeScene>();

        GameObject start = Obj("StartPanel", canvas);
        GameObject queue = Obj("QueuePanel", canvas);
        GameObject negotiation = Obj("NegotiationPanel", canvas);
        GameObject lost = Obj("LostConnection", canvas);
        // Only the start panel is visible at first.
        queue.SetActive(false);
        negotiation.SetActive(false);
        lost.SetActive(false);

        TMP_InputField name = Add<TMP_InputField>("Name", start.transform);
        Button offline = Button("Offline", start.transform, session.clickOffline);
        // Offline runs clickOffline first, then opens the game scene.
        offline.onClick.AddListener(() => scenes.changeSceneTo("gameSceneDorvedor"));
        Button("TestConnection", start.transform, session.clickHttp, "Test connection");
        Button("PlayOnline", start.transform, session.clickSession, "Play online");
        Label("Searching", queue.transform, "Looking for an opponent...");
        Button("LeaveQueue", queue.transform, session.clickExitQueue, "Leave queue");
        Label("Negotiating", negotiation.transform, "Opponent found, connecting...");
        Button("Leave", negotiation.transform, session.clickExitWS);
        Label("Notice", lost.transform, "Connection lost");

        // The typed name is read from this field.
        session.userInputField = name;
        session.startSessionPanel = start;
        session.queueSessionPanel = queue;
        session.negotiationSessionPanel = negotiation;
        session.lostConnBox = lost;
    }
}
