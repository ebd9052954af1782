/*
 * Marks a spot on the floor map. Each Show call records a GameObject, a world position or a
 * position local to TrackerParent. It then runs Init, which registers with Escapable, switches on
 * the TrackerParent hierarchy with the "Floor" tag shown through ShowTagged, and places a
 * TrackerPrefab clone under TrackerParent. Escaped unregisters, passes the escape on, and runs
 * EndVision to hide the floor, release the target and destroy the marker.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShowLocation : MonoBehaviour , EscapableAction {

    public Material FloorMaterial;
    public GameObject TrackerParent;
    public GameObject TrackerPrefab;
    public Material TargetMaterial;
    /// <summary>
    /// Selects how Init reads ShowLoc and Target when placing the marker.
    /// </summary>
    enum ActiveMode { Obj, Pos,LocalPos}     
    private GameObject TrackerPoint;
    private GameObject Target;
    ActiveMode AM=ActiveMode.Pos;
    Vector3 ShowLoc = Vector3.zero;

    public void Show(GameObject G) {
        
        AM = ActiveMode.Obj;
        ShowLoc = Vector3.zero;
        Target = G;
        Init();
    }

    public void Show(Vector3 V) {

        AM = ActiveMode.Pos;
        ShowLoc = V;
        Target = null;
        Init();
        
    }

    public void ShowLocal(Vector3 V) {
        AM = ActiveMode.LocalPos;
        ShowLoc = V;
        Target = null;
        Init();

    }

    /**
     * Converts from world space to the local coords of the floor.
     * */
    public Vector3 LocalLocation(Vector3 V) {
        // The result accounts for TrackerParent's position, rotation and scale, so passing it to
        // ShowLocal marks the same world point.
        return TrackerParent.transform.InverseTransformPoint(V);
    }

    private void Init() {
        Escapable.AddEscapable(this,true);

        if (Target != null)
        {
            Tagged TShow = Target.GetComponent<Tagged>();
            if (TShow == null)
            {
               TShow=Target.AddComponent<Tagged>();                
            }
            // EndVision clears Immune again and removes the component if it then holds no tags.
            TShow.Immune = true;
        }
        BeginVision();

        //Create a tracking point
        GameObject NewTrack = GameObject.Instantiate(TrackerPrefab) as GameObject;
        NewTrack.transform.parent=TrackerParent.transform;
        // Pos places the marker in world space, LocalPos in TrackerParent's space.
        if (AM == ActiveMode.Pos)
            NewTrack.transform.position = ShowLoc;
		if (AM == ActiveMode.LocalPos)
			NewTrack.transform.localPosition = ShowLoc;
		if (AM == ActiveMode.Obj){
			NewTrack.transform.localPosition=Target.transform.position;
		}
		//Fix Scaling
		if(TrackerParent.transform.parent!=null)
		{
			// The marker takes the scale of TrackerParent's parent, or unit scale when
			// TrackerParent has no parent.
			NewTrack.transform.localScale=TrackerParent.transform.parent.localScale;
		}
		else
		{
			NewTrack.transform.localScale=new Vector3(1,1,1);
		}
        TrackerPoint = NewTrack;

        
    }

    void Update() {
		if (Input.GetKeyDown(KeyCode.O)) {
			Show(new Vector3(0,0,0));
		}
	
        if (TrackerPoint != null)
        {
            // Reapplied every frame while a marker exists.
            TrackerPoint.GetComponent<Renderer>().material = TargetMaterial;
        }
        if (Input.GetKeyDown(KeyCode.Escape)){
            Escapable.Escape();
        }
    }

    private void BeginVision()
    {
        //Display Dust On The Floors        
        enabled = true;
        ShowTagged TShow = DataCore.GetCore().GetComponent<ShowTagged>();
        TShow.HighlightMaterial = FloorMaterial;
        if (enabled)
        {
            Activate(TrackerParent.gameObject, true);
            TShow.Add("Floor", TagVis.VisMode.shown);
        }
        else
        {
            Activate(TrackerParent.gameObject, false);
            TShow.Remove("Floor");
        }
    }

    void EndVision()
    {
        // Clearing enabled stops Update, so the O and Escape keys go unread until a Show call runs
        // BeginVision again.
        enabled = false;
        ShowTagged TShow = DataCore.GetCore().GetComponent<ShowTagged>();
        TShow.HighlightMaterial = FloorMaterial;
        if (enabled)
        {
            Activate(TrackerParent.gameObject, true);
            TShow.Add("Floor", TagVis.VisMode.shown);
        }
        else
        {
            Activate(TrackerParent.gameObject, false);
            TShow.Remove("Floor");
        }
        if (Target != null)
        {
            Tagged TShow1 = Target.GetComponent<Tagged>();
            if (TShow1 != null)
            {
                TShow1.Immune = false;
            }
            if (TShow1.Tags.Count == 0)
            {
                Destroy(TShow1);
            }
        }
        Destroy(TrackerPoint);
        TrackerPoint = null;
    }

    public void Escaped()
    {
        Escapable.RemoveEscapable(this);
        Escapable.Escape();
        EndVision();
    }
    
    private void Activate (GameObject G, bool Mode)
    {
        // Each object's own flag is set, depth first, so children that were individually off are
        // switched on too.
        G.active = Mode;
        //Traverse
        for (int i = 0; i < G.transform.childCount; i++) {
            Activate (G.transform.GetChild (i).gameObject, Mode);
        }
        
        
    }
}
