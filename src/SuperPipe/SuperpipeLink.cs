/*
 * Splices this object into a Superpipe's tree of PipeElement nodes at the point on the nearest
 * pipe segment, and takes it out again. Update watches Active and Pipe.enabled: it calls AddPoint
 * on activation and Remove on deactivation, and it rebinds when the pipe's active property name
 * changes. The bound shared variable's value is parsed into Amount, and a change flags the pipe
 * for a value update. The Closest fields are shared between the GetClosestLine recursion and
 * AddPoint.
 */
using UnityEngine;

public class SuperpipeLink : MonoBehaviour, ISharedPropertyUser
{
	public float ScaleMult = 1f;
	public Superpipe Pipe;
	private SharedVariable SVar;

	public float Amount = 1f;
	public bool RightAngles = true;

	public bool Active;

	public GameObject PropertySource;

	private string BoundTo = "";

	private GameObject Indicator;
	private bool WasActive;

	void Start()
	{
	}

	void Update()
	{
		// Activation waits for the pipe to be enabled, and WasActive stays false until then, so
		// this branch retries every frame.
		if (!WasActive && Active) {
            if (Pipe.enabled == true) {
                AddPoint();
                WasActive = Active;
            }
		}
		else if ((WasActive && !Active) || (Active && Pipe.enabled == false)) {
			// This branch also runs while Active is set but the pipe is disabled, and it clears
			// Active, so the link must be activated again afterwards.
			Remove();
			WasActive = false;
            Active = false;
		}

		// BoundTo holds the last bound property name, so rebinding happens only when the pipe
		// switches property.
		if (Active && BoundTo != Pipe.ActivePropertyName) {
			UpdateBindings();
		}
	}

	public void UpdateBindings()
	{
		// Both the object and the component are unsubscribed, so the previous variable stops
		// notifying before a new one is bound.
		if (SVar != null) {
			SVar.Unsubscribe(this.gameObject);
			SVar.Unsubscribe(this);
		}

		if (Pipe.ActivePropertyName == "") {
			return;
		}
		
		string SharedName = Pipe.ActivePropertyName;
		// A PropertySource prefixes the name; for example, a source "Tank" with the property
		// "Level" gives "Tank.Level".
		if (PropertySource != null) {
			SharedName = PropertySource.name + "." + SharedName;
		}

		SVar = (SharedVariable)InteractionSystem.Depend(gameObject, this, SharedName);

		BoundTo = Pipe.ActivePropertyName;
		
		// The indicator is created only once, on the first bind that finds a variable.
		if (SVar != null && Pipe.Indicator != null && Indicator == null) {
			Indicator = Instantiate(Pipe.Indicator);
			Indicator.transform.parent = transform;
			Indicator.transform.localPosition = Vector3.zero;
		}
		
		PropertyUpdated();
	}

	public void CreateLink()
	{
		// Setting WasActive here keeps Update from adding a second point.
		if (!WasActive) {
			Active = true;
			WasActive = true;
			AddPoint();
		}
	}

	private float ClosestDistance = 9999f;
	private Vector3 ClosestPoint;
	private PipeElement ClosestA;
	private PipeElement ClosestB;
	private PipeElement TapPoint;
	private void AddPoint()
	{
		ClosestDistance = 9999f;

		GetClosestLine(Pipe.BaseElement);

		// The distance still holding its start value means no segment was found, for example when
		// the base element has no children.
		if (ClosestDistance == 9999f) {
            return;
		}

		// The segment A to B becomes A to the tapping point to B, and the tapping point gets this
		// link as its second child.
		GameObject TappingPoint = new GameObject();
		TappingPoint.transform.position = ClosestPoint;
		TappingPoint.name = gameObject.name + " Tapping Point";

		PipeElement New = new PipeElement();
		New.Element = TappingPoint;
		New.Parent = ClosestA;
		New.Children = new PipeElement[2];
		New.Children[0] = ClosestB;

		TapPoint = New;

		for (int i = 0; i < ClosestA.Children.Length; i++) {
			if (ClosestA.Children[i] == ClosestB) {
				ClosestA.Children[i] = New;
			}
		}

		ClosestB.Parent = New;

		PipeElement Link = new PipeElement();
		Link.Element = gameObject;
		Link.Parent = New;
		New.Children[1] = Link;
		Element = Link;

		Pipe.UpdateNeeded = true;

		if (Pipe.TerminationPoint != null) {
			// The termination mesh is shown at 0.2 times ScaleMult, using the pipe's material.
			MeshFilter MF = GetComponent<MeshFilter>();
			if (MF == null) {
				MF = gameObject.AddComponent<MeshFilter>();
			}
			MF.sharedMesh = Pipe.TerminationPoint;

			MeshRenderer R = GetComponent<MeshRenderer>();
			if (R == null) {
				R = gameObject.AddComponent<MeshRenderer>();
			}
			R.material = Pipe.GetComponent<Renderer>().material;
			transform.localScale = new Vector3(0.2f * ScaleMult, 0.2f * ScaleMult, 0.2f * ScaleMult);
		}
	}

	[HideInInspector]
	public PipeElement Element;

	public void Remove()
	{
		if (WasActive && Element != null) {
			MeshFilter MF = GetComponent<MeshFilter>();
			MeshRenderer R = GetComponent<MeshRenderer>();
			if (MF != null) {
				Destroy(MF);
			}
			if (R != null) {
				Destroy(R);
			}
			// Undoes AddPoint: it destroys the tapping point object and hands its first child back
			// to the tapping point's parent.
			Destroy(Element.Parent.Element);
			PipeElement[] Siblings = Element.Parent.Parent.Children;
			for (int i = 0; i < Siblings.Length; i++) {
				if (Siblings[i] == Element.Parent) {
					Siblings[i] = Element.Parent.Children[0];
					Element.Parent.Children[0].Parent = Element.Parent.Parent;
				}
			}
			Element = null;
			Pipe.UpdateNeeded = true;
			WasActive = false;
			Active = false;
		}
	}

	private void GetClosestLine(PipeElement E)
	{
		if (E.Children == null) {
			return;
		}

		for (int i = 0; i < E.Children.Length; i++) {
			// Every parent-to-child segment is checked depth first; the strict comparison keeps
			// the earlier segment on ties.
			Vector3 ClPoint = GetClosestPoint(E.Element.transform.position, E.Children[i].Element.transform.position, transform.position);
            Vector3 Difference = ClPoint - transform.position;
            if (Difference.magnitude < ClosestDistance) {
                ClosestDistance = Difference.magnitude;
                ClosestPoint = ClPoint;
                ClosestA = E;
                ClosestB = E.Children[i];
            }

			if (E.Children != null) {
				GetClosestLine(E.Children[i]);
			}
		}
	}

	private Vector3 GetClosestPoint(Vector3 A, Vector3 B, Vector3 P)
	{
		Vector3 AB = B - A;
		Vector3 AP = P - A;
		
		// Mult projects P onto AB and is clamped to 0..1. For example, A=(0,0,0), B=(2,0,0) and
		// P=(3,1,0) give 6/4=1.5, which is clamped to 1, so the result is B.
		float Mult = Vector3.Dot(AB, AP) / (AB.magnitude * AB.magnitude);
		
		if (Mult < 0) {
			Mult = 0;
		}
		if (Mult > 1) {
			Mult = 1;
		}
		return A + (Mult * AB);
	}

	public void PropertyUpdated()
	{
		if (SVar != null) {
			float Value = float.Parse(SVar.Value);

			// The pipe is flagged only when the parsed value differs from Amount.
			if (Amount != Value) {
				Amount = Value;
				Pipe.ValueUpdateNeeded = true;
			}

			if (Indicator !=  null) {
				for (int i = 0; i < Indicator.transform.childCount; i++) {
					GameObject Part = Indicator.transform.GetChild(i).gameObject;

					// Only indicator children named "Name" and "Value" get text.
					if (Part.name == "Name") {
						TextMesh T = Part.GetComponent<TextMesh>();
						if (T.text != gameObject.name) {
							T.text = gameObject.name;
						}
					}

					if (Part.name == "Value") {
						TextMesh T = Part.GetComponent<TextMesh>();
						T.text = SVar.AsString();
					}
				}
			}
		}
		else {
			// With no bound variable, the link contributes zero.
			Amount = 0f;
		}
	}

	private void Able(GameObject G, bool Active)
	{
		// Sets the active state on G and, recursively, on all of its descendants.
		G.active = Active;
		for (int i = 0; i < G.transform.childCount; i++) {
			Able(G.transform.GetChild(i).gameObject, Active);
		}
	}

	private void OnEnable()
	{
		// The indicator follows the component's enabled state.
		if (Indicator != null) {
			Able(Indicator, true);
		}
	}

	private void OnDisable()
	{
		if (Indicator != null) {
			Able(Indicator, false);
		}
	}
}
