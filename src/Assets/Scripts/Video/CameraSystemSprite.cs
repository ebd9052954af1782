/*
 * Shows a CameraFeed's frames on this object's UI Image. The first Update with a feed creates a
 * placeholder texture and starts the feed with NewFrameAvailable. Later Updates decode the newest
 * bytes into the texture and rebuild the sprite, and the feed is stopped on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraSystemSprite : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    public CameraFeed Feed;
    public TextMesh NameText;

    byte[] IncomingImage;
    bool ImageChanged;
    int LastID = 0;

    void NewFrameAvailable(byte[] FD)
    {
        // Frames that arrive between Updates overwrite each other, so only the newest gets
        // decoded.
        IncomingImage = FD;
        ImageChanged = true;
    }
    Texture2D MTex;
    private void OnDestroy()
    {
        if (Feed != null) Feed.Stop();
    }

    // Update is called once per frame
    void Update()
    {
        if (Feed == null)
        {
            return;
        }
        if (MTex == null)
        {
            MTex = new Texture2D(4, 4);
            gameObject.GetComponent<Image>().sprite = Sprite.Create(MTex, new Rect(0.0f, 0.0f, MTex.width, MTex.height), new Vector2(0, 0));
            Feed.Start(NewFrameAvailable);
            return;
        }
        if (ImageChanged)
        {
            // LoadImage resizes the texture to the decoded image, which is why the sprite is
            // rebuilt from the new width and height.
            MTex.LoadImage(IncomingImage);
            gameObject.GetComponent<Image>().sprite = Sprite.Create(MTex, new Rect(0.0f, 0.0f, MTex.width, MTex.height), new Vector2(0, 0));
            ImageChanged = false;
        }
    }
}
