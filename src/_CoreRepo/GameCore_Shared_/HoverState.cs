/*
 * Picks the object a ray is pointing at, for hover or selection. Each Cast overload raycasts for
 * all hits and hands them to ProcessHits. ProcessHits keeps only hits under an object with an
 * Identity that DisplayModeBase accepts, scores them by distance, and may swap to a smaller
 * intersecting collider. It then climbs to the Identity-bearing ancestor. The result is stored in
 * shared static state, LastHit and HitDetail, stamped with CastTime. Any later Cast in the same
 * frame gets that cached result, whatever ray it passes.
 */
using UnityEngine;
using UnityEngine.UI;

public class InteriorRaycast : MonoBehaviour
{
	private static float CastTime = -1f;
	private static GameObject LastHit = null;
	private static DisplayModeBase DMB = null;

	public static IRayHit HitDetail = null;

	public static GameObject Cast(Ray R,float Dist,LayerMask Mask)
	{
		// Returns null without touching the cache when a VR panel is hit.
		if (VRControls.VRPanelHit)
			return null;
		
		// Unlike the other overloads, this one returns a cached null too.
		if (CastTime == Time.time)
			return LastHit;

		return ProcessHits(Physics.RaycastAll(R,Dist,(int)Mask),R);
	}

	/// <summary>
	/// Searches G and then each ancestor for an Identity, returning null when none is found up to
	/// the root.
	/// </summary>
	private static Identity GetAssetIdentity(GameObject G)
	{
		Identity I = null;
		while (G != null)
		{
			I = G.GetComponent<Identity>();
			if (I != null)
				return I;

			if (G.transform.parent == null)
				return null;

			G = G.transform.parent.gameObject;
		}

		return null;
	}

	private static GameObject ProcessHits(RaycastHit[] Hits,Ray R,string IgnoreLayer = "")
	{
		// The stamp is set before the empty-hit returns, so a miss is also cached for the frame.
		LastHit = null;
		CastTime = Time.time;

		if (Hits == null)
			return null;

		if (Hits.Length == 0)
			return null;

		HitDetail = null;

		if (DMB == null)
			DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

		float Dist = float.MaxValue;
		RaycastHit H = new RaycastHit();

		// An empty or unknown layer name gives -1, which no object's layer equals, so nothing is
		// skipped.
		int IgnoreID = LayerMask.NameToLayer(IgnoreLayer);

		Dist = float.MaxValue;
		foreach (RaycastHit H2 in Hits)
		{
			if (H2.collider.gameObject.layer == IgnoreID)
				continue;

			if (GetAssetIdentity(H2.collider.gameObject) == null)
				continue;

			//Don't use disabled MeshRenderers
			MeshRenderer MR = H2.collider.gameObject.GetComponent<MeshRenderer>();

			if ((MR != null) && (!MR.enabled))
				continue;
			
			Vector3 CenterPoint = GetNearestCenter(H2.collider,R,H2.point);

			if (!DMB.IsSelectionValid(H2.collider.gameObject))
				continue;

			// The score is the squared distance from the ray origin to the midpoint through the
			// collider, plus the distance from the hit point to that midpoint (StretchModel) or to
			// the collider's transform. With the midpoint 3 units away and that extra distance
			// 0.5, the score is 9.5; the lowest score wins.
			float ThisDist = 0f;
			if (H2.collider.gameObject.GetComponent<StretchModel>() != null)
				ThisDist = Vector3.Distance(H2.point,CenterPoint);
			else
				ThisDist = Vector3.Distance(H2.point,H2.collider.transform.position);
			
			float D2 = (R.origin - CenterPoint).sqrMagnitude + ThisDist;

			if (D2 < Dist)
			{
				Dist = D2;
				H = H2;
			}
		}
		
		if (H.collider == null)
			return null;

		//This tests to see if we're clipping between two colliders, and uses the smaller one if so
		if ((Dist < H.collider.bounds.size.magnitude * 50f)&&(Hits.Length > 1))
		{
			Dist = (H.collider.bounds.center - R.origin).sqrMagnitude;
			foreach (RaycastHit H2 in Hits)
			{				
				//This collider is the same as the 'best' one so far, ignore it'
				if (H2.collider == H.collider)
					continue;

				if (GetAssetIdentity(H2.collider.gameObject) == null)
					continue;

				if (H.collider.bounds.Intersects(H2.collider.bounds))
				{
					if (H2.collider.bounds.size.magnitude < H.collider.bounds.size.magnitude)
					{
						//It's a smaller collider that's intersecting, check against the camera position 
						float ThisDist = (H2.collider.bounds.center - R.origin).sqrMagnitude;

						if (ThisDist < Dist)
						{
							H = H2;
							Dist = ThisDist;
						}
					}
				}
			}
		}

		if (H.collider == null)
			return null;

		LastHit = H.collider.gameObject;

		HitDetail = new IRayHit(LastHit,H.point,H.normal);
		
		// Climbs to the nearest ancestor with an Identity; HitDetail follows the object but keeps
		// the original point and normal.
		Identity I = LastHit.GetComponent<Identity>();

		while (I == null)
		{
			if (LastHit.transform.parent != null)
			{
				LastHit = LastHit.transform.parent.gameObject;
				HitDetail = new IRayHit(LastHit,H.point,H.normal);

				I = LastHit.GetComponent<Identity>();
			}
			else
				return null;
		}

		return LastHit;
	}

	/// <summary>
	/// Casts back toward the origin from twice the first-hit distance, against this collider only,
	/// to find where the ray leaves it. With the hit at 5 units, the reverse ray starts at 10; if
	/// it meets the back face at 7, the result is the point at 6. If it misses, the entry point is
	/// returned.
	/// </summary>
	public static Vector3 GetNearestCenter(Collider Target,Ray Original,Vector3 FirstHit)
	{
		Ray R = new Ray();
		R.origin = Original.origin + Original.direction * (Vector3.Distance(Original.origin,FirstHit) * 2f);

		R.direction = -Original.direction;

		
		if (Target.Raycast(R,out RaycastHit Hit,float.PositiveInfinity))
		{
			return (Hit.point + FirstHit) / 2f;
		}

		return FirstHit;
	}

	public static GameObject Cast(Ray R,float Dist)
	{
		if ((CastTime == Time.time)&&(LastHit != null))
			return LastHit;

		return ProcessHits(Physics.RaycastAll(R,Dist),R);
	}

	public static GameObject Cast(Ray R,string IgnoreLayer = "")
	{
		if ((CastTime == Time.time)&&(LastHit != null))
			return LastHit;

		return ProcessHits(Physics.RaycastAll(R),R,IgnoreLayer);
	}

	public class IRayHit
	{
		public GameObject Obj;
		public Vector3 At;
		public Vector3 Normal;

		public IRayHit(GameObject O,Vector3 Ps,Vector3 Nml)
		{
			Obj = O;
			At = Ps;
			Normal = Nml;
		}
	}
}
