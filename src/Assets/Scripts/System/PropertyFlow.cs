using System;
using System.Collections.Generic;
using UnityEngine;
public class PropertyFlowManager : MonoBehaviour
{

// Implements the property flow system
// Combines:
//  Static manual flow rules
//  Relationship based autoflow

	// This allows us to look back from Active Point to Contributors
	private Dictionary<GameObject,Processed> ProcessedObjects;

	// List of manual flow rules
	private List<FlowRule> Rules = new List<FlowRule>();

	// Summation meters are treated differently to other flows
	private List<VirtualMeterRule> VMRules = new List<VirtualMeterRule>();

	// Meters and Gauges need to apply special logic at flow termination.
	private InteractionSystem IS;

	// Cached copies of the relationships types that contribute to flow
	private Dictionary<string,RelDetail>	FlowRels;

	// Monitoring Rels conduct monitoring according to relationship type
	private Dictionary<string,FlowMode>		VarModes;

	// This flag records whether new Rules have been set up on second pass
	// output is used to drive user refresh
	private bool ChangesApplied;

	// Do we need to reevaluate because FlowModes were set up just after 
	// first run? Doesn't usually happen, but can't apply Timed Event modes
	// until game objects are prepared. 
	// Will implement further passes until this flag goes away to process
	// possible virtual meters
	private int runcount;

	private List<VMPoint>	VMPoints;

	// ------------------------------ external driver -----------------

	// Is the given SharedProperty the root source of the flow?
	// This can test if individual instances are primary - e.g. flow up to many delegate copies 
	// possible

	public bool IsPrimary(SharedProperty Prop)
	{
		// Transient rules count as well, so a manual Flow call can make a property non-primary
		// until Reset.
		foreach(FlowRule Rule in Rules)
		{
			if(Rule.Target==Prop) return false;
		}
		return true;
	}

	public SharedVariable GetOrigin(SharedVariable A)
	{
		SharedVariable T = A;

		while(true)
		{
			SharedVariable Prev = null;

			foreach(FlowRule Rule in Rules)
			{
				// Follows rules backwards from target to source. The first rule found that targets
				// T is used.
				if(Rule.Target == T)
				{
					Prev = Rule.Property;
					break;
				}
			}
			// Stops at the first variable that no rule targets.
			if(Prev == null) break;
			T = Prev;
		}

		return T;
	}

	// Called by the environment builders once relationships and properties are in place:
	// sets up the automatic flow along the relationship types that carry FlowVariables.
	public void Apply ()
	{
		IS = DataCore.GetCore().GetComponent<InteractionSystem>();
		FlowRels = new Dictionary<string,RelDetail>();
		foreach(RelDetail R in DataCore.GetCore().GetComponent<RelationshipDetails>().Relationships)
		{
			// Only relationship types that name at least one flow variable are cached.
			if(R.FlowVariables != null && R.FlowVariables.Length > 0) FlowRels[R.Name] = R;
		}
		if(VarModes == null) VarModes = new Dictionary<string,FlowMode>();
		VMPoints = new List<VMPoint>();
		ChangesApplied = false;

		// Copies made on the way are flowed on in turn, so each value runs the whole chain downstream.
		for(int i=0;i<IS.Properties.Count;i++)
		{
			if(IS.Properties[i] is SharedVariable) FlowMap(IS.Properties[i]);
		}
		ApplyMonitoring();
		ProcessVMPoints();
		// Counts calls to Apply.
		runcount++;
	}

	// Used by mixed monitoring and gauging objects to flow their monitored properties to autocopies
	public void ApplyMonitoring()
	{
		for(int i=0;i<IS.Properties.Count;i++)
		{
			SharedVariable	P = null;

			try
			{
				// Properties that are not SharedVariable throw on the cast and are skipped.
				P = (SharedVariable)IS.Properties[i];
			}
			catch
			{
				continue;
			}

			RelatedTo[] Rels = IS.Properties[i].GetComponents<RelatedTo>(); 

			foreach(RelatedTo Rel in Rels)
			{
				if(Rel.Relationship != "Monitors") continue;
				if(!Rel.Forwards) continue;

				bool	Bad = false;

				// Check if there is a pre-existing flow we are intending to use.
				RelatedTo[] TRels = Rel.Target.GetComponents<RelatedTo>();
				foreach(RelatedTo TRel in TRels)
				{
					if(FlowRels.ContainsKey(TRel.Relationship))
					{
						foreach(string ToCheck in FlowRels[TRel.Relationship].FlowVariables)
						{
							if(ToCheck == P.Name)
							{
								Bad = true;
							  	break;
							}
						}
						if(Bad) break;
					}
				}

				// A copy is only made where a flow is already in place,
				// and only if there isn't already a copy of this variable set up
				if(Bad)	foreach(SharedVariable Check in Rel.Target.GetComponents<SharedVariable>()) if(Check.Name == P.Name) {Bad = false; break;}

				if(Bad)
				{
					SharedVariable V = Rel.Target.AddComponent<SharedVariable>();
					V.Maximum = P.Maximum;
					V.Minimum = P.Minimum;
					V.Format = P.Format;	// not for V1_1
					V.Value = P.Value;
					V.Name = P.Name;
					V.Secondary = true;
					if(V!=null) IS.Properties.Add(V);

					Rules.Add(new FlowRule(P,V));
					ChangesApplied = true;
				}
			}
		}
	}
	// --------------- Manual Flow Control -------

	// Use this to apply the flow of a given property - this generates a single transient rule,
	// which does not persist through reset calls.

	public void Flow(SharedProperty Origin, SharedProperty Destination)
	{
		// Both ends must be SharedVariable or the cast throws.
		FlowRule Dynamic = new FlowRule((SharedVariable)Origin ,(SharedVariable)Destination);
		Dynamic.Transient = true;
		Rules.Add(Dynamic);
	}

	public void Reset()
	{
		// Runs backwards so that RemoveAt does not shift an unvisited rule into the current index.
		for(int i=Rules.Count-1;i>=0;i--)
		{
			if(Rules[i].Transient) Rules.RemoveAt(i);
		}
	}

	// ------------------- Auto Flow Control -----------

	// Flows a single SharedProperty as dictated by the static relationship layout
	// Forward flow will be by it's own nature single, but multiple upwards flows are possible
	private void FlowMap(SharedProperty P)
	{
		RelatedTo[] Rels = P.GetComponents<RelatedTo>(); 

		// Variables with no mode set default to Averaged, which copies to every matching target.
		if(!VarModes.ContainsKey(P.Name)) VarModes.Add(P.Name,FlowMode.Averaged);
		// In Rate mode a property may not be copied down more than one unblocked forward branch.
		// With two or more, each branch target is recorded as a possible virtual meter and no copy
		// is made.
		if(VarModes[P.Name] == FlowMode.Rate)
		{
			// Directed mode
			// does this flow have a single forward output?
			int Count = 0;
			foreach(RelatedTo Rel in Rels)
			{
				if(!Rel.Forwards) continue;
				if(!FlowRels.ContainsKey(Rel.Relationship)) continue;
				RelDetail	R = FlowRels[Rel.Relationship];

				// This is a forward relationship
				SharedProperty[] Shared = Rel.Target.GetComponents<SharedProperty>();

				bool Blocked = false;
				// A NonReturnPoint on the target lists relationship names through which it takes
				// no flow.
				NonReturnPoint NRP = Rel.Target.GetComponent<NonReturnPoint>();
				if(NRP != null)
				{
					for(int i=0 ; i < NRP.Relationships.Length ; i++)
					{
						if(NRP.Relationships[i] == Rel.Relationship)
						{
							Blocked = true;
							break;
						}
					}
				}

				if(!Blocked)
				for(int i=0;i<R.FlowVariables.Length;i++)
				{
					// Only exact names are counted here; a "*" relationship does not make a Rate
					// flow into a meter point.
					if(R.FlowVariables[i] == P.Name) 
					{
						Count++;
					}
				}
			}

			if(Count > 1)
			{
				// Any more than one and we are going to need to apply these rels to Virtual Meters further down the chain
				foreach(RelatedTo Rel in Rels)
				{
					if(!Rel.Forwards) continue;
					if(!FlowRels.ContainsKey(Rel.Relationship)) continue;
					RelDetail	R = FlowRels[Rel.Relationship];

					for(int i=0;i<R.FlowVariables.Length;i++)
					{
						if(R.FlowVariables[i] == P.Name)
						{
							bool Blocked = false;
							NonReturnPoint NRP = Rel.Target.GetComponent<NonReturnPoint>();
							if(NRP != null)
							{
								for(int j=0 ; j < NRP.Relationships.Length ; j++)
								{
									if(NRP.Relationships[j] == Rel.Relationship)
									{
										Blocked = true;
										break;
									}
								}
							}

							if(!Blocked)
							{
								VMPoints.Add(new VMPoint(P,Rel.Target));
							}
						}
					}
				}
				return;
			}
		}

		// Only one forward rule that carries this variable - it should then be re-created
		// further down the chain - flow to all
		foreach(RelatedTo Rel in Rels)
		{
			if(!Rel.Forwards) continue;
			if(!FlowRels.ContainsKey(Rel.Relationship)) continue;
			RelDetail	R = FlowRels[Rel.Relationship];

			for(int i=0;i<R.FlowVariables.Length;i++)
			{
				// "*" carries every variable across this relationship.
				if(R.FlowVariables[i] == "*" || R.FlowVariables[i] == P.Name)
				{
					// Flow to *
					bool Blocked = false;
					NonReturnPoint NRP = Rel.Target.GetComponent<NonReturnPoint>();
					if(NRP != null)
					{
						for(int j=0 ; j < NRP.Relationships.Length ; j++)
						{
							if(NRP.Relationships[j] == Rel.Relationship)
							{
								Blocked = true;
								break;
							}
						}
					}
					if(!Blocked) ApplyFlow(P,Rel.Target);
				}
			}
		}
	}

	// as FlowMap, but flow is upward ( against the arrows )
	private void FlowUp(SharedProperty P)
	{
		RelatedTo[] Rels = P.GetComponents<RelatedTo>(); 

		// VarModes must already hold P.Name, which FlowMap adds, or the indexer throws.
		if(VarModes[P.Name] == FlowMode.Rate)
		{
			// Directed mode
			// does this flow have a single backward output?
			int Count = 0;
			foreach(RelatedTo Rel in Rels)
			{
				if(Rel.Forwards) continue;
				if(!FlowRels.ContainsKey(Rel.Relationship)) continue;
				RelDetail	R = FlowRels[Rel.Relationship];

				// This is a backward relationship
				SharedProperty[] Shared = Rel.Target.GetComponents<SharedProperty>();

				bool Blocked = false;
				NonReturnPoint NRP = Rel.Target.GetComponent<NonReturnPoint>();
				if(NRP != null)
				{
					for(int i=0 ; i < NRP.Relationships.Length ; i++)
					{
						if(NRP.Relationships[i] == Rel.Relationship)
						{
							Blocked = true;
							break;
						}
					}
				}

				if(!Blocked)
				for(int i=0;i<R.FlowVariables.Length;i++)
				{
					if(R.FlowVariables[i] == P.Name) 
					{
						Count++;
					}
				}
			}

			// With two or more upward branches nothing flows up at all.
			if(Count > 1)
			{
				// More than one upward flow is not carried any further
				return;
			}
		}

		// Only one backward rule that carries this variable - it should then be re-created
		// further up the chain
		foreach(RelatedTo Rel in Rels)
		{
			if(Rel.Forwards) continue;
			if(!FlowRels.ContainsKey(Rel.Relationship)) continue;
			RelDetail	R = FlowRels[Rel.Relationship];

			for(int i=0;i<R.FlowVariables.Length;i++)
			{
				if(R.FlowVariables[i] == P.Name)
				{
					bool Blocked = false;
					NonReturnPoint NRP = Rel.Target.GetComponent<NonReturnPoint>();
					if(NRP != null)
					{
						for(int j=0 ; j < NRP.Relationships.Length ; j++)
						{
							if(NRP.Relationships[j] == Rel.Relationship)
							{
								Blocked = true;
								break;
							}
						}
					}
					if(!Blocked) ApplyFlow(P,Rel.Target);
				}
			}
		}
	}

	// Creates a duplicate of the given SharedProperty on the Target GameObject, registers the relationship
	private void ApplyFlow(SharedProperty Flowing,GameObject Target)
	{
		// Start by checking there isn't already a SharedProperty of this name
		foreach(SharedProperty p in Target.GetComponents<SharedProperty>())
		  if(p.Name == Flowing.Name) return;

		SharedVariable V = Target.AddComponent<SharedVariable>();
		// Throws InvalidCastException unless the flowing property is a SharedVariable.
		SharedVariable Flow = (SharedVariable)Flowing;
		V.Maximum = Flow.Maximum;
		V.Minimum = Flow.Minimum;
		V.Format = Flow.Format;	// not for V1_1
		// Takes the value at setup time; later values arrive through the rule in Update.
		V.Value = Flow.Value;
		V.Name = Flow.Name;
		V.Secondary = true;
		if(V!=null) IS.Properties.Add(V);

		Rules.Add(new FlowRule(Flow,V));
		ChangesApplied = true;
		return;
	}

	// Checks whether a VMPoint maps to a single group of non-shared properties that share a consistent
	// parent

	// Needs VM, Secondary and Parent to function and might need them checked separately
	private bool ValidVMPoint(VMPoint P)
	{
		RelatedTo[] Rels = P.Ob.GetComponents<RelatedTo>();

		// A VM point cannot have a Parent Contributor
		foreach(SharedProperty Q in P.Ob.GetComponents<SharedProperty>())
		{
			// An object that already holds the property gets its value by plain flow and is not
			// made a meter.
			if(Q.Name == P.Prop.Name) return false;
		}

		// Locate a Parent object
		GameObject Parent = null;
		foreach(RelatedTo Rel in Rels)
		{
			if(Rel.Forwards) continue;
			if(!FlowRels.ContainsKey(Rel.Relationship)) continue;
			RelDetail	R = FlowRels[Rel.Relationship];

			for(int i=0;i<R.FlowVariables.Length;i++)
			{
				// If several backward relationships carry the property, the last one found becomes
				// the parent.
				if(R.FlowVariables[i] == P.Prop.Name)
					Parent = Rel.Target;
			}
		}

		// No Parent means no VM
		if(Parent == null) return false;

		// Build the list of child gameObjects
		List<GameObject>	Children = new List<GameObject>();

		Rels = Parent.GetComponents<RelatedTo>();
		
		foreach(RelatedTo Rel in Rels)
		{
			if(!Rel.Forwards) continue;
			if(!FlowRels.ContainsKey(Rel.Relationship)) continue;
			RelDetail	R = FlowRels[Rel.Relationship];

			for(int i=0;i<R.FlowVariables.Length;i++)
			{
				if(R.FlowVariables[i] == P.Prop.Name)
				{
					// The point's own object is left out, so it is never summed into its own
					// meter.
					if(Rel.Target != P.Ob) Children.Add(Rel.Target);
				}
			}
		}
       
		// Build the list of properties to be summed
		List<SharedProperty>	ToSum = new List<SharedProperty>();

		// Work through the list of children, looking for the required property
		// Collapse immediate matches, append a match and extend the list at the back
		// if no match, look for forward links to new children across the network

		GameObject Current = Children.Count > 0 ? Children[0] : null;
		// Walks outward one level at a time from the parent's other children. Each child either
		// holds the property, which is then summed, or must pass it on through a forward flow
		// relationship. A child with neither rejects the whole point.
		while(Current != null)
		{
			// get properties
			SharedProperty[]	Props = Current.GetComponents<SharedProperty>();

			// Check if in list
			for(int i=0;i<Props.Length;i++)
			{
				if(Props[i].Name == P.Prop.Name)
				{
					ToSum.Add(Props[i]);
					Current = null;
					break;
				}
			}
			if(Current == null)
			{
				// We have a match
				Children.RemoveAt(0);
				if(Children.Count>0) Current = Children[0];
				continue;
			}

			// No match, so get forward rels
			bool Match = false;
			Rels = Current.GetComponents<RelatedTo>();
			foreach(RelatedTo Rel in Rels)
			{
				if(!Rel.Forwards) continue;
				if(!FlowRels.ContainsKey(Rel.Relationship)) continue;
				RelDetail	R = FlowRels[Rel.Relationship];

				for(int i=0;i<R.FlowVariables.Length;i++)
				{
					if(R.FlowVariables[i] == P.Prop.Name)
					{
						if(Rel.Target != P.Ob)
						{
							Children.Add(Rel.Target);
							Match = true;
						}
					}
				}
			}
			// Give up unless there was a match
			if(!Match)
			{
				return false;
			}
			Children.RemoveAt(0);
			Current = null;
			if(Children.Count>0) Current = Children[0];
		}

		// Attempt to add new contributing properties to VM Point
		Tagged T = P.Ob.GetComponent<Tagged>();
		// Tagging happens only once the sibling walk has succeeded, so a rejected point stays
		// untagged.
		if(T == null) T = P.Ob.AddComponent<Tagged>();
		if(!T.IsTagged("Virtual Meter")) T.Add("Virtual Meter");
		ChangesApplied = true;

		bool Bad = false;
		foreach(SharedProperty Q in P.Ob.GetComponents<SharedProperty>())
		{
			if(Q.Name == P.Prop.Name)
			{
				Bad = true;
				break;
			}
		}

		if(!Bad)
		{
			// use component as primary node
			SharedVariable V = P.Ob.AddComponent<SharedVariable>();
			SharedVariable Flow = (SharedVariable)P.Prop;
			V.Maximum = Flow.Maximum;
			V.Minimum = Flow.Minimum;
			V.Format = Flow.Format;	// not for V1_1
			V.Value = Flow.Value;
			V.Name = Flow.Name;
			V.Secondary = true;
			if(V!=null) IS.Properties.Add(V);

			VirtualMeterRule	WeDid = new VirtualMeterRule();
			WeDid.Target = V;
			WeDid.Comparison = (SharedVariable)P.Prop;
			WeDid.Contributors = new SharedVariable[ToSum.Count];
			for(int i=0;i<ToSum.Count;i++)
			{
				WeDid.Contributors[i] = (SharedVariable)ToSum[i];
			}
			VMRules.Add(WeDid);
		}
		return true;
	}

	// wrap-up method for virtual meter accounting, makes this the last opportunity for flow.

	private void ProcessVMPoints()
	{
		int	OldIndex = IS.Properties.Count;

		int Start = 0;
		Debug.LogWarning("Processing "+VMPoints.Count+" Possible VM Points...");
		bool Continue = true;
		// Stops after a round in which no point turns into a meter.
		while(Continue)
		{
			Continue = false;
			// Only points added since the last round are checked. FlowMap calls made by the
			// previous round can append more of them.
			for(int i=Start;i<VMPoints.Count;i++)
			{
				if(ValidVMPoint(VMPoints[i])) Continue = true;	
			}
			Start = VMPoints.Count;

			// if we made it this far, we have a new point link to propagate further
			if(Continue)
			{
				// Re-flows every property added since processing began, not only this round's.
				// ApplyFlow skips names already present, so repeats add no second copy.
				for(int i=OldIndex;i<IS.Properties.Count;i++)
				{
					FlowMap(IS.Properties[i]);
				}
			}
		}
	}

	// ----------------- Data Types ----------------------

	// not in use
	private class Processed
	{
		public List<string> Tried = new List<string>();
	}

	// Either an automatic or manually assigned point-to-point flow rule
	private class FlowRule
	{
		public FlowRule(SharedVariable A,SharedVariable B)
		{
			Property = A;
			Target = B;
		}

		public SharedVariable Property;
		public SharedVariable Target;

		public bool Transient;
	}

	// A Virtual Meter is constructed at runtime around static rules
	private class VirtualMeterRule
	{
		public SharedVariable	Target;
		public SharedVariable	Comparison;
		public SharedVariable[]	Contributors;
	}

	// A point at which a virtual meter must be constructed
	private class VMPoint
	{
		public VMPoint(SharedProperty P,GameObject O)
		{
			Prop = P;
			Ob = O;

		}

		public SharedProperty Prop;
		public GameObject Ob;
	}

	// Flags a flowmap rule as Averaged or Rate
	private enum FlowMode {Averaged,Rate};

	private int cycler=2;

	private void Start()
	{
		cycler=2;
	}

	// Every second frame, applies all flow rules and evaluates the virtual meters.

	private void Update()
	{
		// Counts down from 2 and resets to 2 after each pass, so rules and meters run on every
		// second frame.
		cycler--;
		if(cycler <= 0)
		{
			// Rules run in list order. A copy's outgoing rule is added after the rule that feeds
			// it, so a chain of plain flow rules settles within one pass.
			foreach(FlowRule Q in Rules)
			{
				Q.Target.Set(Q.Property.Value,true);
			}

			// Meters run after the plain rules, so copies flowed on from a meter's target read the
			// meter's value from the previous pass.
			foreach(VirtualMeterRule V in VMRules)
			{
				bool Bad=false;
				float Sum = 0;
				foreach(SharedVariable Q in V.Contributors)	// Optimize me?!
				{
					// An empty value or "^" counts as no reading. Any contributor without a
					// reading, or that fails to parse, marks the whole meter "^".
					if(Q.Value == "" || Q.Value == "^")
					{
						Bad = true;
						break;
					}
					else
					{
						try
						{
							Sum += float.Parse(Q.Value);
						}
						catch
						{
							Bad = true;
							break;
						}
					}
				}
				float Cmp;
				if(Bad || !float.TryParse(V.Comparison.Value, out Cmp)) V.Target.Set("^",true);
				else
				{
					// The meter shows what the contributors do not account for, floored at zero.
					// With Comparison 10 and contributors 3 and 4 it shows 3; with 6 and 7 it
					// shows 0, not -3.
					float Out = Cmp - Sum;
					if(Out < 0f) Out = 0;
					V.Target.Set(Out.ToString(),true);
				}
			}
			cycler = 2;
		}
	}
}
