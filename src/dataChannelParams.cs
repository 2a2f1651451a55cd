/*
 * Holds one channel's settings: name, ordering, retransmits, mode, timer.
 */
using UnityEngine;

public class dataChannelParams : MonoBehaviour
{
    public string channelName;
    public bool ordered;
    public int maxRetransmits;
    public bool commandBased;    
    public int updateTimerMs = 200;
}
