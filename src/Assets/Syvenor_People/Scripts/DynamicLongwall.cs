#region Namespace(s)
using System;
using UnityEngine;
#endregion
/// <summary>
/// Dynamic object - Longwall Roof Deck
/// Treats supplied object as a base object in a snake of a Longwall Roof Deck, to which additional objects can be generated following a one by one naming convention
/// Example:
/// Dynamic
/// {
///		Object Longwall
///		Name "Longwall"
///		Parent "MapContents"
///		Location
///		{
///			X "0"
///			Y "270"
///			Z "0"
///		}
///		Rotation
///		{
///			X "0"
///			Y "0"
///			Z "0"
///		}
///		
///		#Longwall Specific Stuff
///		Multiplier "0.001"
///		ExtensionPath "PushAmount"
///		PressurePath "RoofPressure"
///		MaxExtension "900"
///		Inverted "1"
///		PressureThreshold "200"
///		SnakeLength "10"
///	}
///</summary>
public class DynamicLongwall : DynamicBehaviour
{
	#region Variables and Properties
	public string Target;
	public string Relationship = "Profile";
	
	public string Forward = "0,0,1"; //Forward Direction of the walls position relative to the main position point;
	public string Multiplier = "0.001"; //Multiplier between stroke units and world units;
	public string MaxExtension = "900"; //Maximum Extension
	
	public string Inverted = "1"; //Are the units inverted?
	
	public string PressureThreshold = "200";
	public string SnakeLength = "10";
	
	public string PressurePath = "";
	public string ExtensionPath = "";
	
	public string PressureDepth = "2";
	
	public string Deadband = "0";
	
	public string VirtualRelay = "0";
	
	public string AlternateMethod = "0";
	
	public string ConstraintAngle = "10";
	#endregion
	#region Methods
	
	/// <summary>
	/// Adds a LongWallBehaviour2 to this object and copies the parsed settings onto it. The new
	/// component goes into Internals, which is returned in the Created result.
	/// </summary>
	public override Created Apply()
	{
		GameObject Base = this.gameObject;

		if (Base!=null)
		{
			
			LongWallBehaviour2 Gearsnake = Base.AddComponent<LongWallBehaviour2>();
			
			Gearsnake.Relationship = this.Relationship;
			
			Gearsnake.WorldMultiplier = ParseFloat(Multiplier,"");
			Gearsnake.InvertedPush = ParseBool(Inverted);
			Gearsnake.MaxStroke = ParseFloat(MaxExtension,"");
			Gearsnake.SetThreshold = ParseFloat(PressureThreshold,"");
			// The cast truncates toward zero, so "10.7" gives 10. The same applies to
			// PressureDepth below.
			Gearsnake.MinSnakeLength = (int)ParseFloat(SnakeLength,"");
			Gearsnake.RelativeExtension = ExtensionPath;
			Gearsnake.RelativePressure = PressurePath;
			Gearsnake.PressureDepth = (int)ParseFloat(PressureDepth,"");
			Gearsnake.Deadband = ParseFloat(Deadband,"");
			
			Gearsnake.VirtualRelayBar = ParseBool(VirtualRelay);
			
			Gearsnake.AlternateMethod = ParseBool(AlternateMethod);
			
			
			Internals.Add(Gearsnake);
		}

		// This runs even when nothing was added, so the result then holds only what Internals
		// already contained.
		return new Created(Internals.ToArray(), null);
	}
	#endregion
}
