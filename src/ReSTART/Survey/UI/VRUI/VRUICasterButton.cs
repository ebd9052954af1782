/*
 * Hands its server URL to InterScene when pressed, resets the stored username and password, and
 * reloads the environment scene.
 */
using UnityEngine;

public class VRUICasterButton : MonoBehaviour
{
    public string URL = "http://demo.example/s/bm";
    public void Click()
    {
        // Every URL takes the default branch.
        switch (URL)
        {
            default:
                InterScene IS = InterScene.Get();
                IS.Username = "";
                IS.Password = "";
                IS.ServerURL = URL;
                UnityEngine.SceneManagement.SceneManager.LoadScene("Virtual Environment");
                break;
        }
    }


}
