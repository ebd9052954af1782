/*
 * Moves a chain of longwall roof-support units, each a LongwallComponent bound through
 * InteractionSystem to a pressure property and an extension (push) property. Start can clone this
 * object into a linked chain, then AddRelatedComponent follows forward RelatedTo links recursively
 * to fill Components in chain order. Each Update turns push changes into crawl, offsets each body
 * by its extension, advances pressured units, then pulls inner units toward their neighbours'
 * midpoint. Fields kept from the previous frame tie one frame to the next.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class LongWallBehaviour : MonoBehaviour
{
	/// <summary>
	/// Per-unit state: T is the panline transform that crawls, Body is the support found
	/// PressureDepth parents above the pressure property, and the push and crawl fields keep last
	/// frame's readings so Update can work in deltas.
	/// </summary>
	public class LongwallComponent
	{
		public Transform	T;
		public SharedProperty 		PushAmount;
		public SharedProperty 		RoofPressure;
		public GameObject	Body;
		public GameObject	Panline;
		public float		PreviousPush;
		public float		ActualCrawl;
		public float		RequestedCrawl;
		public float		Avg;
		public bool			changed;
		public float		PreviousCrawl;
		public float		PrevPush;
		public float		CrawlCorrect;
		public Vector3		LastPosition = Vector3.zero;
		public Vector3		BasePosition = Vector3.zero;
		public Vector3		ForwardVector = Vector3.up;
		public bool			Corrected;
		public int			CurrentDirection;
		public int			LastDirection;
	}
	
	public bool InvertedPush = true;
	public float MaxStroke = 900;
	public float SetThreshold = 200;
	public int MinSnakeLength = 10;
	public float WorldMultiplier = 0.0001f;
	
	public float MaxChainDifferential = 10;
	public float DuplicateOffset = 10;
	
	public Vector3 ForwardDirection;
	public int Duplicates;
	
	public string Relationship;
	public string RelativePressure;
	public string RelativeExtension;
	public int PressureDepth;
	
	public float DistanceThreshold = 0.05f;
	
	public List<LongwallComponent> Components = new List<LongwallComponent>();
	private float m_MaxDifference = 100;

	/// <summary>
	/// The scan keeps the last index with push at or below 10 and the last at or above MaxStroke
	/// minus 10 (with MaxStroke 900, push 5 and push 895), and acts only if both exist. With
	/// inverted push, the crawls are reset to MaxStroke and PreviousPush to the inverted reading
	/// from the low unit toward one end of the list. Otherwise only pressured units from the high
	/// unit onward get ActualCrawl set to MaxStroke.
	/// </summary>
	public void Reset()
	{
		//From current push amounts, go to extreme positions and cancel out rolling error.
		
		int LowestPushIndex = -1;
		int HighestPushIndex = -1;
		float PushAmount = 0;
		
		for (int Index=0; Index<Components.Count; Index++)
		{
			PushAmount = Components[Index].PushAmount.AsFloat;
			if (PushAmount <=  10)
			{
				LowestPushIndex = Index;	
			}
			else if (PushAmount >= MaxStroke - 10)
			{
				HighestPushIndex = Index;	
			}
		}
		
		if ((LowestPushIndex != -1) && (HighestPushIndex != -1))
		{
			if (InvertedPush)
			{
				if (LowestPushIndex < HighestPushIndex)
				{
					for (int Index = LowestPushIndex; Index<Components.Count; Index++)
					{
						PushAmount = Components[Index].PushAmount.AsFloat;
						if (InvertedPush == true)
						{
							PushAmount = MaxStroke - PushAmount;
						}
						Components[Index].ActualCrawl = MaxStroke;
						Components[Index].RequestedCrawl = Components[Index].ActualCrawl;
						Components[Index].PreviousPush = PushAmount;
					}
				}
				else
				{
					for (int Index = LowestPushIndex; Index>=0; Index--)
					{

						PushAmount = Components[Index].PushAmount.AsFloat;
						if (InvertedPush == true)
						{
							PushAmount = MaxStroke - PushAmount;
						}
						Components[Index].ActualCrawl = MaxStroke;
						Components[Index].RequestedCrawl = Components[Index].ActualCrawl;
						Components[Index].PreviousPush = PushAmount;
					}
				}
			}
			else
			{
				if (LowestPushIndex > HighestPushIndex)
				{
					for (int Index = HighestPushIndex; Index<Components.Count; Index++)
					{
						if (Components[Index].RoofPressure.AsFloat>SetThreshold)
						{	
							Components[Index].ActualCrawl = MaxStroke;
						}
					}
				}
				else
				{
				
					for (int Index = HighestPushIndex; Index>=0; Index--)
					{
						if (Components[Index].RoofPressure.AsFloat>SetThreshold)
						{	
							Components[Index].ActualCrawl = MaxStroke;
						}
					}
				}
			}
		}
	}
		
	
	
	public void Start()
	{
		if (Duplicates>0)
		{
			GameObject Previous = this.gameObject;
			// The template is stripped of this behaviour so clones do not run Start again and
			// duplicate themselves; it is destroyed after the loop.
			GameObject Dupe = (GameObject)Instantiate(this.gameObject);
			DestroyImmediate(Dupe.GetComponent<LongWallBehaviour>());
			
			string BaseName = this.gameObject.name;
			this.gameObject.name = this.gameObject.name + " 0";
			
			
			
			// Gives Duplicates units in all: this object renamed with suffix 0, plus clones 1 to
			// Duplicates minus 1, each placed DuplicateOffset further along this transform's up
			// axis; with 3 and offset 10 the clones sit 10 and 20 out.
			for (int Index=1; Index<Duplicates; Index++)
			{
				GameObject Clone = (GameObject)Instantiate(Dupe);
				Clone.name = BaseName + " " + Index;
				Clone.transform.position = this.transform.position + this.transform.up * (DuplicateOffset * Index);
				Clone.transform.rotation = this.transform.rotation;
				Clone.transform.parent = this.transform.parent;
				
				// The clone gets a backward relation to its predecessor and the predecessor a
				// relation to the clone; AddRelatedComponent follows only relations whose Forwards
				// is true.
				RelatedTo Rl = Clone.AddComponent<RelatedTo>();
				Rl.Target = Previous;
				Rl.Relationship = Relationship;
				Rl.Forwards = false;
				
				RelatedTo Rl2 = Previous.AddComponent<RelatedTo>();
				Rl2.Target = Clone;
				Rl2.Relationship = Relationship;
				Previous = Clone;
				
			}
			Destroy (Dupe);
		}
		
		AddRelatedComponent(this.gameObject);
		
		// With MaxStroke 900, MinSnakeLength 10 and WorldMultiplier 0.0001 this gives 90 stroke
		// units and a smoothing threshold of 0.009 world units.
		m_MaxDifference = MaxStroke/MinSnakeLength;
		
		DistanceThreshold = MaxStroke/MinSnakeLength * WorldMultiplier;

		
		Diagnostics();
	}
	
	
	public void AddRelatedComponent(GameObject theObject)
	{
		LongwallComponent Comp = new LongwallComponent();
		Comp.T = theObject.transform;
		Comp.ForwardVector = ForwardDirection;
		
		// A path containing a slash or dot is joined with a slash, a bare name with a dot: for
		// object Longwall 2, RoofPressure becomes /Longwall 2.RoofPressure and Sensors/Pressure
		// becomes /Longwall 2/Sensors/Pressure.
		if ((RelativePressure.Contains("/") == true) || (RelativePressure.Contains(".") == true))
			Comp.RoofPressure = InteractionSystem.GetProp("/"+theObject.name + "/" + RelativePressure);
		else
			Comp.RoofPressure = InteractionSystem.GetProp("/"+theObject.name + "." + RelativePressure);
		
		if ((RelativeExtension.Contains("/") == true) || (RelativeExtension.Contains(".") == true))
			Comp.PushAmount = InteractionSystem.GetProp("/"+theObject.name + "/" + RelativeExtension);
		else
			Comp.PushAmount = InteractionSystem.GetProp("/"+theObject.name + "." + RelativeExtension);
		
		// A unit missing either property is left out, but its forward relations are still followed
		// so later units of the chain are still added.
		if ((Comp.RoofPressure == null) || (Comp.PushAmount == null))
		{
			Debug.LogWarning("Longwall Pressure/Extension Not Found - /" + theObject.name + " " + RelativePressure + " " + RelativeExtension);
			foreach (RelatedTo Rl in theObject.GetComponents<RelatedTo>())
				if (Rl.Forwards && Rl.Relationship == Relationship && Rl.Target != null)
					AddRelatedComponent(Rl.Target);
			return;
		}
		
		if (float.IsNaN(Comp.RoofPressure.AsFloat))
		{
			Comp.RoofPressure.SetValue(0);
			Comp.RoofPressure.ForceNotify();
		}
		
		if (float.IsNaN(Comp.PushAmount.AsFloat))
		{
			Comp.PushAmount.SetValue(0);
			Comp.PushAmount.ForceNotify();
		}
		
		Comp.PreviousPush = MaxStroke;
		if (float.IsNaN(Comp.PushAmount.AsFloat))
		{
			Comp.PushAmount.Set(MaxStroke.ToString(), true);
			Comp.PushAmount.ForceNotify();
		}
		
		Comp.Body = Comp.RoofPressure.gameObject;
		// Walks up PressureDepth parents from the pressure property's object; with 2 the body is
		// that object's grandparent.
		for (int Index=1; Index<=PressureDepth; Index++)
			Comp.Body = Comp.Body.transform.parent.gameObject;
		
		Comp.Panline = theObject;
		
		Comp.LastPosition = theObject.transform.position;
		// Update places the body relative to this local rest position instead of adding offsets
		// frame after frame.
		Comp.BasePosition = Comp.Body.transform.localPosition;
		
		Comp.ActualCrawl = Comp.T.position.y;
		
		Components.Add(Comp);
		
		// Recursion appends units depth-first, which fixes each unit's neighbours for averaging
		// and smoothing.
		RelatedTo[] AllRelations = theObject.GetComponents<RelatedTo>();
		foreach (RelatedTo Rl in AllRelations)
		{
			if (Rl.Forwards == true)
				if (Rl.Relationship == Relationship)
					if (Rl.Target!=null)
						AddRelatedComponent(Rl.Target);
		}
			
	}
	
	public void Diagnostics()
	{
		string Diag = "";
		Diag = "Added longwall behaviour with " + Components.Count + " items. ";
		int PressureCount = 0;
		int ExtensionCount = 0;
		foreach (LongwallComponent Comp in Components)
		{
			if (Comp.PushAmount != null)
				ExtensionCount++;
			
			if (Comp.RoofPressure != null)
				PressureCount++;
		}
		Diag+=PressureCount + " bound to pressure, " + ExtensionCount + " extensions found.";
		Debug.LogError(Diag);
	}
	
	public void SetExtension(int index, float amount)
	{
		if (index < Components.Count)
		{
			Components[index].PushAmount.SetValue(amount);
			Components[index].PushAmount.ForceNotify();
		}
	}

	public void SetPressure(int index, float amount)
	{
		if (index < Components.Count)
		{
			Components[index].RoofPressure.SetValue(amount);
			Components[index].RoofPressure.ForceNotify();
		}		
	}
	
	public int GetMaxComponents()
	{
		return Components.Count;
	}
	
	public void Update()
	{
		int MaxC = Components.Count;
		
		for (int Index = 0; Index < Components.Count; Index++)
		{
			LongwallComponent Comp = Components[Index];
			
			// Direction is tracked only at or above SetThreshold: falling push gives 0, rising
			// gives 1, and a reversal clears Corrected so the unit may crawl again.
			if (Comp.RoofPressure.AsFloat>=SetThreshold)
			{	
				if (Comp.PushAmount.AsFloat<Comp.PrevPush)
				{
					if (Comp.CurrentDirection == 1)
					{
						Comp.Corrected = false;
					}
					Comp.CurrentDirection = 0;
				}
				else if (Comp.PushAmount.AsFloat>Comp.PrevPush)
				{
					if (Comp.CurrentDirection == 0)
					{
						Comp.Corrected = false;
					}
					Comp.CurrentDirection = 1;
	
				}
			}
			

			// A unit counts as changed when its push moved this frame and smoothing has not marked
			// it Corrected.
			if (Comp.PrevPush != Comp.PushAmount.AsFloat)
			{
				if (!Comp.Corrected)
				{
					Comp.changed = true;
				}
				else
				{
					Comp.changed = false;
				}
			}
			else
			{
				Comp.changed = false;
			}
			
		}
		
		for (int Index = 0; Index<Components.Count; Index++)
		{
			LongwallComponent Comp = Components[Index];
			float PushAmount = Comp.PushAmount.AsFloat;
			
			// Push changes add into RequestedCrawl, measured from MaxStroke when inverted: with
			// MaxStroke 900 a push from 300 to 250 reads 600 then 650, adding 50; the total is
			// clamped at 0 and copied to ActualCrawl.
			if (!float.IsNaN(PushAmount))
			{
				if (InvertedPush == true)
				{
					PushAmount = MaxStroke - PushAmount;
				}
				
				if (Comp.PreviousPush != PushAmount)
				{
					float Diff = PushAmount - Comp.PreviousPush;
					Comp.RequestedCrawl += Diff;
					{
						if (Comp.RequestedCrawl < 0f)
							Comp.RequestedCrawl = 0f;		
					}
					
				}
				
				Comp.PreviousPush = PushAmount;
				
				Comp.ActualCrawl = Comp.RequestedCrawl;
			}
		}
		
		
		// With MinSnakeLength 10, ClosestTo is 5 and each window spans Index minus 6 to Index plus
		// 6, thirteen units, clipped at the list ends.
		int ClosestTo = (int)Mathf.Ceil(((float)MinSnakeLength)/2f);
		
		/* Step 2 - Averaging */
		float Avg = 0;
		
		for (int Index=0; Index<Components.Count; Index++)
		{
			Avg = 0;
			
				int StartIter = Index - ClosestTo - 1;
				int StopIter =  Index + ClosestTo + 2;
				if (StartIter<0)
					StartIter = 0;
				if (StopIter>Components.Count)
					StopIter = Components.Count;
				
				for (int InnerIndex = StartIter; InnerIndex<StopIter; InnerIndex++)
				{
					Avg+=Components[InnerIndex].ActualCrawl;
				}
				
				Avg/=(StopIter-StartIter);
			
			Components[Index].Avg = Avg;
		}
		
		
		
		for (int Index=0; Index<MaxC; Index++)
		{
			Components[Index].RequestedCrawl = Components[Index].ActualCrawl;
			
			if (!float.IsNaN(Components[Index].RoofPressure.AsFloat))
			{	
				// A changed unit's body is set back from BasePosition against the unit's forward
				// direction by WorldMultiplier times push, in the parent's local space. When
				// pressure exceeds SetThreshold and the unit is not Corrected, the panline
				// advances by the crawl gained since it last changed: 50 units at 0.001 move it
				// 0.05.
				if (Components[Index].changed)
				{
					float CrawlDelta = Components[Index].ActualCrawl - Components[Index].PreviousCrawl;
					Vector3 MyPosition = Components[Index].T.position;
					Vector3 ForwardDir = Components[Index].T.TransformVector(ForwardDirection);
					float PushAmount = Components[Index].PushAmount.AsFloat;
					if (InvertedPush == true)
					{
						PushAmount = MaxStroke - PushAmount;
					}
					Vector3 BodyTranslation = -ForwardDir * (WorldMultiplier * PushAmount);
					
					Components[Index].Body.transform.localPosition = Components[Index].BasePosition + Components[Index].Body.transform.parent.InverseTransformVector(BodyTranslation);
					if (Components[Index].RoofPressure.AsFloat>SetThreshold)
					{
						if (!Components[Index].Corrected)
						{
							MyPosition += ForwardDir * (CrawlDelta * WorldMultiplier);
						
							Components[Index].T.position = MyPosition;
						}
					}
				}
			}
			
			// An advancing pressured unit has Corrected cleared here, so a hold set by smoothing
			// lasts only until the next frame reaches this line.
			if ((Components[Index].CurrentDirection == 1) && (Components[Index].RoofPressure.AsFloat>SetThreshold))
			{
				Components[Index].Corrected = false;
			}
		}
		
		
		bool Smooth = true;
		int Iter = 0;
		int MaxIter = MinSnakeLength;
		// Smoothing repeats while any unit moved, up to MinSnakeLength passes; the first and last
		// units are never moved and act as anchors.
		while (Smooth == true)
		{
			Smooth = false;
			Iter++;
			if (Iter>MaxIter)
				break;

			/* Step 3 - Drag the snake to the closest point on a smoothed line */
			for (int Index = 1; Index<MaxC-1; Index++)
			{
				//Get Vectors
				Vector3 ForwardDir = Components[Index].T.TransformVector(ForwardDirection);
				Vector3 PointA = Components[Index-1].T.position;
				Vector3 PointB = Components[Index+1].T.position;
				Vector3 PointC = new Vector3((PointA.x + PointB.x)/2, (PointA.y+PointB.y)/2, (PointA.z+PointB.z)/2);
				// Scaling by the forward direction keeps only the offset from the neighbours'
				// midpoint along the forward axes.
				Vector3 Delta = Vector3.Scale ((Components[Index].T.position - PointC), ForwardDir);
				// A changed, pressured unit beyond DistanceThreshold is placed that distance from
				// the midpoint on its current side and marked Corrected. Its body then moves back
				// along its own forward axis by the distance the panline moved.
				if ((Delta.magnitude > DistanceThreshold)&&(Components[Index].changed)&&(Components[Index].RoofPressure.AsFloat>SetThreshold))
				{
					float DisplacementMagnitude = Delta.magnitude - DistanceThreshold;
					DisplacementMagnitude = DistanceThreshold;
					
					Components[Index].Corrected = true;
					
					Vector3 NewPosition = PointC + (Components[Index].T.position - PointC).normalized * DisplacementMagnitude;
	
					//Drag Pipe;
					Vector3 Extension = Components[Index].T.position - NewPosition;
					Components[Index].T.position = NewPosition;
					Components[Index].Body.transform.position = Components[Index].Body.transform.position + (-Extension.magnitude) * Components[Index].Body.transform.forward;
					
					Smooth = true;
				}
			}
		}
		
		// PrevPush keeps the raw push for next frame's direction test; PreviousCrawl advances only
		// for changed units, so crawl gained while held applies once the unit changes again.
		foreach (LongwallComponent Comp in Components)
		{
			Comp.PrevPush = Comp.PushAmount.AsFloat;
			if (Comp.changed)
			{
				Comp.PreviousCrawl = Comp.ActualCrawl;
				Comp.changed = false;
			}
		}
		
		//End of Update
	}
}
