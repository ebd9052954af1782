/*
 * Test hooks that link GameObjects in two ways. ABCon attaches a ConnectionPointEditor to A, takes
 * its layer and point model from Editor, and points it at B. CDCon passes C and D to
 * Editor.Connect.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class PathEditorTest : MonoBehaviour
{
    public PathEditorControl Editor;
    public GameObject A;
    public GameObject B;
    public GameObject C;
    public GameObject D;
    public GameObject APoint;
    public GameObject BPoint;
    public GameObject CPoint;
    public GameObject DPoint;
    private float Timing;
    void Start()
    {
        Timing = 0;
    }
    public void ABCon()
    {
        var connector = A.AddComponent<ConnectionPointEditor>();
        connector.EditorLayer = Editor.EditorLayerID;
        connector.ConPointModel = Editor.PointIndicator;
        connector.NextObject = B;
    }
    public void CDCon()
    {
        // Each end is given as its object plus the world position and up direction of its matching
        // point object.
        Editor.Connect(C, CPoint.transform.position, CPoint.transform.up, D, DPoint.transform.position, DPoint.transform.up, 0.1f);
    }
}
