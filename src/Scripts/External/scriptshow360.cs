/*
 * Parses the step's position string and maps it through EnvironmentConstraints.ARDIToUnity, parses
 * angle and transparency as invariant-culture floats, passes them with the texture name to
 * SceneBuilder360.CreateTemporaryScene, and finishes inside Begin.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class scriptshow360 : ScriptStep
{
    public string Position = "0,0,0";
    public string Texture = "";
    public string Angle = "0";
    public string Transparency = "0.4";

    public override void Begin()
    {
        base.Begin();

        Vector3 Pos = EnvironmentConstraints.ARDIToUnity(ParsePosition(Position));

        float Ang = ParseFloat(Angle);
        float Trans = ParseFloat(Transparency);

        View360.SceneBuilder360.CreateTemporaryScene(Pos, Texture, Ang, Trans);
        Finished();
    }
}
