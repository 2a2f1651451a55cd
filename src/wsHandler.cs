/*
 * Connects to the server over a WebSocket and exchanges binary messages whose first byte selects
 * the action. wsSession starts wsConnect, whose loop reassembles each incoming message and hands
 * it to HandleMessageRecieved for dispatch, mostly to UR.WrH. socketSend writes the same shape, a
 * header byte then the payload, and only while the socket is open. wsClose sends a close frame,
 * and the receive loop ends when the reply arrives.
 */
using UnityEngine.Events;
using UnityEngine;
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

public class wsHandler : MonoBehaviour
{
    private ClientWebSocket socket;

    /// <summary>
    /// A shared zero-length payload for sends that carry only a header byte.
    /// </summary>
    private readonly byte[] emptyBytes = new Byte[0];


    // Start is called before the first frame update
    void Awake()
    {
        if (UR.WsH != null)
        {
            Destroy(this.gameObject); //Singleton
        }
    }
    void OnDestroy()
    {
        if (socket != null)
        {
            wsClose();
        }
    }
    public void wsSession(string userInput)
    {
        UR.user = userInput;
        UR.debug("Requesting session from server");
        UR.debug("Username: " + userInput);
        // A socket left from an earlier session is closed before the new one takes its place.
        if (socket != null)
        {
            _ = wsClose();
        }
        // Not awaited, so the receive loop runs on until the connection closes or throws.
        wsConnect(userInput);
    }

    public void wsQueueExit()
    {
        RequestQueueExit();
    }

    public async Task wsClose()
    {
        // Only starts the close handshake; wsConnect's loop completes it when the server's close
        // frame arrives.
        if (socket.State == WebSocketState.Open)
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        // A socket still connecting cannot send a close, so its connect is aborted instead.
        else if (socket.State == WebSocketState.Connecting)
            socket.Abort();
    }

    async Task wsConnect(String usrName)
    {
        UR.debug("WS: Atempting Login");
        try
        {
            // The loop keeps its own socket, so a later session's socket is never read here.
            ClientWebSocket socket = this.socket = new ClientWebSocket();
            // The path carries the username and the string from UR.CH.getCardString.
            await socket.ConnectAsync( new Uri(UR.wsURL + "/ws/" + usrName + "/" + UR.CH.getCardString() + "/"), CancellationToken.None);

            // One 2048-byte buffer is reused; a longer message arrives in pieces gathered in ms
            // until EndOfMessage, so 5000 bytes take at least three reads.
            ArraySegment<byte> buffer = new ArraySegment<byte>(new Byte[2048]);

            do
            {
                using (var ms = new MemoryStream())
                {
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                        ms.Write(buffer.Array, buffer.Offset, result.Count);
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // After our own close the socket is already Closed and needs no answer.
                        if (socket.State == WebSocketState.CloseReceived)
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        UnityEngine.Debug.Log(result.CloseStatusDescription);
                        break;
                    }

                    ms.Seek(0, SeekOrigin.Begin);
                    Byte[] messageBytes = ms.ToArray();

                    HandleMessageRecieved(messageBytes);
                }

            } while (socket.CloseStatus == null);
        }
        catch (Exception e)
        {
            // Any failure, including a refused connect, is logged here and ends the loop.
            UR.debugError("WS exception: Something went wrong, connection interrupted");
            UnityEngine.Debug.LogError(e);
        }
        finally
        {
            UR.debug("WS: Conneciton Ended");
        }
    }

    public async Task socketSend(Byte header)
    {
        await socketSend(header, emptyBytes);
    }

    public async Task socketSend(Byte header, Byte[] msgOtherBytes)
    {

        // When the socket is not open, the message is dropped after the log, not queued.
        if (socket != null && socket.State == WebSocketState.Open)
        {
            Byte[] buffer = new Byte[msgOtherBytes.Length + 1]; //+1 for action byte
            buffer[0] = header;
            Array.Copy(msgOtherBytes, 0, buffer, 1, msgOtherBytes.Length);
            await socket.SendAsync(new ArraySegment<byte>(buffer, 0, buffer.Length), WebSocketMessageType.Binary, true, CancellationToken.None);
        }
        else
        {
            UR.debugError("WS: Not connected to Server (request a session first)");
        }
    }
    async Task ConnectionCheck()
    {
        await socketSend(0);
    }
    async Task RequestReconnect()
    {
        UR.debug("Atempting reconnect via server:");
    }
    /// <summary>
    /// Header 11 asks to leave the queue and header 12 to leave the game, both with no payload.
    /// </summary>
    async Task RequestQueueExit()
    {
        UR.debug("Requesting queue exit");
        await socketSend(11);
    }
    async Task RequestSessionExitEmpty()
    {
        UR.debug("Requesting game exit empty");
        await socketSend(12);
    }


    void HandleMessageRecieved(byte[] msgBytes)
    {
        // An empty message has no header byte and is ignored.
        if (msgBytes == null || msgBytes.Length == 0)
        {
            return;
        }
        // The first byte picks the handler; 14 is accepted and ignored, and any unlisted value is
        // logged.
        switch (msgBytes[0])
        {
            case 1:
                UR.debugError("TEST CASE");
                break;
            case 2:
                UR.WrH.searchStarted();
                break;
            case 3:
                OnSessionFound(msgBytes);
                break;
            case 4:
                OnSessionRefound(msgBytes);
                break;
            case 5:
                OnKickUser();
                break;
            case 8:
                // The whole message goes on with its header, and these handlers skip byte 0
                // themselves.
                UR.WrH.OnMediaOffer(msgBytes);
                break;
            case 9:
                UR.WrH.OnMediaAnswer(msgBytes);
                break;
            case 10:
                UR.WrH.OnIceCandidate(msgBytes);
                break;

            case 14:
                break;
            default:
                UR.debugError("Method not found:  " + msgBytes[0].ToString() );
                break;
        }
    }

    void OnSessionFound(Byte[] msgBytes)
    {
        // Needs 173 bytes: header, priority, a 16-byte uuid, a 75-byte key and 80 more bytes; the
        // username takes whatever follows, possibly nothing.
        if (msgBytes.Length < 1 + 1 + 16 + 75 + 80)
        {
            UR.debugError("WS: Incompatible session message");
            return;
        }
        int offset = 1;

        //  [1]            = priority -> 1 Byte
        UR.playerPriority = msgBytes[offset];
        offset++;
        //  [ 2 : 17]      = uuid     -> 16 Bytes
        byte[] buffer = new Byte[16];
        Array.Copy(msgBytes, offset, buffer, 0, 16);
        offset += 16;


        //  [18 : 92]      = hdb_key  -> 75 Bytes
        Array.Copy(msgBytes, offset, UR.CrH.hdb_key_other, 0, 75);
        offset += 75;

        //  [93 : 172]     = hdb      -> 80 Bytes
        Array.Copy(msgBytes, offset, UR.CrH.hdb, 0, 80);
        offset += 80;
        //  [173 : END]    = username other
        string enemyUsername = Encoding.UTF8.GetString(msgBytes,offset, msgBytes.Length-offset);

        // The priority is stored above, before this call, because sessionFound reads it to decide
        // which side makes the offer.
        UR.WrH.sessionFound(enemyUsername);
    }

    void OnSessionRefound(Byte[] msgBytes)
    {
    }

    void OnKickUser()
    {
        UR.debugError("SERVER FORCE QUIT");
        // Application.Quit has no effect in the Unity Editor, only in a built player.
        UnityEngine.Application.Quit();
    }

}
