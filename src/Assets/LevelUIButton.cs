/*
 * Relays solo and mute button actions to LevelUI, identifying the level by LevelName.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelUIButton : MonoBehaviour
{
    public string LevelName;
    public LevelUI UI;
    public void SoloLevel()
    {
        UI.SoloLevel(LevelName);
    }

    public void MuteLevel()
    {
        UI.MuteLevel(LevelName);
    }
}
