/*
 * Turns each view360 element of an environment XML document into an inside-out sphere carrying a
 * Scene360, parented under this builder. Each Scene360 then downloads its own photo and, every
 * frame, holds the main camera at its centre while the camera is inside it, unless IgnoreSnapping
 * lets the camera through.
 */
using System.Collections;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;

namespace View360
{
    // Builds the 360-degree photo spheres of an environment: each <view360 position="x,y,z" texture="/media/..."
    // [angle="deg"] [transparency="0..1"]/> of the environment XML becomes a Scene360 sphere, turned by its angle
    // plus NorthOffset (the environment's <north360>).
    public class SceneBuilder360 : MonoBehaviour
    {
        public float NorthOffset;

        public void BuildScene(XmlDocument Doc)
        {
            foreach (XmlNode N in Doc.GetElementsByTagName("view360"))
            {
                // A missing position or texture attribute, or a number that fails to parse, skips
                // only that view and logs a warning.
                try
                {
                    Vector3 Pos = EnvironmentConstraints.ARDIToUnity(ParseVector(N.Attributes["position"].Value));
                    float Angle = N.Attributes["angle"] != null ? float.Parse(N.Attributes["angle"].Value) : 0;
                    float Transparency = N.Attributes["transparency"] != null ? float.Parse(N.Attributes["transparency"].Value) : 0;
                    // The turn is the view's angle plus NorthOffset: an angle of 30 with a
                    // NorthOffset of 90 gives a yaw of 120 degrees.
                    GameObject G = CreateTemporaryScene(Pos, N.Attributes["texture"].Value, Angle + NorthOffset, Transparency);
                    G.transform.SetParent(transform, true);
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Invalid 360 view: " + e.Message);
                }
            }
        }

        public static GameObject CreateTemporaryScene(Vector3 Pos, string Texture, float Angle, float Transparency)
        {
            GameObject G = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            G.name = "360 " + Texture;
            G.transform.position = Pos;
            G.transform.rotation = Quaternion.Euler(0, Angle, 0);
            G.transform.localScale = new Vector3(-10, 10, 10);   // inside-out, seen from its centre
            Scene360 S = G.AddComponent<Scene360>();
            S.Transparency = Transparency;
            S.TextureURL = Texture;
            return G;
        }

        static Vector3 ParseVector(string S)
        {
            string[] P = S.Split(',');
            return new Vector3(float.Parse(P[0]), float.Parse(P[1]), P.Length > 2 ? float.Parse(P[2]) : 0);
        }
    }

    // One 360 photo sphere. It fetches its photo, and moves the camera into its centre when the camera comes
    // inside it, unless IgnoreSnapping (set while the camera is sent here on purpose; cleared on arrival).
    public class Scene360 : MonoBehaviour
    {
        public bool IgnoreSnapping;
        public float Transparency;
        public string TextureURL;

        IEnumerator Start()
        {
            string URL = TextureURL;
            if (URL == null || URL == "")
            {
                yield break;
            }
            // A URL without a scheme is taken as relative to the server's FullURL.
            if (!URL.Contains("://"))
            {
                URL = DataCore.GetCore().GetComponent<ARDIServer>().FullURL + URL;
            }
            UnityWebRequest www = UnityWebRequestTexture.GetTexture(URL);
            yield return www.SendWebRequest();
            if (www.error != null && www.error != "")
            {
                Debug.LogWarning("360 image " + URL + " failed: " + www.error);
                yield break;
            }
            // Renderer.material gives each sphere its own material copy, so photos and alpha stay
            // separate; a Transparency of 0.25 gives an alpha of 0.75. An empty URL or a failed
            // request leaves the default material.
            Material M = GetComponent<Renderer>().material;
            M.mainTexture = DownloadHandlerTexture.GetContent(www);
            M.color = new Color(1, 1, 1, 1 - Transparency);
        }

        void Update()
        {
            if (Camera.main == null)
            {
                return;
            }
            // The primitive sphere is 1 unit across, so the scale of 10 gives a radius of 5 when
            // the parents are unscaled.
            float Radius = Mathf.Abs(transform.lossyScale.y) / 2;
            float Distance = (Camera.main.transform.position - transform.position).magnitude;
            if (IgnoreSnapping)
            {
                // Snapping resumes only once the camera comes within a tenth of the radius, which
                // is 0.5 units for a radius of 5.
                if (Distance < 0.1f * Radius)
                {
                    IgnoreSnapping = false;
                }
                return;
            }
            // A camera inside the sphere is pulled back to the centre as soon as it drifts more
            // than 0.01 from it. It can leave only by jumping past the radius in a single frame or
            // while IgnoreSnapping is set.
            if (Distance < Radius && Distance > 0.01f)
            {
                Camera.main.transform.position = transform.position;
            }
        }
    }
}
