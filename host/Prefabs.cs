// The prefabs that the scripts load through Resources: Prefabs/Handlers/* (one per handler script) and,
// through Cards, Prefabs/Cards/*.
using System.Collections.Generic;
using UnityEngine;

static class Prefabs
{
    public static void Build()
    {
        handler<httpHandler>();
        handler<wsHandler>();
        wrtcHandler wrtc = handler<wrtcHandler>();
        dataChannelParams channel = wrtc.gameObject.AddComponent<dataChannelParams>();
        // Inside Prefabs, a bare "Build" means this class's Build method, so the Build helper
        // class needs global::.
        global::Build.SetAll(channel, "channelName", "game", "ordered", true, "maxRetransmits", -1, "updateTimerMs", 50);
        // The handler gets a single data channel, the one configured above.
        wrtc.dataChannelList = new List<dataChannelParams> { channel };
        handler<cardHandler>();
        handler<cryptoHandler>();
        soundHandler sound = handler<soundHandler>();
        // Three separate sources let the loop and two one-off sounds play at the same time.
        sound.audioLoop = sound.gameObject.AddComponent<AudioSource>();
        sound.audioSingularPrimary = sound.gameObject.AddComponent<AudioSource>();
        sound.audioSingularSecondary = sound.gameObject.AddComponent<AudioSource>();
        foreach (string clip in new[] { "faceSound", "canonBallSound", "clashSound", "manaCreateSound", "goldCreateSound", "goldSpendSound",
            "scrapSpendSound", "DestroyCard", "crabSound", "reviveSound", "hpLossSound", "battleSound", "cardDrawSound", "lifeStealSound", "mainMusic" })
            global::Build.Set(sound, clip, new AudioClip(clip));
        global::Build.Set(sound, "factionMusic", new[] { new AudioClip("piratesMusic"), new AudioClip("buildersMusic"), new AudioClip("noblesseMusic"), new AudioClip("nightwalkersMusic") });
        Cards.Build();
    }

    static T handler<T>() where T : MonoBehaviour
    {
        T h = new GameObject(typeof(T).Name).AddComponent<T>();
        // Assets are keyed by type name, as in "Prefabs/Handlers/httpHandler".
        Engine.AddAsset("Prefabs/Handlers/" + typeof(T).Name, h.gameObject);
        return h;
    }
}
