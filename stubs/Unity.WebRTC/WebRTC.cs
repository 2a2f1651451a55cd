// Small working replacement for Unity's WebRTC package: two peers on this machine joined over loopback
// TCP. SetLocalDescription opens a listener and raises its address as the only ICE candidate; the
// offering side connects to the candidate it is given. Data channels travel as frames on that link, and
// every callback reaches the scripts through the SynchronizationContext of the thread that made the
// peer (the main thread). The ICE servers of the configuration are not contacted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.WebRTC
{
    public enum RTCSdpType { Offer, Pranswer, Answer, Rollback }
    public enum RTCIceConnectionState { New, Checking, Connected, Completed, Failed, Disconnected, Closed, Max }
    public enum RTCDataChannelState { Connecting, Open, Closing, Closed }

    public struct RTCIceServer
    {
        public string[] urls;
        public string credential;
        public string username;
    }

    public struct RTCConfiguration
    {
        public RTCIceServer[] iceServers;
    }

    public struct RTCSessionDescription
    {
        public RTCSdpType type;
        public string sdp;
    }

    public class RTCIceCandidateInit
    {
        public string candidate;
        public string sdpMid;
        public int? sdpMLineIndex;
    }

    public class RTCIceCandidate
    {
        public string Candidate { get; }
        public string SdpMid { get; }
        public int? SdpMLineIndex { get; }

        public RTCIceCandidate(RTCIceCandidateInit init)
        {
            Candidate = init.candidate;
            SdpMid = init.sdpMid;
            SdpMLineIndex = init.sdpMLineIndex;
        }
    }

    public class RTCDataChannelInit
    {
        public bool? ordered;
        public int? maxRetransmits;
    }

    public class AsyncOperationBase : CustomYieldInstruction
    {
        public bool IsError { get; internal set; }
        public bool IsDone { get; internal set; } = true;
        public override bool keepWaiting { get { return !IsDone; } }
    }

    public class RTCSessionDescriptionAsyncOperation : AsyncOperationBase
    {
        public RTCSessionDescription Desc { get; internal set; }
    }

    public class RTCSetSessionDescriptionAsyncOperation : AsyncOperationBase { }

    public delegate void DelegateOnIceCandidate(RTCIceCandidate candidate);
    public delegate void DelegateOnIceConnectionChange(RTCIceConnectionState state);
    public delegate void DelegateOnDataChannel(RTCDataChannel channel);
    public delegate void DelegateOnOpen();
    public delegate void DelegateOnMessage(byte[] bytes);

    public class RTCDataChannel
    {
        readonly RTCPeerConnection peer;
        public string Label { get; }
        public RTCDataChannelState ReadyState { get; internal set; } = RTCDataChannelState.Connecting;
        public DelegateOnOpen OnOpen { get; set; }
        public DelegateOnMessage OnMessage { get; set; }

        internal RTCDataChannel(RTCPeerConnection peer, string label)
        {
            this.peer = peer;
            Label = label;
        }

        /// <summary>
        /// A send on a channel that is not Open is silently dropped here. Unity's RTCDataChannel
        /// throws an InvalidOperationException instead.
        /// </summary>
        public void Send(byte[] msg)
        {
            if (ReadyState == RTCDataChannelState.Open) peer.write(RTCPeerConnection.FrameData, Label, msg);
        }

        /// <summary>
        /// Only the local state changes, and the far end is not told. In Unity, closing a data
        /// channel closes it for both peers.
        /// </summary>
        public void Close() { ReadyState = RTCDataChannelState.Closed; }
    }

    public class RTCPeerConnection : IDisposable
    {
        internal const byte FrameOpen = 1, FrameData = 2;

        readonly SynchronizationContext context;
        readonly List<RTCDataChannel> local = new List<RTCDataChannel>();
        readonly Dictionary<string, RTCDataChannel> remote = new Dictionary<string, RTCDataChannel>();
        readonly object writeLock = new object();
        RTCSdpType? localType;
        TcpListener listener;
        TcpClient link;
        NetworkStream stream;
        volatile bool closed;

        public DelegateOnIceCandidate OnIceCandidate { get; set; }
        public DelegateOnIceConnectionChange OnIceConnectionChange { get; set; }
        public DelegateOnDataChannel OnDataChannel { get; set; }

        public RTCPeerConnection(ref RTCConfiguration configuration)
        {
            context = SynchronizationContext.Current;
        }

        void post(Action action)
        {
            if (context == null) action();
            else context.Post(_ => { if (!closed) action(); }, null);
        }

        /// <summary>
        /// The options are ignored: every channel shares the one TCP link, whatever ordered or
        /// maxRetransmits ask for. Unity passes these settings on to the channel it creates.
        /// </summary>
        public RTCDataChannel CreateDataChannel(string label, RTCDataChannelInit options = null)
        {
            RTCDataChannel channel = new RTCDataChannel(this, label);
            local.Add(channel);
            return channel;
        }

        /// <summary>
        /// The returned operation is already done, and its SDP is a fixed template with a fresh id.
        /// Unity's operation completes later, and its SDP describes the real session.
        /// </summary>
        public RTCSessionDescriptionAsyncOperation CreateOffer() { return describe(RTCSdpType.Offer); }
        public RTCSessionDescriptionAsyncOperation CreateAnswer() { return describe(RTCSdpType.Answer); }

        RTCSessionDescriptionAsyncOperation describe(RTCSdpType type)
        {
            string sdp = "v=0\r\no=- " + Guid.NewGuid().ToString("N") + " 0 IN IP4 127.0.0.1\r\ns=-\r\nm=application 9 TCP webrtc-datachannel\r\n";
            return new RTCSessionDescriptionAsyncOperation { Desc = new RTCSessionDescription { type = type, sdp = sdp } };
        }

        /// <summary>Opens the loopback listener and raises its address as an ICE candidate.</summary>
        public RTCSetSessionDescriptionAsyncOperation SetLocalDescription(ref RTCSessionDescription desc)
        {
            localType = desc.type;
            if (listener == null && !closed)
            {
                listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                RTCIceCandidate candidate = new RTCIceCandidate(new RTCIceCandidateInit {
                    candidate = "candidate:1 1 tcp 2122260223 127.0.0.1 " + port + " typ host tcptype passive", sdpMid = "0", sdpMLineIndex = 0 });
                post(() => OnIceCandidate?.Invoke(candidate));
                Task.Run(accept);
            }
            return new RTCSetSessionDescriptionAsyncOperation();
        }

        public RTCSetSessionDescriptionAsyncOperation SetRemoteDescription(ref RTCSessionDescription desc)
        {
            // The remote SDP is never read, and a null sdp is the only thing reported as an error.
            // Unity parses the description and reports one that is malformed.
            return new RTCSetSessionDescriptionAsyncOperation { IsError = desc.sdp == null };
        }

        /// <summary>The offering side connects to the candidate; the answering side waits to be reached.</summary>
        public bool AddIceCandidate(RTCIceCandidate candidate)
        {
            string[] parts = candidate.Candidate.Split(' ');
            if (parts.Length < 6 || !IPAddress.TryParse(parts[4], out IPAddress address) || !int.TryParse(parts[5], out int port)) return false;
            if (localType == RTCSdpType.Offer && link == null && !closed)
            {
                Task.Run(async () => {
                    try
                    {
                        TcpClient client = new TcpClient();
                        await client.ConnectAsync(address, port);
                        linkUp(client);
                    }
                    catch (Exception) { post(() => OnIceConnectionChange?.Invoke(RTCIceConnectionState.Failed)); }
                });
            }
            return true;
        }

        async Task accept()
        {
            try { linkUp(await listener.AcceptTcpClientAsync()); }
            catch (Exception) { }
        }

        void linkUp(TcpClient client)
        {
            lock (writeLock)
            {
                if (closed || link != null) { client.Close(); return; }
                link = client;
                link.NoDelay = true;
                stream = link.GetStream();
            }
            listener?.Stop();
            post(() => OnIceConnectionChange?.Invoke(RTCIceConnectionState.Connected));
            foreach (RTCDataChannel channel in local.ToArray())
            {
                write(FrameOpen, channel.Label, new byte[0]);
                post(() => {
                    channel.ReadyState = RTCDataChannelState.Open;
                    channel.OnOpen?.Invoke();
                });
            }
            Task.Run(readLoop);
        }

        // Frame: kind (1 byte), label length (1 byte), label, payload length (4 bytes), payload.
        internal void write(byte kind, string label, byte[] payload)
        {
            byte[] name = Encoding.UTF8.GetBytes(label);
            byte[] frame = new byte[2 + name.Length + 4 + payload.Length];
            frame[0] = kind;
            frame[1] = (byte)name.Length;
            Array.Copy(name, 0, frame, 2, name.Length);
            Array.Copy(BitConverter.GetBytes(payload.Length), 0, frame, 2 + name.Length, 4);
            Array.Copy(payload, 0, frame, 6 + name.Length, payload.Length);
            lock (writeLock)
            {
                try { stream?.Write(frame, 0, frame.Length); }
                catch (Exception) { }
            }
        }

        void readLoop()
        {
            try
            {
                BinaryReader reader = new BinaryReader(stream);
                while (!closed)
                {
                    byte kind = reader.ReadByte();
                    string label = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadByte()));
                    byte[] payload = reader.ReadBytes(reader.ReadInt32());
                    if (kind == FrameOpen)
                    {
                        RTCDataChannel channel = new RTCDataChannel(this, label) { ReadyState = RTCDataChannelState.Open };
                        remote[label] = channel;
                        post(() => OnDataChannel?.Invoke(channel));
                    }
                    else if (kind == FrameData && remote.TryGetValue(label, out RTCDataChannel target))
                    {
                        post(() => { if (target.ReadyState == RTCDataChannelState.Open) target.OnMessage?.Invoke(payload); });
                    }
                }
            }
            catch (Exception) { }
            // The link dropped from the other side: the side that called Close hears nothing.
            if (!closed)
            {
                foreach (RTCDataChannel channel in local) channel.ReadyState = RTCDataChannelState.Closed;
                post(() => OnIceConnectionChange?.Invoke(RTCIceConnectionState.Disconnected));
            }
        }

        public void Close()
        {
            if (closed) return;
            closed = true;
            foreach (RTCDataChannel channel in local) channel.ReadyState = RTCDataChannelState.Closed;
            foreach (RTCDataChannel channel in remote.Values) channel.ReadyState = RTCDataChannelState.Closed;
            lock (writeLock)
            {
                link?.Close();
                listener?.Stop();
            }
        }

        /// <summary>Releases what Close has not already released: here, nothing more.</summary>
        public void Dispose() { Close(); }
    }
}
