/*
 * Builds a two-level interaction menu on this object. The first level lists its isolation-point
 * connections, and the second offers route actions for the chosen connection's target. Choosing an
 * action creates a new GameObject carrying a NavRoute, FlyRoute or Teleport aimed at that target.
 * GO keeps the latest helper, so each new action destroys the previous one first.
 */
using System.Collections.Generic;
using UnityEngine;


using UnityEngine.AI;

public class FindObjectViaNav : Interaction
{
	public GameObject Target;
	public float Offset = 0.01f;
	public float TargetSize = 2f;
	public Material Indicator;
	public Texture2D Black;

	public GUISkin Skin;

	List<ConnectedTo> Links = new List<ConnectedTo>();

	NavMeshPath PathToFollow;

	LinearTimer Fade;

	GameObject OB;

	LinearTimer ButtonFade;
	LinearTimer Tmr;

	Quaternion FromRotation;
	Quaternion ToRotation;

	GameObject Point;

	NavRoute Route;
	FlyRoute FRoute;

	GameObject GO;

	public override void Interact(Interactor I)
    {
		// While a NavRoute exists, the label is reset and the OB object and chosen point are
		// dropped, so the menu starts again from the connection list.
		if (Route != null) {
			Name = "Find...";

			if (OB != null) {
				Destroy (OB);
			}
			OB = null;
			Point = null;
		}

			// An index of -1 means nothing has been picked yet. Links is rebuilt in the same order
			// as the sub-items, so an index chosen later maps straight back into Links.
			if (I.ActiveSubItem == -1)
		{
			Point = null;

			Links.Clear ();

			ConnectedTo[] CTs = GetComponents<ConnectedTo> ();

			for (int i = 0; i < CTs.Length; i++) {
				if (CTs [i].CType == ConnectedTo.ConnectionType.isolationpoint) {
					Links.Add (CTs [i]);
					I.Subs.Add (new InteractionSubItem (CTs [i].Name));
				}
			}
		}
		else
		{
			// A null Point means the index picks a link. Otherwise the index picks an action in
			// the order added below; for example, 1 is Walk To.
			if (Point == null)
			{
				Point = Links [I.ActiveSubItem].To;
				I.Subs.Add (new InteractionSubItem ("Find Route"));
				I.Subs.Add (new InteractionSubItem ("Walk To"));
				I.Subs.Add (new InteractionSubItem ("Go To"));
				I.Subs.Add (new InteractionSubItem ("Cancel"));
			}
			else
			{
				if (I.ActiveSubItem == 0)
				{
					CreatePath (Point);
				}

				if (I.ActiveSubItem == 1)
				{
					CreateWalkingPath (Point);
				}
				if (I.ActiveSubItem == 2)
				{
					CreateTransport (Point);
				}
			}
		}
	}

	void CreateTransport (GameObject G)
	{
		if (GO != null) {
			Destroy (GO);
		}

		GO = new GameObject ("Teleporter");

		Teleport T = GO.AddComponent<Teleport> ();
		T.Tex = Black;
		T.Dest = G;
	}

	void CreatePath(GameObject G)
	{
		if (GO != null)
		{
			Destroy (GO);
		}

		GO = new GameObject ("Navigation");

		// Any previous NavRoute is cancelled and its object destroyed before the new one replaces
		// it.
		if (Route != null)
		{
			Route.Cancel ();
			Destroy (Route.gameObject);
		}

		Route = GO.AddComponent<NavRoute>();
		Route.Target = G;
		Route.Destination = G;
		Route.Indicator = Indicator;
		Route.TargetSize = 1f;
	}

	void CreateWalkingPath(GameObject G)
	{
		if (GO != null)
		{
			Destroy (GO);
		}

		GO = new GameObject ("Navigation");

		if (FRoute != null)
		{
			FRoute.Cancel ();
			Destroy (FRoute.gameObject);
		}

		FRoute = GO.AddComponent<FlyRoute>();
		FRoute.Target = G;
		FRoute.Destination = G;
		FRoute.Speed = 2.2f;
	}
}
