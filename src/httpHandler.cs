using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

public class httpHandler : MonoBehaviour
{
    UploadHandlerRaw dummyData;

    /// <summary>
    /// Duplicates after the first httpHandler remove themselves.
    /// </summary>
    void Awake()
    {
        if(UR.HH != null) {
            Destroy(this.gameObject);
            return;
        }

        // This one-byte upload body is handed to every test request.
        dummyData = new UploadHandlerRaw(new byte[1]);
    }

    void Start()
    {
        
    }

    public void startHttpTest() {
        StartCoroutine(httpTest());
    }

    /// <summary>
    /// A request that fails is logged with its error; the request is disposed either way, its
    /// shared upload body is not.
    /// </summary>
    IEnumerator httpTest() {
        UnityWebRequest www = new UnityWebRequest(UR.httpURL, "GET", new DownloadHandlerBuffer(), dummyData);
        // The shared upload body outlives the request, so disposing it is left out.
        www.disposeUploadHandlerOnDispose = false;
        yield return www.SendWebRequest();
        if(www.error == null) {
            UR.debug("Connection Test:");
            UR.debug(www.downloadHandler.text);
        } else {
            UR.debug("Connection Failed, Server Error:");
            UR.debugError(www.error);
        }
        www.Dispose();
    }

}
