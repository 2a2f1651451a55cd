/*
 * Builds a WebRTC peer link to the other player. Offers, answers and ICE candidates go out through
 * UR.WsH.socketSend and come in through OnMediaOffer, OnMediaAnswer and OnIceCandidate.
 * configurePeer creates the peer and one outgoing data channel per dataChannelList entry, and the
 * session starts once every sender is open and as many incoming channels have arrived.
 * pushOutgoingMsg frames messages into per-channel queues that timed coroutines drain one frame
 * per tick, and incoming frames go to the per-channel msgRecievedEvents delegates.
 */
using UnityEngine.Events;
using UnityEngine;
using Unity.WebRTC;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System;

public class wrtcHandler : MonoBehaviour
{
    public delegate void messageRecievedDelegate(Byte[] msg);
    /// <summary>
    /// Called on every send tick just before that channel's queue is checked, so a handler can
    /// queue a frame for the same tick.
    /// </summary>
    public delegate void messageAboutToSendDelegate();

    public delegate void gameStartedDelegate();
    public delegate void gameEndedDelegate();

    public delegate void dataChannelsRecreatedDelegate();

    [HideInInspector]
    public RTCPeerConnection peer;
    /// <summary>
    /// The list order fixes each channel's index for queues, handlers and timers. Incoming channels
    /// are matched back by channelName, so names should be distinct and equal on both peers.
    /// </summary>
    public List<dataChannelParams> dataChannelList;
    private List<RTCDataChannel> channelSenders;
    /// <summary>
    /// Kept in arrival order, not by index, only so they can be closed.
    /// </summary>
    private List<RTCDataChannel> channelRecievers;
    /// <summary>
    /// Counts of opened senders and of arrived receivers; startSessionIfWebRTCReady compares both
    /// with dataChannelList.Count.
    /// </summary>
    private int senderSetup;
    private int recieverSetup;


    public uint getMaxMsgSize() { return MAX_BYTES_PER_MSG; }
    /// <summary>
    /// Caps a whole frame, so with the 12-byte header from pushOutgoingMsg a payload can be at most
    /// 116 bytes.
    /// </summary>
    const uint MAX_BYTES_PER_MSG = 128;

    private List<Queue<Byte[]>> outgoingQList;
    private List<uint> outgoingQListSize;

    public gameStartedDelegate gameStarted;
    public gameStartedDelegate gameEnded;
    /// <summary>
    /// Both lists hold one delegate per channel index and are reset to no-ops each time
    /// configurePeer runs. Handlers set before a reconnect are dropped and must be set again after
    /// dataChannelsRecreated.
    /// </summary>
    public List<messageRecievedDelegate> msgRecievedEvents;
    public List<messageAboutToSendDelegate> msgAboutToSendEvents;
    public dataChannelsRecreatedDelegate dataChannelsRecreated;

    private void Awake()
    {
        // A duplicate destroys itself before creating any lists, and OnDestroy uses those null
        // lists to tell it apart.
        if (UR.WrH != null)
        {
            Destroy(this.gameObject); //Singleton
        }
        else
        {
            channelSenders = new List<RTCDataChannel>();
            channelRecievers = new List<RTCDataChannel>();
            outgoingQList = new List<Queue<Byte[]>>();
            outgoingQListSize = new List<uint>();
            msgRecievedEvents = new List<messageRecievedDelegate>();
            msgAboutToSendEvents = new List<messageAboutToSendDelegate>();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        configurePeer();

        // Needs at least one dataChannelList entry. The division is on integer milliseconds:
        // timers of 100, 150 and 200 ms give GCD 50, then 50 / 3 = 16 and 0.016 seconds.
        distributedDelta = findGCD() / dataChannelList.Count;
        distributedDelta /= 1000f;
        // The send loops start once here and keep running across reconnects, because configurePeer
        // refills every per-channel list before it returns.
        StartCoroutine(distributedChannelCreation());
    }
    private void OnDestroy()
    {
        // A duplicate that removed itself in Awake has nothing to close.
        if (channelRecievers != null)
        {
            // false keeps a new peer from being built while this object is going away.
            disconnectWebRTC(false);
        }
    }

    [Header("WebRTC Config")]
    [SerializeField]
    private float reQueueWait = 20f;
    [SerializeField]
    private float moveOnWaitRec = 46f;
    public String otherUser = "";

    public void searchStarted()
    {
        UR.inQueue();
        UR.debug("Waiting for session from server...");
    }
    public void sessionFound(string otherUsr)
    {
        otherUser = otherUsr;
        UR.inNegotiation();

        UR.debug("Server found session with Selected User:  " + otherUser);

        // Only the side with priority 1 makes the offer; the other side waits for OnMediaOffer and
        // answers.
        if (UR.playerPriority == 1)
        {
            UR.debug("WebRTC: Creating Media Offer");
            StartCoroutine(createInitialOffer());
        }
    }

    public void OnMediaOffer(Byte[] msgBytes)
    {
        UR.debug("WebRTC: Media Offer Recieved");
        // msgBytes still starts with the WebSocket header byte, so the SDP type sits at index 1;
        // with fewer than two bytes that type byte is missing.
        if (msgBytes == null || msgBytes.Length < 2)
        {
            UR.debugError("WebRTC ex: Incompatible Message Recieved");
            return;
        }
        RTCSessionDescription offer = deserializeSessionDesc(msgBytes,1);
        StartCoroutine(onRecievedOffer(offer));
    }
    public void OnMediaAnswer(Byte[] msgBytes)
    {
        UR.debug("WebRTC: Media Answer Recieved");
        if (msgBytes == null || msgBytes.Length < 2)
        {
            UR.debugError("WebRTC ex: Incompatible Message Recieved");
            return;
        }
        RTCSessionDescription answer = deserializeSessionDesc(msgBytes, 1);
        StartCoroutine(onRecievedAnswer(answer));
    }
    public void OnIceCandidate(Byte[] msgBytes)
    {
        UR.debug("WebRTC: Ice Candidate Recieved");
        try
        {
            // The candidate bytes start after the header byte; a malformed buffer throws here and
            // the empty catch skips that candidate.
            RTCIceCandidateInit Candidate = deserializeIceCandInit(msgBytes, 1);
            peer.AddIceCandidate(new RTCIceCandidate(Candidate));
        }
        catch
        {
        }
    }





    void configurePeer()
    {
        // Config and create new connection
        senderSetup = 0;
        // Resetting the counters and lists keeps the indices aligned with the new peer;
        // createChannels refills the lists.
        recieverSetup = 0;
        channelSenders.Clear();
        channelRecievers.Clear();
        outgoingQList.Clear();
        outgoingQListSize.Clear();
        msgRecievedEvents.Clear();
        msgAboutToSendEvents.Clear();

        RTCConfiguration configuration = new RTCConfiguration
        {
            iceServers = new[] {
                new RTCIceServer {
                    // The STUN entries let each side learn its public address; the TURN entry over
                    // TCP port 443 relays traffic when no direct path works.
                    urls = new string[] { "stun:stun.l.google.com:19302", "stun:stun3.l.google.com:19302", "stun:stun4.l.google.com:19302", "turn:turn.anyfirewall.com:443?transport=tcp"},
                    credential = "webrtc",
                    username = "webrtc"
                }
            }
        };

        peer = new RTCPeerConnection(ref configuration);

        // Each local candidate is serialized and sent with first byte 10, which wsHandler's
        // dispatch passes to UR.WrH.OnIceCandidate.
        peer.OnIceCandidate = async candidate =>
        {
            UR.debug("WebRTC: Ice Candidate Found");
            RTCIceCandidateInit iCand = new RTCIceCandidateInit();
            iCand.candidate = candidate.Candidate;
            iCand.sdpMid = candidate.SdpMid;
            iCand.sdpMLineIndex = candidate.SdpMLineIndex;

            Byte[] iCandBytes = serializeIceCandInit(iCand);

            await UR.WsH.socketSend(10, iCandBytes);
        };

        peer.OnIceConnectionChange = change =>
        {
            if (change == RTCIceConnectionState.Failed || change == RTCIceConnectionState.Disconnected)
            {
                UR.debug("Lost connection to other player");
                if (UR.BSC != null)
                {
                    UR.BSC.lostConnection();
                }
                // Closes the old peer and its channels, then builds a fresh peer at once.
                disconnectWebRTC();
            }
            else if (change == RTCIceConnectionState.Connected)
            {
                startSessionIfWebRTCReady();
            }
        };


        createChannels();
    }

    /// <summary>
    /// Closes the channels and the peer; a new peer is built unless reconfigure is false.
    /// </summary>
    public void disconnectWebRTC(bool reconfigure = true)
    {
        UR.debug("WebRTC: Disconecting");

        for (int i = 0; i < channelRecievers.Count; i++)
        {
            if (channelRecievers[i] != null)
            {
                channelRecievers[i].Close();
            }
        }
        for (int i = 0; i < channelSenders.Count; i++)
        {
            if (channelSenders[i] != null)
            {
                channelSenders[i].Close();
            }
        }
        if (peer != null)
        {
            peer.Close();
            peer.Dispose();
        }
        if (reconfigure)
        {
            configurePeer();
        }
    }

    void createChannels()
    {
        //Add reciever channel trigger
        peer.OnDataChannel = evtChannel =>
        {
            // Maps the remote label to the local index, so a message reaches the handler at the
            // same position as its sender's entry. An unknown label gives -1, and
            // handleReceiveMessage rejects its messages.
            int recieverIndex = getDataChannelIndex(evtChannel.Label);

            evtChannel.OnMessage = (msg) =>
            {
                handleReceiveMessage(msg, recieverIndex);
            };
            channelRecievers.Add(evtChannel);
            recieverSetup++;
            startSessionIfWebRTCReady();
        };

        for (int i = 0; i < dataChannelList.Count; i++)
        {
            // A copy for each iteration, so each OnOpen closure keeps its own index instead of the
            // shared loop variable.
            int channelIndex = i;
            RTCDataChannelInit meta = new RTCDataChannelInit();
            meta.ordered = dataChannelList[channelIndex].ordered;
            // -1 leaves maxRetransmits unset, so the channel keeps retrying until delivery.
            if (dataChannelList[channelIndex].maxRetransmits != -1)
            {
                meta.maxRetransmits = dataChannelList[channelIndex].maxRetransmits;
            }

            channelSenders.Add(peer.CreateDataChannel(dataChannelList[channelIndex].channelName, meta));
            channelSenders[channelIndex].OnOpen = () =>
            {
                // Sends a fixed two-byte message as soon as the channel opens, before the channel
                // counts as set up.
                channelSenders[channelIndex].Send(new Byte[] { 13, 11 });
                senderSetup++;
                startSessionIfWebRTCReady();
            };

            // The queue, the size and the no-op delegates are added at the same index as the
            // sender, keeping all per-channel lists aligned.
            outgoingQList.Add(new Queue<Byte[]>());
            outgoingQListSize.Add(0);

            msgRecievedEvents.Add(new messageRecievedDelegate(emptyMsgRecieved));
            msgAboutToSendEvents.Add(new messageAboutToSendDelegate(emptyAboutToSend));
        }

        dataChannelsRecreated?.Invoke();
    }
    void emptyAboutToSend() { }
    void emptyMsgRecieved(Byte[] msg) { }

    /// <summary>
    /// Starts one send loop per channel, waiting distributedDelta before each, so loops with
    /// related timers tick at staggered moments; at 0.016 s, channel 1 starts 0.032 s after Start.
    /// </summary>
    private IEnumerator distributedChannelCreation()
    {
        for (int i = 0; i < dataChannelList.Count; i++)
        {
            yield return new WaitForSecondsRealtime(distributedDelta);
            int channelIndex = i;
            StartCoroutine(handleOutgoingQueue(channelIndex, dataChannelList[channelIndex].updateTimerMs / 1000f));
        }
    }

    private void startSessionIfWebRTCReady()
    {
        //Stop once both have been created
        if (senderSetup >= dataChannelList.Count && recieverSetup >= dataChannelList.Count)
        {
            // This can pass more than once, for example from the ICE Connected callback after all
            // channels opened, and then repeats UR.WsH.wsClose and UR.inSession.
            UR.debug("WebRTC: Session Starting");

            _=UR.WsH.wsClose();

            UR.inSession();
        }
    }

    void handleReceiveMessage(Byte[] msgBytesComplete, int channelIndex)
    {
        if (channelIndex < 0 || channelIndex >= msgRecievedEvents.Count || msgBytesComplete == null)
        {
            UR.debugError("WebRTC ex: Incompatible Message Recieved");
            return;
        }
        if (msgBytesComplete.Length <= MAX_BYTES_PER_MSG)
        {
            msgRecievedEvents[channelIndex]?.Invoke(msgBytesComplete);
        }
        else
        {
            UR.debugError("WebRTC ex: Incompatible Message Recieved");
        }
    }

    void sendMessageToPeer(Byte[] msgBytes, int channelIndex)
    {
        if (msgBytes.Length <= MAX_BYTES_PER_MSG)
        {

            // A frame dequeued while the channel is not open is dropped, not put back.
            if (channelSenders[channelIndex].ReadyState == RTCDataChannelState.Open && msgBytes != null && msgBytes.Length > 0)
            {
                channelSenders[channelIndex].Send(msgBytes);
            }
        }
        else
        {
            UR.debugError("WebRTC ex: Incompatible Message Send");
        }
    }

    /// <summary>
    /// Each tick waits qCheckTimer seconds, lets the channel's msgAboutToSendEvents handler queue
    /// data, sends at most one frame, then starts a fresh copy of itself. With a 100 ms timer, at
    /// most 10 frames a second leave that channel.
    /// </summary>
    private IEnumerator handleOutgoingQueue(int channelIndex, float qCheckTimer)
    {
        yield return new WaitForSecondsRealtime(qCheckTimer);

        msgAboutToSendEvents[channelIndex]?.Invoke();

        if (outgoingQList[channelIndex].Count > 0)
        {

            // Peek comes before Dequeue so the byte count drops by the exact size of the frame
            // removed.
            outgoingQListSize[channelIndex] -= (uint)outgoingQList[channelIndex].Peek().Length;
            Byte[] bytesToSend = outgoingQList[channelIndex].Dequeue();
            sendMessageToPeer(bytesToSend, channelIndex);
        }
        StartCoroutine(handleOutgoingQueue(channelIndex, qCheckTimer));

    }
    /// <summary>
    /// An action with no payload, under promise id 0.
    /// </summary>
    public void pushOutgoingMsg(uint action)
    {
        pushOutgoingMsg(action, 0, new Byte[0]);
    }
    public void pushOutgoingMsg(uint action, uint promiseId, Byte[] rawBytes, int channelIndex = 0)
    {
        uint payloadSize = (uint)rawBytes.Length;
        // Frame layout: 4-byte length, 4-byte action, 4-byte promiseId, then the payload, each
        // number in BitConverter's machine byte order. The length counts the 8 bytes after it plus
        // the payload, so a 10-byte payload gives a 22-byte frame whose length reads 18.
        if(payloadSize <= MAX_BYTES_PER_MSG - 12)
        {
            Byte[] buffer = new Byte[payloadSize + 12];

            Array.Copy(BitConverter.GetBytes(payloadSize + 8), 0, buffer, 0, 4);
            Array.Copy(BitConverter.GetBytes(action), 0, buffer, 4, 4);
            Array.Copy(BitConverter.GetBytes(promiseId), 0, buffer, 8, 4);
            Array.Copy(rawBytes, 0, buffer, 12, payloadSize);

            outgoingQList[channelIndex].Enqueue(buffer);
            outgoingQListSize[channelIndex] += payloadSize + 12;

        }
        else
        {
            UR.debugError("WebRTC ex: Incompatible Message Send");
        }
    }

    // Trigger On Both: 
    // Create Ofer -> set local desc to offer -> on both set remote desc to offer -> 
    // on recieving end: create answer -> set local desc to answer -> send answer to initiator -> 
    // on init end: recieve answer -> on both sides set remote desc to answer

    IEnumerator createInitialOffer()
    {
        var op1 = peer.CreateOffer();
        yield return op1;
        if (!op1.IsError)
        {
            StartCoroutine(onCreateOfferSucces(op1.Desc));

        }
    }

    IEnumerator onCreateOfferSucces(RTCSessionDescription desc)
    {
        var op2 = peer.SetLocalDescription(ref desc);
        yield return op2;
        if (!op2.IsError)
        {
            UR.debug("WebRTC: Sending Media Offer");
            Byte[] descBytes = serializeSessionDesc(desc);
            // socketSend runs on a thread-pool task and the coroutine polls for its completion, so
            // the frame loop is not blocked; wsHandler routes header 8 to UR.WrH.OnMediaOffer.
            Task delayTask = Task.Run(() => {
                return UR.WsH.socketSend(8, descBytes);
            });
            yield return new WaitUntil(() => delayTask.IsCompleted);
        }
    }

    IEnumerator onRecievedOffer(RTCSessionDescription desc)
    {
        var op1 = peer.SetRemoteDescription(ref desc);
        yield return op1;
        if (!op1.IsError)
        {
            StartCoroutine(onRecievedOfferDesctiptionSet());
        }

    }

    IEnumerator onRecievedOfferDesctiptionSet()
    {
        var op2 = peer.CreateAnswer();
        yield return op2;
        if (!op2.IsError)
        {
            StartCoroutine(onAnswerCreated(op2.Desc));
        }
    }

    IEnumerator onAnswerCreated(RTCSessionDescription desc)
    {
        var op1 = peer.SetLocalDescription(ref desc);
        yield return op1;
        if (!op1.IsError)
        {
            UR.debug("WebRTC: Sending Media Answer");
            Byte[] descBytes = serializeSessionDesc(desc);
            Task delayTask = Task.Run(() => {
                return UR.WsH.socketSend(9, descBytes);
            }); yield return new WaitUntil(() => delayTask.IsCompleted);
        }
    }

    IEnumerator onRecievedAnswer(RTCSessionDescription desc)
    {
        var op1 = peer.SetRemoteDescription(ref desc);
        yield return op1;
    }



    int getDataChannelIndex(string chName)
    {
        for(int i = 0; i < dataChannelList.Count; i++)
        {
            if (dataChannelList[i].channelName.Equals(chName))
            {
                return i;
            }
        }
        return -1;
    }

    string computeSHA256Hash(string text)
    {
        using (SHA256Managed sha256 = new SHA256Managed())
        {
            return BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
        }
    }
    string computeSHA256Hash(Byte[] bytes, int offset, int count)
    {
        using (SHA256Managed sha256 = new SHA256Managed())
        {
            return BitConverter.ToString(sha256.ComputeHash(bytes,offset,count)).Replace("-", "");
        }
    }
    [Header("DataChannels Config")]
    private float distributedDelta = .2f;

    /// <summary>
    /// Euclid's algorithm: gcd(150, 100) calls gcd(100, 150), then gcd(50, 100), then gcd(0, 50),
    /// and returns 50.
    /// </summary>
    int gcd(int a, int b)
    { 
        if (a == 0) 
            return b;
        else
            return gcd(b % a, a);
    }
    int findGCD()
    {
        // Reads entry 0, so the list must not be empty; a result of 1 cannot get smaller, so the
        // loop stops early.
        int result = dataChannelList[0].updateTimerMs;
        for (int i = 1; i < dataChannelList.Count; i++)
        {
            result = gcd(dataChannelList[i].updateTimerMs, result);

            if (result == 1)
            {
                return 1;
            }
        }
        return result;
    }

    Byte[] serializeSessionDesc(RTCSessionDescription desc)
    {
        Byte[] descTextBytes = Encoding.UTF8.GetBytes(desc.sdp);
        Byte[] buffer = new Byte[1 + descTextBytes.Length];
        buffer[0] = (byte)desc.type;
        Array.Copy(descTextBytes, 0, buffer, 1, descTextBytes.Length);
        return buffer;
    }
    RTCSessionDescription deserializeSessionDesc(Byte[] descBytes, int offset = 0)
    {
        return new RTCSessionDescription() { type = (RTCSdpType)descBytes[offset], sdp = Encoding.UTF8.GetString(descBytes, 1 + offset, descBytes.Length - (1 + offset)) };
    }
    /// <summary>
    /// Layout: 2-byte candidate length, candidate text, sdpMid text, one flag byte for whether
    /// sdpMLineIndex is set, then the 4-byte index. A 40-byte candidate with a 1-byte sdpMid gives
    /// 2 + 40 + 1 + 1 + 4 = 48 bytes.
    /// </summary>
    Byte[] serializeIceCandInit(RTCIceCandidateInit iCandInit)
    {
        Byte[] candBytes = Encoding.UTF8.GetBytes(iCandInit.candidate);
        Byte[] sdpBytes = Encoding.UTF8.GetBytes(iCandInit.sdpMid);
        Byte[] lenBytes = BitConverter.GetBytes((ushort)candBytes.Length);

        Byte[] buffer = new Byte[2 + 1 + 4 + candBytes.Length + sdpBytes.Length];
        Array.Copy(lenBytes, 0, buffer, 0, 2);
        Array.Copy(candBytes, 0, buffer, 2, candBytes.Length);
        Array.Copy(sdpBytes, 0, buffer, 2 + candBytes.Length, sdpBytes.Length);
        buffer[2 + candBytes.Length + sdpBytes.Length] = (byte)(iCandInit.sdpMLineIndex.HasValue ? 1 : 0);
        Array.Copy(BitConverter.GetBytes(iCandInit.sdpMLineIndex.GetValueOrDefault()), 0, buffer, 2 + candBytes.Length + sdpBytes.Length + 1, 4);

        return buffer;
    }
    RTCIceCandidateInit deserializeIceCandInit(Byte[] iCandInitBytes, int offset = 0)
    {
        RTCIceCandidateInit Cand = new RTCIceCandidateInit();
        ushort candLen = BitConverter.ToUInt16(iCandInitBytes, offset);
        Cand.candidate = Encoding.UTF8.GetString(iCandInitBytes, offset + 2, candLen);
        // sdpMid has no length field, so it is whatever lies between the candidate and the last 5
        // bytes: with the header byte, 49 - 1 - 7 - 40 = 1 byte.
        Cand.sdpMid = Encoding.UTF8.GetString(iCandInitBytes, offset + 2 + candLen, iCandInitBytes.Length - offset - 7 - candLen);
        if (BitConverter.ToBoolean(iCandInitBytes, iCandInitBytes.Length - 5))
        {
            Cand.sdpMLineIndex = BitConverter.ToInt32(iCandInitBytes, iCandInitBytes.Length - 4);
        }
        else
        {
            Cand.sdpMLineIndex = null;
        }
        return Cand;
    }

}
