/*
 * Handles the buttons and panels of a base scene, and registers itself in UR.BSC at Start. Each of
 * the three setup methods shows exactly one of the start, queue and negotiation panels and hides
 * the other two. Click handlers first call UR.SH.changePhaseTurnSoud, then hand off to UR.HH,
 * UR.WsH or UR.WrH, or set UR fields. lostConnection shows lostConnBox after a three-second delay.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class baseSceneController : MonoBehaviour
{
    public TMP_InputField userInputField;

    public GameObject startSessionPanel;
    public GameObject queueSessionPanel;
    public GameObject negotiationSessionPanel;

    public GameObject lostConnBox;

    void Start()
    {
        UR.BSC = this;

    }

    public void startPanelSetup()
    {
        startSessionPanel.SetActive(true);
        queueSessionPanel.SetActive(false);
        negotiationSessionPanel.SetActive(false);
    }

    public void queuePanelSetup()
    {
        startSessionPanel.SetActive(false);
        queueSessionPanel.SetActive(true);
        negotiationSessionPanel.SetActive(false);
    }

    public void negotiationPanelSetup()
    {
        startSessionPanel.SetActive(false);
        queueSessionPanel.SetActive(false);
        negotiationSessionPanel.SetActive(true);
    }

    public void clickOffline()
    {
        UR.SH.changePhaseTurnSoud();
        UR.introScene = 4;
        // Offline the player always begins, whatever an earlier online session gave.
        UR.playerPriority = 0;
    }

    public void clickHttp()
    {
        UR.SH.changePhaseTurnSoud();
        UR.HH.startHttpTest();
    }

    public void clickSession()
    {
        UR.SH.changePhaseTurnSoud();
        // An online session after an offline game is not the offline test (see clickOffline).
        UR.introScene = 0;
        // The session name is built from the field. An empty field gives "RandomUser" plus an
        // integer from 1000 to 999999, since the int Random.Range excludes its upper bound. A name
        // of one to three characters gets "0000" appended, so "Bob" becomes "Bob0000", and longer
        // names go as typed.
        if (string.IsNullOrEmpty(userInputField.text))
        {
            UR.WsH.wsSession("RandomUser" + Random.Range(1000, 1000000).ToString());
        }
        else if (userInputField.text.Length < 4)
        {
            UR.WsH.wsSession(userInputField.text + "0000");
        }
        else
        {
            UR.WsH.wsSession(userInputField.text);
        }

    }

    public void clickExitWS ()
    {
        UR.SH.changePhaseTurnSoud();
        UR.WrH.disconnectWebRTC();
        UR.inBase(true);

    }

    public void clickExitQueue()
    {
        UR.SH.changePhaseTurnSoud();
        UR.WsH.wsQueueExit();
        UR.inBase(false);

    }

    public void clickTransaction()
    {
        UR.SH.changePhaseTurnSoud();
    }



    public void lostConnection ()
    {
        StartCoroutine(lostConnectionCor());
    }

    IEnumerator lostConnectionCor()
    {
        yield return new WaitForSeconds(3f);

        // If lostConnBox is left unassigned, nothing is shown when the delay ends.
        if (lostConnBox != null)
            lostConnBox.SetActive(true);
    }

    private void recieveChat (byte[] rawChat)
    {

    }

    public void sendChat()
    {


    }
}
