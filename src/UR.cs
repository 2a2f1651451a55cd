/*
 * Holds game-wide static state that any scene can reach, and drives scene-level state changes.
 * Before the first scene loads, LoadMain builds the allowed-transition table, completes the server
 * URLs, and creates each handler object once, keeping it across scene loads. After that load,
 * getIntroScene records the starting scene. The in* methods then move sState only along allowed
 * edges and only while BSC is set. Each one either sets up a panel through BSC or loads another
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
//BASE CLASS FOR MAIN INFORMATION STORING AND NETWORKING (USEFUL REFERENCES)
public class UR : MonoBehaviour
{
    /// <summary>
    /// LoadMain appends this value to both scheme prefixes, so it must carry the "://" and the host
    /// part itself.
    /// </summary>
    static string serverURL = System.Environment.GetEnvironmentVariable("GAME_SERVER") ?? "://game-server.example";
    /// <summary>
    /// Holds only the scheme until LoadMain appends serverURL to it, and each further LoadMain call
    /// would append it again.
    /// </summary>
    public static string httpURL = "http";
    public static string wsURL = "ws";
    public static string user;
    public static httpHandler HH;
    public static wsHandler WsH;
    public static wrtcHandler WrH;
    public static cardHandler CH;
    public static cryptoHandler CrH;
    public static soundHandler SH;
    public static baseSceneController BSC;

    public static int introScene = -1;
    /// <summary>
    /// Compared with gameTurn modulo 2 when a game scene starts, so 0 or 1 decides which side moves
    /// on even turns.
    /// </summary>
    public static int playerPriority = 0;
    public enum SceneState {
        Base, Queue, Negotiation, Session
    }
    /// <summary>
    /// Starts at Base, the enum's default value.
    /// </summary>
    public static SceneState sState;
    //Logic matrix: row is the current state, column the state it may flow to
    static bool[][] stateFlowMatrix;
    public static int[] chosenFaction = {-1, -1};

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void LoadMain()
    {
        //Populating logic matrix: row is the current state, column the state it may flow to
        stateFlowMatrix = new bool[][]{new bool[]{false, true, true, false}, new bool[]{true, false, true, false},
        new bool[]{true, false, false, true}, new bool[]{true, false, false, false} };
    
        //LOAD URLS WITH SERVER DOMAIN
        httpURL += serverURL;
        wsURL += serverURL;

        // Each handler is made only if its field is still empty, from a prefab loaded by path from
        // Resources, and is kept alive across scene loads with DontDestroyOnLoad.
        if(HH == null) {
            GameObject hHO = Instantiate(Resources.Load("Prefabs/Handlers/httpHandler")) as GameObject;
            HH = hHO.GetComponent<httpHandler>();
            DontDestroyOnLoad(hHO);
        }

        if(WsH == null) {
            GameObject wsO = Instantiate(Resources.Load("Prefabs/Handlers/wsHandler")) as GameObject;
            WsH = wsO.GetComponent<wsHandler>();
            DontDestroyOnLoad(wsO);
        }

        if(WrH == null) {
            GameObject wrtO = Instantiate(Resources.Load("Prefabs/Handlers/wrtcHandler")) as GameObject;
            WrH = wrtO.GetComponent<wrtcHandler>();
            DontDestroyOnLoad(wrtO);
        }

        if(CH == null) {
            GameObject cHO = Instantiate(Resources.Load("Prefabs/Handlers/cardHandler")) as GameObject;
            CH = cHO.GetComponent<cardHandler>();
            DontDestroyOnLoad(cHO);
        }    

        if(CrH == null) {
            GameObject crHO = Instantiate(Resources.Load("Prefabs/Handlers/cryptoHandler")) as GameObject;
            CrH = crHO.GetComponent<cryptoHandler>();
            DontDestroyOnLoad(crHO);
        }   

        if(SH == null) {
            GameObject shO = Instantiate(Resources.Load("Prefabs/Handlers/soundHandler")) as GameObject;
            SH = shO.GetComponent<soundHandler>();
            DontDestroyOnLoad(shO);
        }
    }

    //BACK BUTTON PROXY TO INTRO SCENE
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    public static void getIntroScene() {
        // Runs after the first scene has loaded, so introScene holds that scene's build index and
        // stays -1 before then.
        introScene = SceneManager.GetActiveScene().buildIndex;
    }

    //HANDLING SCENE CONTROLLER AND GOING INTO BASE-LEVEL SCENES
    public static void inBase(bool goToMenu) {
        // Every transition needs BSC to be set and a true cell at [current][target]; otherwise the
        // call does nothing. For example, calling this while already in Base is ignored, since
        // Base to Base is false.
        if(BSC != null && stateFlowMatrix[(int)sState][0]) {
            sState = SceneState.Base;
            // With goToMenu the state still becomes Base, but the queue scene is loaded instead of
            // the start panel being set up.
            if(goToMenu) {
                SceneManager.LoadScene("queueScene");
                return;
            }

            BSC.startPanelSetup();
        }
    }

    public static void inQueue() {
        if(BSC != null && stateFlowMatrix[(int)sState][1]) {
            sState = SceneState.Queue;
            BSC.queuePanelSetup();
        }
    }

    public static void inNegotiation() {
        if(BSC != null && stateFlowMatrix[(int)sState][2]) {
            sState = SceneState.Negotiation;
            BSC.negotiationPanelSetup();
        }
    }

    public static void inSession() {
        // Queue cannot reach Session directly, so the state has to pass through Negotiation first.
        if(BSC != null && stateFlowMatrix[(int)sState][3]) {
            sState = SceneState.Session;
            SceneManager.LoadScene("gameSceneDorvedor");
        }
    }

    public static void debug(string txt) {
        Debug.Log(txt);
    }

    public static void debugError(string txt) {
        Debug.LogError(txt);
    }

}
