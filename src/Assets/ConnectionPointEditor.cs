/*
 * Lets the user pick or place a connection point on the object this component sits on, then size
 * and nudge it before handing the result to ConnectionEditor. OnEnable builds one marker per
 * ConnectionPoint component, adds MeshColliders to part renderers that lack one, and moves those
 * renderers to EditorLayer so mouse rays can hit them. OnDisable and OnDestroy undo that setup.
 * Update runs a small state machine in Mode: hover and click in choosing, mouse scaling in sizing,
 * keypad nudging in adjusting. A click or Continue advances the mode, and Commit writes position,
 * normal and radius into ConEditor.PointInfo and destroys this component.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConnectionPointEditor : MonoBehaviour {

	public GameObject MouseIndicatorModel;
	public GameObject ConPointModel;
	public ConnectionEditor ConEditor;
	/// <summary>
	/// Raycasts in Update only see colliders on layers in this mask, so renderers moved to
	/// EditorLayer can be hit only if the mask includes that layer.
	/// </summary>
	public LayerMask EditorMask;

	/// <summary>
	/// OnEnable assigns this layer to every collected part renderer while editing; OnDisable puts
	/// child renderers back to OriginalLayer.
	/// </summary>
	public int EditorLayer = 27;

    [HideInInspector]
	public EditorMode Editor;

    /// <summary>
    /// Marker objects, one per ConnectionPoint component, in the order OnEnable found them;
    /// GetPointInfoFor and HighlightPoint index into this list.
    /// </summary>
    private List<GameObject> Points = new List<GameObject>();

	/// <summary>
	/// Marker that follows the mouse over the model; OnEnable creates it once at scale 0.15, and it
	/// stays hidden until AttachToModel shows it.
	/// </summary>
	private GameObject MousePoint;

	public Vector3 SourcePoint = Vector3.zero;

	private BoxCollider OriginalBox;
	/// <summary>
	/// NewMeshColliders holds colliders this component added itself and removes on disable;
	/// ExistingMeshColliders holds colliders that were already there, which are left in place.
	/// </summary>
	private List<MeshCollider> NewMeshColliders;
	private List<MeshCollider> ExistingMeshColliders;
	
	private int OriginalLayer;

	public GameObject NextObject = null;

	public ActiveMode Mode = ActiveMode.choosing;

	/// <summary>
	/// Update handles sizing and adjusting explicitly; any other value, including done and
	/// cancelled, runs the choosing branch.
	/// </summary>
	public enum ActiveMode {
		choosing,
		sizing,
		adjusting,
		done,
		cancelled
	}

	/// <summary>
	/// Set while the mouse hovers a marker in Points, whether or not it is clicked.
	/// </summary>
	public ConnectionPoint.PointInfo Clicked;

	private GameObject CustomAttach;


	/// <summary>
	/// Copies marker i's world position, facing and x scale into a fresh ConEditor.PointInfo; x is
	/// used because OnEnable stretches each marker's z five times.
	/// </summary>
	public void GetPointInfoFor(int i)
	{
		ConEditor.PointInfo = new ConnectionEditor.ConnectionPointInfo();
		ConEditor.PointInfo.Position = Points[i].transform.position;
		ConEditor.PointInfo.Normal = Points[i].transform.forward;
		ConEditor.PointInfo.Radius = Points[i].transform.lossyScale.x;

		ConEditor.PointInfo.Defined = true;
	}

	/// <summary>
	/// Advances sizing to adjusting, or commits SelectedPoint from adjusting; in any other mode it
	/// does nothing.
	/// </summary>
	public void Continue() {
		if(Mode == ActiveMode.sizing) {
			Mode = ActiveMode.adjusting;
			ConEditor.SetText("Use the keypad to perform any final adjustments on the position of the connector.", true);
		}
		else if(Mode == ActiveMode.adjusting) {
			Commit(this.gameObject, SelectedPoint.transform.position, SelectedPoint.transform.forward, SelectedPoint.transform.lossyScale);
		}
	}

	/// <summary>
	/// Only the marker at index is shown; an index outside 0..Count-1 hides every marker.
	/// </summary>
	public void HighlightPoint(int index)
	{
		for(int i = 0; i < Points.Count; ++i)
		{
			if(i == index)
			{
				Points[i].SetActive(true);
			}
			else
			{
				Points[i].SetActive(false);
			}
		}
	}

	public void UnhighlightPoint()
	{
		foreach(GameObject P in Points)
		{
			P.SetActive(false);
		}
	}

	/// <summary>
	/// OnEnable returns before building the collider lists when ConPointModel is unassigned, so
	/// Start runs it again if that happened.
	/// </summary>
	void Start () {
		if(NewMeshColliders == null) {
			OnEnable();
		}
		Editor = Camera.main.GetComponent<EditorMode>();
	}
	
	/// <summary>
	/// Destroy is deferred to the end of the frame, so M.gameObject can still be read after
	/// Destroy(M) below.
	/// </summary>
	private void OnDisable()
	{
		foreach(GameObject G in Points) {
			Destroy(G);
		}

		if(MousePoint != null) {
			Destroy(MousePoint);
		}

		// Added colliders are removed only inside this check, so they are cleaned up only when
		// OnEnable found a BoxCollider on the root.
		if(OriginalBox != null) {
			OriginalBox.enabled = true;

			foreach(MeshCollider M in NewMeshColliders) {
				M.enabled = false;
				Destroy(M);
				BoxCollider B = M.gameObject.GetComponent<BoxCollider>();
				if(B != null) {
					B.enabled = true;
				}
			}
		}

		foreach(MeshRenderer M in this.gameObject.GetComponentsInChildren<MeshRenderer>()) {
			M.gameObject.layer = OriginalLayer;
		}

	}
	/// <summary>
	/// Same teardown as OnDisable, but it empties NewMeshColliders as it goes and stops at the
	/// first entry that compares equal to null, as a destroyed MeshCollider does.
	/// </summary>
	private void OnDestroy() {
		foreach(GameObject G in Points) {
			Destroy(G);
		}

		if(MousePoint != null) {
			Destroy(MousePoint);
		}

		if(OriginalBox != null) {
			OriginalBox.enabled = true;

			while(NewMeshColliders.Count > 0) {

				MeshCollider M = NewMeshColliders[0];
				if(M == null) {
					break;
				}

				M.enabled = false;
				Destroy(M);
				BoxCollider B = M.gameObject.GetComponent<BoxCollider>();
				if(B != null) {
					B.enabled = true;
				}
				NewMeshColliders.RemoveAt(0);
			}
		}

		foreach(MeshRenderer M in this.gameObject.GetComponents<MeshRenderer>()) {
			this.gameObject.layer = OriginalLayer;
		}
	}


	/// <summary>
	/// The marker being sized or nudged: either a clicked entry of Points or MousePoint.
	/// </summary>
	GameObject SelectedPoint;

    // Pipe Holders
    PipeSystem.PipeSystem_Superpipe SelectedPipe;
    /// <summary>
    /// Set when the clicked collider carries a PipeSystem_Superpipe; Commit passes both values to
    /// ConEditor.
    /// </summary>
    float PipeHitDistance;
	// Update is called once per frame
	void Update () {
		if(Mode == ActiveMode.adjusting) {
			Vector3 Move = Vector3.zero;
			
			// Keypad 4/6 set world X and 2/8 set world Y; when opposite keys are held together,
			// the later check wins.
			if(Input.GetKey(KeyCode.Keypad4)) {
				Move.x = -1;
			}
			if(Input.GetKey(KeyCode.Keypad6)) {

				Move.x = 1;
			}
			if(Input.GetKey(KeyCode.Keypad2)) {
				Move.y = -1;
			}
			if(Input.GetKey(KeyCode.Keypad8)) {
				Move.y = 1;

			}

			if(Move != Vector3.zero) {

				// The step per frame is Move times deltaTime times Speed; at 60 fps without shift
				// that is 1 × 0.0167 × 0.1 ≈ 0.0017 units.
				float Speed = 0.1f;

				if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
					Speed = 1.0f;
				}

				// The ray starts one unit out along the marker's facing, shifted by the step, and
				// points back at the surface, so the hit re-seats the marker on the mesh and
				// aligns it to the surface normal.
				Ray Cast = new Ray(SelectedPoint.transform.position + SelectedPoint.transform.forward + Move * Time.deltaTime * Speed, -SelectedPoint.transform.forward);

				RaycastHit Hit;

				if (Physics.Raycast(Cast, out Hit, 30, EditorMask)) {
					SelectedPoint.transform.position = Hit.point;
					SelectedPoint.transform.rotation = Quaternion.LookRotation(Hit.normal);
					
				} else {
					// On a miss, for example past an edge, the direction is tilted by -Move so the
					// ray angles back toward the surface it just left.
					Cast = new Ray(Cast.origin, (Cast.direction - Move).normalized);

					if (Physics.Raycast(Cast, out Hit, 30, EditorMask)) {
						SelectedPoint.transform.position = Hit.point;
						SelectedPoint.transform.rotation = Quaternion.LookRotation(Hit.normal);
					}
					else {
						Debug.Log("Can't Move - No Hit");
					}

				}
			}


		}
		else if(Mode == ActiveMode.sizing) {

			// The mouse ray is projected onto the plane through the marker that faces along its
			// normal; the distance from the marker becomes a uniform scale with a floor of 0.1.
			Plane P = new Plane(SelectedPoint.transform.forward, SelectedPoint.transform.position);

			Ray mRay = Camera.main.ScreenPointToRay(Input.mousePosition);

			float hit = 0;
			if(P.Raycast(mRay, out hit)) {
				Vector3 v = (mRay.origin + mRay.direction * hit) - SelectedPoint.transform.position;

				// For unit object scale the lossyScale magnitude is √3 ≈ 1.73, so a 0.5 offset on
				// the plane gives a scale of about 0.87.
				v = v * this.gameObject.transform.lossyScale.magnitude;

				float s = 0.1f;

				if(v.magnitude > 0.1f) {
					s = v.magnitude;
				}

				SelectedPoint.transform.localScale = new Vector3(s,s,s);
			}

			// GetMouseButtonDown is true only in the frame of the press, so the click that entered
			// sizing does not also end it.
			if(Input.GetMouseButtonDown(0)) {
				Mode = ActiveMode.adjusting;
				ConEditor.SetText("Use the keypad to perform any final adjustments on the position of the connector.", true);
			}

		}
		else {

			// RaycastAll does not sort its hits by distance; the loop below breaks on the first
			// hit that passes the filter.
			RaycastHit[] HitList = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), 1000, EditorMask);

			foreach(RaycastHit H in HitList) {

				bool hit = false;

				// A hit counts only if its collider is a pre-existing MeshCollider or belongs to
				// the EditorMode's pipe start or pipe end objects.
				foreach(MeshCollider M in ExistingMeshColliders) {
					if(H.collider.gameObject == M.gameObject) {
						hit = true;
						break;
					}
				}

				if(Editor.PipeStart != null && !hit) {
					foreach(Transform C in Editor.PipeStart.GetComponentsInChildren<Transform>()) {
						if(C.gameObject == H.collider.gameObject) {
							hit = true;
							break;
						}
					}
				}

				if(Editor.PipeEnd != null && !hit && !hit) {
					foreach(Transform C in Editor.PipeEnd.GetComponentsInChildren<Transform>()) {
						if(C.gameObject == H.collider.gameObject) {
							hit = true;
							break;
						}
					}
				}

				if(hit) {
					
					int I = -1;
					// Hovering a marker records it in Clicked; clicking it makes it SelectedPoint
					// without starting sizing.
					foreach(var P in Points) {
						++I;
						if(P == H.collider.gameObject) {
							
							Clicked = new ConnectionPoint.PointInfo(P);

							if(Input.GetMouseButtonDown(0)) {
								
								SelectedPoint = P;
							}
						}
					}

					// A hit on a collected part mesh moves MousePoint there; a click selects it,
					// records any pipe that was hit, and starts sizing.
					bool NewMesh = false;

					foreach(var M in NewMeshColliders) {
						if(H.collider.gameObject == M.gameObject) {
							NewMesh = true;
							break;
						}
					}
					foreach(var M in ExistingMeshColliders) {
						if(H.collider.gameObject == M.gameObject) {
							NewMesh = true;
							break;
						}
					}

					if(NewMesh) {
						AttachToModel(H.point, H.normal);
						if(Input.GetMouseButtonDown(0)) {
							SelectedPoint = MousePoint;

							//Check if we intersected with a pipe, because if we did we will want to replace the selected pipe and width the next pipe
							PipeSystem.PipeSystem_Superpipe P = H.collider.GetComponent<PipeSystem.PipeSystem_Superpipe>();
							if(P != null)
							{
								SelectedPipe = P;
								// The x of the second UV channel at the hit, which RaycastHit
								// provides only for MeshColliders.
								PipeHitDistance = H.textureCoord2.x;
							}
							
							
							Adjustment();
						}
						break;
					}
					else {
						MousePoint.SetActive(false);
						break;
					}

				}

			}

		}

	}

    /// <summary>
    /// Needs ConPointModel, ConEditor and DataCore's FaderSystem; without ConPointModel it returns
    /// after the EditorMode lookup.
    /// </summary>
    void OnEnable() {
        if (Editor == null)
        {
            Editor = Camera.main.GetComponent<EditorMode>();
        }

        if (ConPointModel == null)
        {
            return;
        }

        

		OriginalLayer = this.gameObject.layer;

		// Markers from an earlier enable are destroyed first, so repeated enables do not stack
		// them.
		foreach(var G in Points) {
			Destroy(G);
		}
		Points.Clear();

		foreach(var C in this.gameObject.GetComponents<ConnectionPoint>()) {
			GameObject g = GameObject.Instantiate(ConPointModel);
			g.SetActive(true);
			g.transform.SetParent(this.gameObject.transform, false);

			// Detail supplies the local position (offset by Base), facing and size; depth is
			// stretched five times, and the added BoxCollider lets rays hit the marker.
			g.transform.localPosition = C.Detail.Position + C.Detail.Base;

			g.transform.localRotation = Quaternion.LookRotation(C.Detail.Normal, g.transform.parent.up);

			g.transform.localScale = new Vector3(C.Detail.Size.x, C.Detail.Size.y, C.Detail.Size.z*5.0f);

			g.AddComponent<BoxCollider>();

			Points.Add(g);
		}

		UnhighlightPoint();

		if(MousePoint == null) {

			MousePoint = GameObject.Instantiate(ConPointModel);
			MousePoint.transform.parent = this.gameObject.transform;
			MousePoint.transform.position = Vector3.zero;
			MousePoint.transform.localRotation = Quaternion.identity;
			MousePoint.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);

			MousePoint.SetActive(false);
		}

		
		BoxCollider B = this.gameObject.GetComponent<BoxCollider>();
		if(B != null) {
			OriginalBox = B;
		}

		
		FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();


		NewMeshColliders = new List<MeshCollider>();
		ExistingMeshColliders = new List<MeshCollider>();

		List<MeshRenderer> MRs = new List<MeshRenderer>();
		
		List<GameObject> L = new List<GameObject>();

		// Each renderer under the asset's parts and pipes is unfaded and given a MeshCollider. An
		// existing collider is recorded as existing, a missing one is added from the MeshFilter's
		// mesh, and a renderer without a MeshFilter gets none.
		foreach(GameObject Part in ShaderHistory.FindParts(this.gameObject, true))
		{
			L.Add(Part);
		}

		foreach(PipeSystem.PipeSystem_Superpipe Pipe in PipeSystem.PipeSystem_Superpipe.GetAllPipesFromAsset(this.gameObject, false))
		{
			L.Add(Pipe.gameObject);
		}

		foreach(var MoreParts in L) {
			foreach(MeshRenderer MR in MoreParts.GetComponentsInChildren<MeshRenderer>()) {
				if(MR != null) {
					MRs.Add(MR);
					FS.UnFadeItem(MR.gameObject, true);

					MeshCollider M = MR.gameObject.GetComponent<MeshCollider>();
					
					if(M == null) {

						MeshFilter F = MR.gameObject.GetComponent<MeshFilter>();
						if(F != null) {
							M = MR.gameObject.AddComponent<MeshCollider>();
							M.sharedMesh = F.sharedMesh;

							NewMeshColliders.Add(M);
						}
					}
					else {
						ExistingMeshColliders.Add(M);
					}

				}
			}
		}

		// The root BoxCollider is turned off so mouse rays reach the per-mesh colliders
		// underneath.
		if(B != null) {
			B.enabled = false;
		}

		foreach(var M in MRs) {
			M.gameObject.layer = EditorLayer;
		}

		scriptperspective.Standalone(this.gameObject, "auto");
		ConEditor.SetText("Click where you want to connect to, or pick from the list of connection points below...", false);
	}

	/// <summary>
	/// Enters sizing; when FixedStartScale is set, Continue moves straight on to adjusting and the
	/// mouse scale step is skipped.
	/// </summary>
	void Adjustment() {
		Mode = ActiveMode.sizing;
		if(ConEditor.FixedStartScale) {
			Continue();
		}
		else {
			ConEditor.SetText("Move the mouse to adjust the scale of the connection...", true);
		}
	}

	/// <summary>
	/// Parents the camera's parent under NextObject, keeping its local position and rotation.
	/// </summary>
	void FocusOnNext() {
        Camera.main.transform.parent.SetParent(NextObject.transform, false);
	}

	/// <summary>
	/// Destroy(this) takes effect at the end of the frame, so the writes below still run. Radius is
	/// the largest scale axis, for example (0.3, 0.3, 1.5) gives 1.5.
	/// </summary>
	void Commit(GameObject G, Vector3 P, Vector3 V, Vector3 S) {
        SelectedPoint = null;

		Destroy(this);
		ConEditor.PointInfo = new ConnectionEditor.ConnectionPointInfo();
		ConEditor.PointInfo.ConnectedPipe = SelectedPipe;
		ConEditor.PointInfo.PipeHitDistance = PipeHitDistance;
		
		ConEditor.PointInfo.Position = P;
		ConEditor.PointInfo.Normal = V;

		ConEditor.PointInfo.Radius = Mathf.Max(S.x, Mathf.Max(S.y, S.z));
		ConEditor.Done();
		
	}

	/// <summary>
	/// Shows MousePoint at the hit point, facing along the surface normal.
	/// </summary>
	void AttachToModel(Vector3 Point, Vector3 Normal) {
		
		MousePoint.SetActive(true);
		MousePoint.transform.position = Point;
		MousePoint.transform.rotation = Quaternion.LookRotation(Normal);
		
	}
}
