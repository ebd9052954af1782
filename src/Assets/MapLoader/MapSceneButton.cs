/*
 * Passes ARDIID either to ARDIServer.Sign to open the GPS map page, or to the MapLoader panel,
 * which it activates and reloads.
 */
using System;
using UnityEngine;

public class MapSceneButton : MonoBehaviour
{

    public int ARDIID = 8;

    public String Mode = "POSITION";

    public MapLoader ML;

    public void ShowMap()
    {
        if (Mode == "GPS")
        {
            //Redirect to the GPS Page
            ARDIServer ARDIServer = DataCore.GetCore().GetComponent<ARDIServer>();
            Application.OpenURL(ARDIServer.Sign("http://" + ARDIServer.WebURL + "/views/map?asset=" + ARDIID));
        }
        else
        {
            // Activated before Load, which starts a coroutine on it.
            ML.gameObject.SetActive(true);
            ML.AssetID = ARDIID;
            ML.Load();
        }
    }
}
