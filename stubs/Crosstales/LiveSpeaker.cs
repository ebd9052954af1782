// Stand-in for Crosstales RT-Voice's LiveSpeaker (the speech component): no voice here, it records what it was asked to say.
using System.Collections.Generic;
using UnityEngine;

namespace Crosstales.RTVoice {
    public class LiveSpeaker : MonoBehaviour {
        /// <summary>Stand-in only: every text handed to SpeakNative, in order.</summary>
        public readonly List<string> Spoken = new List<string>();

        public void SpeakNative(string text) {
            Spoken.Add(text);
            Debug.Log("RT-Voice speaks: " + text);
        }
    }
}
