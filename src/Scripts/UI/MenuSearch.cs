/*
 * A search menu module: typing in the text field queries SearchIndex, and SubMenu lists the
 * matches beside the menu for the user to pick one. Once a result is Chosen, Draw shows action
 * buttons whose toggles (ShowFindMenu, ShowInteractionMenu) make SubMenu open extra panels for
 * navigation, teleporting or running the object's interactions. Draw and SubMenu share all state
 * through the fields, so a click in one changes what the other draws on the next GUI pass.
 * GetHeight reports the height of the button stack so the parent can lay out around it.
 */
using UnityEngine;
using UnityEngine.AI;

public class MenuSearch : MenuModule
{
	/// <summary>
	/// Current query text; compared with its value from the previous pass to detect edits.
	/// </summary>
	string SearchFor = "";
	/// <summary>
	/// Null means no result panel is drawn; an empty array means a search ran and found nothing.
	/// </summary>
	SearchIndex.SearchResult[] Results = null;

    public MenuSearch() {
        Name = "Search";
    }

	SearchIndex.SearchResult Chosen = null;
    NavRoute Route;
    FlyRoute FRoute;

    /// <summary>
    /// Set when any renderer bounds extent exceeds 5 on an axis, that is, the object is more than
    /// 10 units across.
    /// </summary>
    bool ChosenIsBig = false;
    bool ShowFindMenu = false;
    bool ShowInteractionMenu = false;

    string ActiveInteraction;

	public override float Draw(float width)
	{
		// Builds the chosen object's action buttons top-down, 30 units apart, and returns the
		// height used.
		float y = 0;
		string A = SearchFor;
        Color prevcolor = GUI.color;
		// The red no-results tint is overridden by green when a result has been chosen.
		if (Results == null || Results.Length == 0)
			GUI.color = Color.red;
		if (Chosen != null)
			GUI.color = Color.green;
		SearchFor = GUI.TextField(new Rect(0, 0, width, 28), SearchFor);
        GUI.color = prevcolor;
        
		// Searches only when the text changed this pass and is non-empty, so an unchanged query is
		// not re-run every frame.
		if (SearchFor != A)
		{
			if (SearchFor != "")
			{
				Results = SearchIndex.Search(SearchFor, false, false);
                Chosen = null;
			}
		}

		// Clearing the field removes the result list but keeps any existing Chosen object.
		if (SearchFor == "")
			Results = null;

		y += 35.0f;

		if (Chosen != null)
		{
            if (!ChosenIsBig)
            {
                if (GUI.Button(new Rect(0, y, width, 25), "Find"))
                {
                    ShowFindMenu = !ShowFindMenu;
                }
                y += 30;
            }

            if (GUI.Button(new Rect(0, y, width, 25), "Popup"))
            {
                IndustrialUI.Interact(Chosen.GO);
                Parent.Hide();
            }
            y += 30;

            if (IsInteractive)
            {
				if (GUI.Button(new Rect(0, y, width, 25), "Interact"))
				{
					ShowInteractionMenu = !ShowInteractionMenu;
				    if (ShowInteractionMenu)
				    {
				        // If building the Interactor throws, the exception is swallowed and Int
				        // keeps whatever it held before.
				        try
				        {
				            Int = new Interactor(Chosen.GO);
				        } catch
				        { }
				    }
				}

				y += 30;
			}
            
			if (GUI.Button(new Rect(0, y, width, 25), "Interact"))
			{
				IndustrialUI.Interact(Chosen.GO);
				Parent.Hide();
			}
		}

		// Without a chosen result only the text field's row is reported.
		if (Chosen != null)
			return y;
		else
			return 30;
	}

    bool IsInteractive = false;
    Interactor Int;

	public override void SubMenu(float width)
	{
		// ypos is the vertical offset from the MenuModule base; every panel stacks downward from
		// it.
		float y = ypos;
		if (Results != null)
		{
			GUIStyle a = GUI.skin.GetStyle("SearchResults");
			GUIStyle b = GUI.skin.GetStyle("SearchResultDesc");
			y += 0;
			if (Results.Length == 0)
			{
				GUI.Box(new Rect(Screen.width - width - 20 - 200, y, 200, 30), "No Matches Found");
			}
			else
			{
				// Each result row is 30 high; if the list would run off screen it is shifted up.
				// Example: 20 results give 600, at y 300 on an 800 screen, so y drops by 110 to
				// 190 and the list ends at 790.
				float height = 30 * Results.Length;
				if (height + y > Screen.height)
				{
					y -= (height + y - Screen.height + 10);
				}

				Rect BG = new Rect(Screen.width - width - 20 - 210, y, 210, height + 10);
				// GUI rectangles measure y from the top, so the block-out rectangle flips it with
				// Screen.height - BG.y - height.
				ControlSystem.BlockoutRect(new Rect(BG.x, Screen.height - BG.y - height, 210, height + 10));
				GUI.Box(BG, "");
				y += 5;

				foreach (SearchIndex.SearchResult Result in Results)
				{
                    if (GUI.Button(new Rect(Screen.width - width - 20 - 200, y, 195, 30), Result.Name, a))
                    {
                        // Picking a result closes the list, re-derives the size and interactivity
                        // flags, and builds a fresh Interactor if the object has an Interaction
                        // component.
                        Chosen = Result;
                        ChosenIsBig = false;
                        IsInteractive = false;
						Results = null;
                        if (Chosen.GO.GetComponent<Renderer>() != null)
                        {
                            Bounds BS = Chosen.GO.GetComponent<Renderer>().bounds;
                            if (BS.extents.x > 5 || BS.extents.y > 5 || BS.extents.z > 5)
                                ChosenIsBig = true;
                        }

                        if (Chosen.GO.GetComponent<Interaction>() != null)
                        {
                            IsInteractive = true;
                            Int = new Interactor(Chosen.GO.gameObject);
                        }
                    }
                    GUI.Label(new Rect(Screen.width - width - 20 - 200, y, 195, 30), Result.Desc, b);

					y += 30;
				}
			}
		}

        if (ShowInteractionMenu)
        {
            y += 65;
            // With no sub-items the panel lists the top-level interactions; otherwise it lists
            // Int.Subs.
            if (Int.Subs.Count == 0)
            {
                float height = Int.Interactions.Count * 30;

                Rect BG = new Rect(Screen.width - width - 20 - 210, y, 210, height + 10);
                ControlSystem.BlockoutRect(new Rect(BG.x, Screen.height - BG.y - height, 210, height + 10));
                GUI.Box(BG, "");
                y += 5;

                foreach (string str in Int.Interactions)
                {
                    if (GUI.Button(new Rect(Screen.width - width - 20 - 200, y, 195, 25), str))
                    {
                        Int.Interact(str);
                        // Remembered so a later sub-item click can re-run the same interaction.
                        ActiveInteraction = str;

                        // If running the interaction produced no sub-items, the action is
                        // complete, so the menu closes.
                        if (Int.Subs.Count == 0)
                        {
                            ShowInteractionMenu = false;
                            Parent.Hide();
                        }
                    }

                    y += 30;
                }
            }
            else
            {
                float height = Int.Subs.Count * 30;
                Rect BG = new Rect(Screen.width - width - 20 - 210, y, 210, height + 10);
				ControlSystem.BlockoutRect(new Rect(BG.x, Screen.height - BG.y - height, 210, height + 10));
                GUI.Box(BG, "");
                y += 5;

                for (int i = 0; i < Int.Subs.Count; i++)
                {
                    if (GUI.Button(new Rect(Screen.width - width - 20 - 200, y, 195, 25), Int.Subs[i].Name))
                    {
                        // Selects the sub-item, then re-invokes the remembered interaction to
                        // apply it.
                        Int.ActiveSubItem = i;
                        Int.Interact(ActiveInteraction);

                        if (Int.Subs.Count == 0)
						{
							ShowInteractionMenu = false;
							Parent.Hide();
						}
                    }

                    y += 30;
                }
            }
        }

        if (ShowFindMenu)
        {
            y += 35;

            float height = 90;

            Rect BG = new Rect(Screen.width - width - 20 - 210, y, 210, height + 10);
			ControlSystem.BlockoutRect(new Rect(BG.x, Screen.height - BG.y - height, 210, height + 10));
            
            GUI.Box(BG, "");

            y += 5;
			if (GUI.Button(new Rect(Screen.width - width - 20 - 200, y, 195, 25), "Guide To"))
			{
                GameObject Robj = new GameObject("Navigation");

                // Any previous route is cancelled and destroyed first, so only one guide route
                // exists at a time.
                if (Route != null)
                {
                    Route.Cancel();
                    GameObject.Destroy(Route.gameObject);
                }

                Route = Robj.AddComponent<NavRoute>();
                Route.Target = Chosen.GO;
                Route.Destination = Chosen.GO;
                Route.Indicator = Parent.NavMaterial;
                Route.TargetSize = 1;
                Parent.Toggle();
                ShowFindMenu = false;
			}

			y += 30;
			if (GUI.Button(new Rect(Screen.width - width - 20 - 200, y, 195, 25), "Walk To"))
			{
				GameObject Robj = new GameObject("Navigation");

                if (Route != null)
                {
                    Route.Cancel();
                    GameObject.Destroy(Route.gameObject);
                }

                // Both route kinds are cleared, so the new fly route replaces guiding as well as
                // walking.
                if (FRoute != null)
                {
                    FRoute.Cancel();
                    GameObject.Destroy(FRoute.gameObject);
                }

                FRoute = Robj.AddComponent<FlyRoute>();
				FRoute.Target = Chosen.GO;
				FRoute.Destination = Chosen.GO;
				FRoute.Speed = 2.2f;
                ShowFindMenu = false;
				Parent.Toggle();
			}

			y += 30;
			if (GUI.Button(new Rect(Screen.width - width - 20 - 200, y, 195, 25), "Go To"))
			{
                // Teleport runs as a component on a new GameObject, using the parent's blank
                // texture.
                GameObject A = new GameObject("Teleporter");
                Teleport I = A.AddComponent<Teleport>();
                I.Tex = Parent.BlankTex;
                I.Dest = Chosen.GO;
                Parent.Toggle();
                ShowFindMenu = false;
			}
		}
	}

	public void GoToTarget(GameObject Dest)
	{
        NavMeshHit Hit;
        // Looks for a point on the navigation mesh within 8 units of the target (area mask 1) and
        // lifts the camera 2 units above it.
        if (NavMesh.SamplePosition(Dest.transform.position, out Hit, 8.0f, 1))
        {
            Camera.main.transform.position = new Vector3(Hit.position.x, Hit.position.y + 2, Hit.position.z);
            if ((Hit.position - Dest.transform.position).magnitude < 3)
            {
                Vector3 CamPos = new Vector3(Hit.position.x, Hit.position.y, Hit.position.z);
                Vector3 TargPos = new Vector3(Dest.transform.position.x, Hit.position.y, Dest.transform.position.z);

                float distance = (CamPos - TargPos).magnitude;
                // Scaling the offset by 2.5 / distance makes it 2.5 units long, e.g. a distance of
                // 1 gives expand 2.5, stepping the camera 2.5 units further from the target when
                // it landed within 3 units.
                float expand = 2.5f / distance;

                if (NavMesh.SamplePosition(CamPos + (CamPos - TargPos) * expand, out Hit, 1.0f, 1))
                    Camera.main.transform.position = new Vector3(Hit.position.x, Hit.position.y + 2, Hit.position.z);
            }
            Camera.main.transform.LookAt(Dest.transform);
        }

        // Tare is called whether or not a navmesh point was found.
        Camera.main.GetComponent<CameraAndMovement>().Tare();
	}

	public override float GetHeight()
	{
		if (Chosen != null)
		{
			// Base height 90, plus 30 when ChosenIsBig and 30 when IsInteractive.
			float height = 90; // 35 space 30 for each button

            if (ChosenIsBig)
                height += 30;
            if (IsInteractive)
                height += 30;

			return height;
		}
		else
		{
			return 30;
		}
	}
}
