using UnityEngine;

// A floating label over an object (isolation points, relationship ends, objectives).
public class Alerter : MonoBehaviour
{
    public enum AlertState { OK, Active }

    public string Name = "";
    public Color Colour = Color.yellow;
    public AlertState State = AlertState.OK;
    // Which side of the object the label is put on: 0 right, 1 up, 2 left, 3 down.
    public int PreviousAngle = 1;
    public bool DefaultUpwards = false;
    // Drawn by the AlertOverlayCamera while the object is hidden.
    public bool EvenWhenDisabled = false;

    void OnGUI()
    {
        Draw();
    }

    public void Draw()
    {
        if (State != AlertState.Active || Camera.main == null)
            return;

        Vector3 P = Camera.main.WorldToScreenPoint(transform.position);
        if (P.z < 0)
            return;

        int Angle = DefaultUpwards ? 1 : PreviousAngle;
        Vector2 Dir = new Vector2(Mathf.Cos(Angle * Mathf.PI / 2), Mathf.Sin(Angle * Mathf.PI / 2));
        Rect R = new Rect(P.x + Dir.x * 40 - 75, Screen.height - P.y - Dir.y * 40 - 12, 150, 24);

        Color Old = GUI.color;
        GUI.color = Colour;
        GUI.Label(R, Name);
        GUI.color = Old;
    }
}
