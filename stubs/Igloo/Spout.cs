// Stand-in for the Spout texture-sharing plugin (SpoutSender) and the Igloo toolkit's SpoutSenderShaderPass: a sender
// holds the texture it would share under its name; no other program receives it here.
using UnityEngine;

namespace Spout {
    public class SpoutSender : MonoBehaviour {
        public string sharingName;
        public RenderTexture texture { get; private set; }

        public void InitailiseTexture(int width, int height) {
            texture = new RenderTexture(width, height, 24);
            if (string.IsNullOrEmpty(sharingName)) sharingName = gameObject.name;
            Camera cam = GetComponent<Camera>();
            if (cam != null) cam.targetTexture = texture;
        }
    }
}

namespace Igloo {
    public class SpoutSenderShaderPass : MonoBehaviour {
        public string senderName;
        public RenderTexture camTexture;

        public void CreateSender(string name) { senderName = name; }
    }
}
