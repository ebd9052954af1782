/*
 * Collects phrases from Say during a frame and speaks them together in LateUpdate, joined by ", ",
 * after moving this object to the current VR camera. Start publishes the instance as Speaker.
 */
using UnityEngine;
using System.Text;
using Crosstales.RTVoice;

public class TTS : MonoBehaviour {
    public Crosstales.RTVoice.LiveSpeaker TTSPrefab;
    public bool Test;

    public static TTS Speaker;

    StringBuilder Buffer = new StringBuilder();

    public void Start() {
        Speaker = this;

    }

    public void Say(string Say, GameObject G = null) {
        if (G != null) {
            Debug.Log("Saying '" + Say + "' on object " + G.name);
        } else {
            Debug.Log("Saying '" + Say + "' on No Object");
        }
        // The %NAME% placeholder takes the ShaderHistory identity first, then the object's own
        // Identity, then the GameObject name.
        if (G != null && Say.IndexOf("%NAME%") >= 0) { 
            Identity I = ShaderHistory.GetIdentityFor(G);
            if (I != null) {
                Debug.Log("Got ID: " + I.Name);
                string Name = "";
                Name = I.Name;
                Say = Say.Replace("%NAME%",Name);
            } else {
                Debug.Log("No Identity Available");
                I = G.GetComponent<Identity>();
                if (I!=null) {
                    Say = Say.Replace("%NAME%", I.Name);
                } else  {
                    Say = Say.Replace("%NAME%", G.name);
                }
            }
        }

        // Without an object, placeholders are removed rather than spoken.
        Say = Say.Replace("%NAME%","");
        if (Buffer.Length>0) {
            Buffer.Append(", ");
        }
        Buffer.Append(Say);
    }

    private void Update() {
        // Setting Test speaks a sample phrase once and resets the flag.
        if (Test) { 
            Say("Oh, Hello There!");
            Test = false;
        }
    }

    private void LateUpdate() {
        if (Buffer.Length>0) {
            transform.SetParent(VRCameraState.Current.transform, false);
            transform.localPosition = Vector3.zero;

            // Say calls made later in the same frame wait for the next LateUpdate.
            TTSPrefab.SpeakNative(Buffer.ToString()); 

            Buffer.Clear();
        }
    }


}
