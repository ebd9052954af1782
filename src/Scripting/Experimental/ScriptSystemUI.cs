/*
 * Holds inspector references to a GUI skin, two textures and a set of movie textures.
 */
using UnityEngine;
using UnityEngine.Video;

public class ScriptSystemUI:MonoBehaviour {
    public GUISkin Skin;
    public Texture2D Black;
    public Texture2D NextImage;
    public MovieTexture[] Movies;
}
