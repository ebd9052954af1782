/*
 * Replays a recorded data file into the scene and can compare two points in it. A batch XML file
 * names the data file, a granularity and tag-to-property mappings. Pressing R turns the simulator
 * off, opens the file through an InterHistory and scans it once for its first and last stamps.
 * Each frame Elapsed grows by frame time times PlaySpeed, history A is placed at start plus
 * Elapsed, and mapped field values go to InteractionSystem. In differential mode a second history
 * runs HistoryBOffset seconds away and A minus B is sent instead. OnGUI draws a timeline that
 * seeks or starts the comparison.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.Xml;
using System.Xml.Serialization;

using System.Net;
using System.Net.Sockets;

using Historian;

/// <summary>
/// Filled by LoadBatchFile; Filename has no directory or extension, and EnableHistoryMode joins it
/// with BaseDirectory and ".txt".
/// </summary>
[Serializable]
public class ViewConfig
{
	public string Name;
	public string Filename;
	public int Granularity;
	public Mapping[] DataMapping;
}

[Serializable]
public class Mapping
{
	/// <summary>
	/// FromTag is matched against the provider's field names; ToProperty is the key passed to
	/// InteractionSystem.SetValue.
	/// </summary>
	public string FromTag;
	public string ToProperty;
}

public class PlaybackUI : MonoBehaviour, EscapableAction
{	
	public string BaseDirectory = @"c:\MVX\Data\";
	public string BatchFile = @"c:\MVX\Furnace\Furnace.bxml";
	public int Span = 60*24;	
	public Texture2D TimelinePointerA;	
	public Texture2D TimelinePointerB;	
	public Material DifferentialMaterial;
	
	public GameObject Simulator;
	
	public GUISkin HistorySkin;
	
	Historian.InterHistory HistoryA;	
	/// <summary>
	/// Maps each ToProperty to a column index in HPA.Fields; UpdateHistoryData builds it only while
	/// it is empty, and a repeated ToProperty makes Dictionary.Add throw.
	/// </summary>
	Dictionary<string,int> HistoryLink = new Dictionary<string,int>();
	
	Historian.InterHistory HistoryB;
	
	Historian.HistoryProvider HPA;
	Historian.HistoryProvider HPB;	
		
	public enum HistoryRunMode 
	{
		none = 0,
		normal = 1,
		differential = 2
	}

	/// <summary>
	/// Earliest record stamp; every playback position is this plus a number of seconds.
	/// </summary>
	System.DateTime HistoryAStartPoint;
	float Elapsed = 0.0f;
	
	
	/// <summary>
	/// Seconds B runs ahead of A (negative when behind), so B sits at start + Elapsed +
	/// HistoryBOffset.
	/// </summary>
	float HistoryBOffset = 0.0f;
	
	public HistoryRunMode HistoryMode = HistoryRunMode.none;
	
	public float PlaySpeed = 1.0f;
	
	string SpeedDesc = "Normal Speed";
	
	
	System.DateTime StartPoint;
	System.DateTime EndPoint;
	
	
	ViewConfig Config;
	
	/// <summary>
	/// While true, OnGUI draws nothing; it is reset from AnyButtons at the end of each OnGUI.
	/// </summary>
	bool Bing = false;
	bool AnyButtons = false;
	
	/// <summary>
	/// Config must be loaded before R can call EnableHistoryMode, which reads it.
	/// </summary>
	void Start()
	{
		LoadBatchFile(BatchFile);
		
		Initialise();
	}
	
	/// <summary>
	/// Speeds are in ascending order because PlaySpeedUp and PlaySpeedDown step to the neighbouring
	/// entry after an exact match.
	/// </summary>
	void Initialise()
	{
		SpeedSequence = new float[8];
		
		SpeedSequenceName = new string[8];
		
		SpeedSequence[0] = 0.5f;
		SpeedSequenceName[0] = "Half Speed";
		
		SpeedSequence[1] = 1;
		SpeedSequenceName[1] = "Normal Speed";
		
		
		SpeedSequence[2] = 2;
		SpeedSequenceName[2] = "Double Speed";		
		
		SpeedSequence[3] = 10;
		SpeedSequenceName[3] = "1s = 10s";
		
		SpeedSequence[4] = 60;
		SpeedSequenceName[4] = "1s = 1m";
		
		
		SpeedSequence[5] = 60*10;
		SpeedSequenceName[5] = "1s = 10m";
		
		
		SpeedSequence[6] = 60*30;
		SpeedSequenceName[6] = "1s = 30m";
		
		SpeedSequence[7] = 60*60;
		SpeedSequenceName[7] = "1s = 1h";
	}
	
	float[] SpeedSequence;
	string[] SpeedSequenceName;
	
	/// <summary>
	/// Reads only the root's direct children and ignores unknown names; a repeated element
	/// overwrites the earlier one, int.Parse throws on non-numeric granularity, and a mapping
	/// without "from" or "to" throws.
	/// </summary>
	void LoadBatchFile(string S)
	{
		XmlDocument XD = new XmlDocument();
		// With no resolver, external DTDs and entities are not fetched.
		XD.XmlResolver = null;
		XD.Load(S);
		
		ViewConfig VC = new ViewConfig();
		
		List<Mapping> ML = new List<Mapping>();
		
		foreach(XmlNode Node in XD.DocumentElement.ChildNodes)
		{
			if(Node.Name=="name") { VC.Name = Node.InnerText; }
			if(Node.Name=="file") { VC.Filename = System.IO.Path.GetFileNameWithoutExtension(Node.InnerText); }
			if(Node.Name=="granularity") { VC.Granularity = int.Parse(Node.InnerText); }
			if(Node.Name == "mapping")
			{
				string From = Node.Attributes["from"].InnerText;
				string To = Node.Attributes["to"].InnerText;
				
				Mapping Mp = new Mapping();
				Mp.FromTag = From;
				Mp.ToProperty = To;
				ML.Add(Mp);
			}			
		}	
		
		VC.DataMapping = ML.ToArray();
		
		Config = VC;
	}
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.R))
		{
			if(HistoryMode == HistoryRunMode.none) 
			{
				Escapable.AddEscapable(this,true);
				EnableHistoryMode();
			}
			else
			{
				DisableHistoryMode();
			}
		}	
		
		if(HistoryMode!=HistoryRunMode.none)
		{
			if(Input.GetKeyDown(KeyCode.E))
			{
				PlaySpeedUp();
			}
			if(Input.GetKeyDown(KeyCode.Q))
			{
				PlaySpeedDown();
			}			
			
			if(Input.GetKeyDown(KeyCode.P))
			{
				// Pausing saves the speed and label for restoring; if playback stopped at the end
				// of the recording, P restores the last saved speed, which is 0 if P was never
				// used.
				if(PlaySpeed!=0.0)
				{
					OldPlaySpeed = PlaySpeed;
					OldPlayDesc = SpeedDesc;
					PlaySpeed = 0.0f;
					SpeedDesc = "Paused";
				}
				else
				{
					PlaySpeed = OldPlaySpeed;
					SpeedDesc = OldPlayDesc;
				}
			}			
		}
		
		if(HistoryMode!=HistoryRunMode.none)
		{
			UpdateHistoryData();
		}
	}
	
	string OldPlayDesc;
	float OldPlaySpeed = 0.0f;
	
	void OnGUI()
	{
		if(HistoryMode!=HistoryRunMode.none)
		{
			if(!Bing)
			{
				GUI.skin = HistorySkin;
				
				if(HistoryMode==HistoryRunMode.normal)
				{
					GUI.Label(new Rect(UnityEngine.Screen.width-150,10,150,25),HistoryA.CurrentTime.ToString());
					GUI.Label(new Rect(UnityEngine.Screen.width-150,30,150,30),SpeedDesc);
				}
				else
				{
					GUI.Label(new Rect(UnityEngine.Screen.width-150,8,150,25),HistoryA.CurrentTime.ToString());
					GUI.Label(new Rect(UnityEngine.Screen.width-150,25,150,25),"vs "+HistoryB.CurrentTime.ToString());
					
					GUI.Label(new Rect(UnityEngine.Screen.width-150,40,150,25),SpeedDesc);
				}
				
	
				Rect slider = new Rect(10,10,UnityEngine.Screen.width-180,15);							
				
				GUI.Box(slider,"",GUI.skin.GetStyle("Timeline"));			
					
				// Input has a bottom-left origin and GUI a top-left one, hence the flipped y.
				if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
				{
					if(slider.Contains(new Vector2(Input.mousePosition.x , Screen.height - Input.mousePosition.y)))
					{
						// Example: screen width 1180 gives a slider 1000 wide; a click at x 510 is
						// 0.5, which in a 7200-second recording targets 3600 seconds.
						float Percent = (Input.mousePosition.x - 10) / (slider.width);
						TimeSpan Span = EndPoint.Subtract(StartPoint);
						float TotalSeconds = (float)Span.TotalSeconds;	
						
						if( Input.GetKey(KeyCode.LeftShift) || Input.GetMouseButtonDown(1))
						{
							// Moves only B to the clicked point: with Elapsed 600 and a click at
							// 3600 the offset becomes 3000.
							HistoryBOffset = TotalSeconds * Percent - Elapsed;
							
							if(HistoryMode ==  HistoryRunMode.normal)
							{
								HistoryMode = HistoryRunMode.differential;
							
								HPB = new TDHistoryProvider();
								HPB.Open(HPA.Address);
							
								HistoryB = new Historian.InterHistory(HPB);
								
								HistoryB.Granularity = HistoryA.Granularity;
								HistoryB.CurrentTime = HistoryB.CurrentTime.AddSeconds(Elapsed + HistoryBOffset);
								HistoryB.Begin();
								
								GetComponent<DisplayModeBase>().Differential = true;
								Escapable.AddEscapable(this,true);
							}
						}
						else
						{		
							if(HistoryMode == HistoryRunMode.differential)
							{
								// Seeking moves A but keeps B where it was: Elapsed 600 with
								// offset 3000 puts B at 3600; a click at 1200 gives offset 2400,
								// so B stays at 3600.
								float OldEl = Elapsed+HistoryBOffset;
								Elapsed = TotalSeconds * Percent;									
								HistoryBOffset = OldEl - Elapsed;	
							}
							else
							{
								Elapsed = TotalSeconds * Percent;									
							}							
							
						
							// A click on the timeline also resumes paused playback at normal
							// speed.
							if(PlaySpeed==0.0f)
							{
								PlaySpeed = 1.0f; SpeedDesc = "Normal Speed";
							}
						}
					}
				}
				
				
				
				//A Pointer
				TimeSpan Span2 = EndPoint.Subtract(StartPoint);
				float TotalSeconds2 = (float)Span2.TotalSeconds;				
				// Fraction of the range A has reached; adding 5 to the x places the 10-pixel
				// pointer's centre over the slider, which starts at 10.
				float cp = (float)HistoryA.CurrentTime.Subtract(StartPoint).TotalSeconds / TotalSeconds2;
				Rect PosD = new Rect( 5 + (UnityEngine.Screen.width-180) * cp,25,10,20);
				GUI.DrawTexture(PosD,TimelinePointerA);				
								
				if(HistoryMode == HistoryRunMode.differential)
				{			
					cp = (float)HistoryB.CurrentTime.Subtract(StartPoint).TotalSeconds /  TotalSeconds2;
					PosD = new Rect( 5 + (UnityEngine.Screen.width-180) * cp,25,10,20);
					GUI.DrawTexture(PosD,TimelinePointerB);
				}
				
				
			}
		}
		
		
		if(AnyButtons)
		{
			Bing = true;
		}
		else
		{
			Bing = false;
		}	
	}
	
	/// <summary>
	/// Without an exact match (the last entry, a paused 0 or an off-list value) the speed doubles:
	/// 3600 becomes 7200, labelled "7200x Normal", while 0 stays 0.
	/// </summary>
	void PlaySpeedUp()
	{
		for(int ai=0;ai<SpeedSequence.Length-1;ai++)
		{
			if(PlaySpeed == SpeedSequence[ai])
			{
				PlaySpeed = SpeedSequence[ai+1]; SpeedDesc = SpeedSequenceName[ai+1];	
				return;
			}
		}
		
		PlaySpeed *= 2.0f;
		SpeedDesc = PlaySpeed + "x Normal";
	}
	
	/// <summary>
	/// The loop starts at 1, so 0.5 halves to 0.25; stepping up from 0.25 doubles back to 0.5,
	/// which matches entry 0 again.
	/// </summary>
	void PlaySpeedDown()
	{
		for(int ai=1;ai<SpeedSequence.Length;ai++)
		{
			if(PlaySpeed == SpeedSequence[ai])
			{
				PlaySpeed = SpeedSequence[ai-1]; SpeedDesc = SpeedSequenceName[ai-1];	
				return;
			}
		}
		
		PlaySpeed /= 2.0f;
		SpeedDesc = PlaySpeed + "x Normal";	
	}
	
	void EnableHistoryMode()
	{
		// The simulator is turned off so only recorded values drive the scene.
		if(Simulator != null) { Simulator.gameObject.active = false; }
		
		TDHistoryProvider HP = new TDHistoryProvider();
		
		HP.Open(BaseDirectory + Config.Filename + ".txt");
		
		HistoryA = new Historian.InterHistory(HP);
		HistoryA.Granularity = Config.Granularity;
		
		
		HPA = HP;
		
		Elapsed = 0.0f;
		
		if(HistoryA.Begin())
		{
			
			// A second provider of the same type scans the whole file for the first and last
			// stamps without moving HPA; on an empty file StartPoint and EndPoint keep their
			// earlier values.
			HistoryProvider History = (HistoryProvider)Activator.CreateInstance(HPA.GetType());
			History.Open(HPA.Address);	
			HistoryRecord Record;
			Record = History.Next();
			if(Record!=null)
			{				
				StartPoint = Record.Stamp;			
				HistoryAStartPoint = StartPoint;
			}	
			
			while(Record!=null)
			{				
				EndPoint = Record.Stamp;	
				Record = History.Next();
			}
			
			History.Close();
									
			HistoryA.CurrentTime = StartPoint;			
			
			HistoryA.Update();
			
			UpdateHistoryData();	
		}
		
		Debug.Log("Recording Range: " + StartPoint + " - " + EndPoint);

		// The mode becomes normal even when Begin fails.
		HistoryMode = HistoryRunMode.normal;
	}
	
	void DisableHistoryMode()
	{
		if(HistoryMode == HistoryRunMode.differential)
		{
			DisableDifferentialMode();
		}
		
		HistoryMode = HistoryRunMode.none;
		
		if(Simulator != null) { Simulator.gameObject.active = true; }
	}
	
	void UpdateHistoryData()
	{		
		if(HistoryLink == null || HistoryLink.Count == 0)
		{
			if(HistoryLink == null) { HistoryLink = new Dictionary<string, int>(); }
			
			// A FromTag with no matching field is skipped, and the first field with that name
			// wins.
			foreach( Mapping Item in Config.DataMapping  )
			{
				for(int ai=0;ai<HPA.Fields.Length;ai++)
				{
					if(Item.FromTag == HPA.Fields[ai].Name)
					{
						HistoryLink.Add(Item.ToProperty,ai);
						break;
					}
				}
			}
		}		
		
		Elapsed += Time.deltaTime * PlaySpeed;
		
		// The position is set absolutely from start plus Elapsed each frame, so seeking only needs
		// to change Elapsed.
		HistoryA.CurrentTime = HistoryAStartPoint;
		HistoryA.CurrentTime = HistoryA.CurrentTime.AddSeconds(Elapsed);
		HistoryA.Update();
		
		// Past the end, playback pauses and no values are sent that frame.
		if(HistoryA.State == InterHistory.RecordingState.after)
		{
			if(PlaySpeed!=0.0f)
			{
				PlaySpeed = 0.0f; SpeedDesc = "Paused";
			}
			return;
		}
		
		if(HistoryMode == HistoryRunMode.normal)
		{				
			foreach(var Item in HistoryLink)
			{	
				InteractionSystem.SetValue(Item.Key,HistoryA.Record.Values[Item.Value].Value.ToString());
			}			
		}
		else if(HistoryMode == HistoryRunMode.differential)
		{
			HistoryB.CurrentTime = HistoryAStartPoint.AddSeconds(Elapsed + HistoryBOffset);
			HistoryB.Update();
			
			if(HistoryB.State == InterHistory.RecordingState.after)
			{
				if(PlaySpeed!=0.0f)
				{
					PlaySpeed = 0.0f; SpeedDesc = "Paused";
				}
				return;
			}			
			
			// Both histories read the same address, so one column index is valid for A and B.
			foreach(var Item in HistoryLink)
			{
					InteractionSystem.SetValue(Item.Key , 
												(HistoryA.Record.Values[Item.Value].Value - HistoryB.Record.Values[Item.Value].Value).ToString() );
			}						
			
		}		
	}		

	
	/// <summary>
	/// Drops B and its offset and returns to normal playback, leaving A at its current position.
	/// </summary>
	public void DisableDifferentialMode()
	{
		if(HistoryMode == HistoryRunMode.differential)
		{
			GetComponent<DisplayModeBase>().Differential = false;
			HistoryMode = HistoryRunMode.normal;	
			HistoryB = null;
			HistoryBOffset = 0.0f;
		}
	}

	/// <summary>
	/// The first Escape in differential mode only returns to normal playback; the next one leaves
	/// history mode and unregisters.
	/// </summary>
	public void Escaped()
	{		
		if(HistoryMode == HistoryRunMode.differential)
		{
			DisableDifferentialMode();
		}
		else
		{
			DisableHistoryMode();
			Escapable.RemoveEscapable(this);	
		}
	}
}
