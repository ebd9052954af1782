/*
 * Configures and shows a scene grid from string settings. It finds the child named "Grid" under
 * the main camera's rig and fills its GridCreator with offset-corrected corner and axis points. It
 * then adds a GridLocation on the data core that reads from that grid, and registers the grid with
 * the display and level controls. Apply returns both components, or null when no such child
 * exists.
 */
using UnityEngine;

public class ShowGrid : DynamicBehaviour
{
    public GameObject GridPanel;

    public string cx = "0";
    public string cy = "0";
    public string cz = "0";

    public string yax = "0";
    public string yay = "10";

    public string xax = "10";
    public string xay = "0";

    public string scale = "1";

    public string units = "m";

    public string AnchorAsset = "0";
    public string lineevery = "1";
    public string conversion = "";

    public string xaxisname = "Grid X";
    public string yaxisname = "Grid Y";

    private MonoBehaviour[] CreateGrid()
    {
        float Width = float.Parse(cx);
        float Depth = float.Parse(cy);

        EnvironmentConstraints Cons = DataCore.GetCore().GetComponent<EnvironmentConstraints>();

        // The rig is the main camera's grandparent; only the first child named "Grid" is
        // configured before returning.
        Transform Rig = Camera.main.transform.parent.parent;
        for (int i = 0; i < Rig.childCount; i++)
        {
            if (Rig.GetChild(i).gameObject.name == "Grid")
            {
                GridCreator GridComponent = Rig.GetChild(i).gameObject.GetComponent<GridCreator>();
                // Coordinates are parsed and the environment offsets subtracted in double before
                // casting to float, so large coordinates keep their precision; any string that
                // fails to parse throws.
                GridComponent.Corner = new Vector3((float)(double.Parse(cx) - EnvironmentConstraints.OffsetX), (float)(double.Parse(cy) - EnvironmentConstraints.OffsetY), (float.Parse(cz) - EnvironmentConstraints.OffsetZ));
                GridComponent.XAxisPoint = new Vector2((float)(double.Parse(xax) - EnvironmentConstraints.OffsetX), (float)(double.Parse(xay) - EnvironmentConstraints.OffsetY));
                GridComponent.YAxisPoint = new Vector2((float)(double.Parse(yax) - EnvironmentConstraints.OffsetX), (float)(double.Parse(yay) - EnvironmentConstraints.OffsetY));
                GridComponent.LineEvery = float.Parse(lineevery);

                GridComponent.Scale = float.Parse(scale);

                // When the environment is not Y-up, y values are mirrored against Height, e.g.
                // Height 100 and a corner y of 30 give 70.
                if (!EnvironmentConstraints.YUp)
                {
                    GridComponent.Corner.y = EnvironmentConstraints.Height - GridComponent.Corner.y;
                    GridComponent.XAxisPoint.y = EnvironmentConstraints.Height - GridComponent.XAxisPoint.y;
                    GridComponent.YAxisPoint.y = EnvironmentConstraints.Height - GridComponent.YAxisPoint.y;
                }

                GridComponent.gameObject.SetActive(true);
                GridComponent.gameObject.layer = 14;
                PropertyDisplay.RegisterAs(GridComponent.gameObject, PropertyDisplay.VisionOption.decorations);

                // Each call adds another GridLocation to the data core, copying the grid's scale
                // and these display settings.
                GridLocation GL = DataCore.GetCore().AddComponent<GridLocation>();
                GL.Scale = GridComponent.Scale;
                GL.Units = units;
                GL.GC = GridComponent;
                GL.XAxisName = xaxisname;
                GL.YAxisName = yaxisname;
                GL.Conversion = conversion;

                // An AnchorAsset of "0" or empty means no anchor object is looked up.
                if (AnchorAsset != "0" && AnchorAsset != "")
                {
                    GridComponent.AnchorZ = GetObjectByARDIID(int.Parse(AnchorAsset));
                }

                foreach (Transform T in GameObject.Find("Feature Controls").transform)
                {
                    if (T.gameObject.name == "Levels")
                    {
                        T.gameObject.GetComponent<LevelUI>().AddLevel(GridComponent.gameObject, "Grid", LevelUI.LevelDetail.LayerType.effect);
                    }
                }

                MonoBehaviour[] Arr = { GridComponent, GL };
                return Arr;
            }
        }
        return null;
    }

    public override Created Apply()
    {
        return new Created(CreateGrid(), null);
    }
}
