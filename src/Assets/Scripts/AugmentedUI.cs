using UnityEngine;
using System;

public class AugmentedUI:MonoBehaviour{

	public PlayListItem[] Playlist;
	public MapUI Previous;
	AlarmManager Alms;
	int CurrentAlarm = -1;
	float AlarmTime = 4.0f;
	float AlarmTransition = -1.0f;
	[System.Serializable]
	public class PlayListItem{
		public enum PlayListItemType {Script,Movie,WebLink}
		public PlayListItemType ItemType;
		public string Name;
		public string File;
		public string Folder;
	}
	[System.Serializable]
	public class AlarmIcons{
		public Texture Image;
		public string Name;
	}
	
	// Use this for initialization
	void Start(){
		if(Previous==null){
			Previous=gameObject.GetComponent<MapUI>();
		}

		Alms=DataCore.GetCore().GetComponent<AlarmManager>();
	}
	public GUISkin Skin;
	public GUISkin MappingSkin;

	float PullDown=-1.0f;
	int PullDownItem=-1;
	int NextPullDownItem=-1;
	bool Opening=true;
	Rect Blockout;
	float ChoicePoint=-1.0f;
	Vector2 AlarmScrollbar=Vector2.zero;
	AlarmDetail ChosenAlarm;

	private void DrawAlarmIcons(float x, float y, float w, float h, Texture[] Icons){
		//Draw first icon to set size, then layer up further icons at fixed resolution
		//Generally we will have only one icon to draw, but the system is designed to support more.
		if(Icons==null || Icons.Length==0){
			return;
		}
		GUI.DrawTexture(new Rect(x,y,w,h),Icons[0]);
		for(int a=1;a<Icons.Length;a++){
			GUI.DrawTexture(new Rect(x+10,y+10,15,15),Icons[a]);
		}
	}
	
	DisplayModeBase DMB;
	
	void OnGUI()
	{
		//We put a movement skin for lots of buttons
		GUI.skin=Skin;
		//We need to calc where we draw stop.
		float StopY=0.0f;
		//General Metrics
		float UIX=10.0f;
		//We need to determine width of the whole bar - this depends upon whether the map system exists.
		if(Previous!=null){
			UIX=Previous.Width+10.0f;
		}
		
		//Scale the basic axis.
		ScaleDetails scale=UIScaling.Scale(UIX, 0.0f);
		//Calculate the width - this should block out things behind this UI.
		float Width=scale.ScreenWidth-scale.Offset(UIX+30);
		//Calculate how big the pull down menu will be.
		float PullDownHeight=0.0f;
		if(PullDown!=-1.0f){
			if(PullDownItem==1){
				PullDownHeight=30*Alms.CurrentAlarms.Count+20;
				if(PullDownHeight>200){
					PullDownHeight=200;
				}
			}
			
			if(PullDownItem==2){
				PullDownHeight=35*Playlist.Length+20;
			}
			
			if(PullDownItem==3){
				if(DMB==null){
					DMB=DataCore.GetCore().GetComponent<DisplayModeBase>();
				}
				PullDownHeight=(DMB.DisplayModes.Length+1)*28+20;
			}
		}
		
		if(PullDown!=-1.0f){
			StopY=PullDownHeight;
		}
		Blockout= new Rect(UIX,Screen.height-(PullDownHeight+25),Width,PullDownHeight+25);
		
		
		GUI.color=new Color(1.0f,1.0f,1.0f,0.8f);
		Texture[] Icons=null;
		
		if(PullDown>0.0f){
			float PHeight=PullDownHeight;
			float diff=Time.time-PullDown;
			if(diff>1.0){
				
				if(Opening){
					//this should be completely open
					//notifies caller to enter the close  cycle
					PullDown=-2;
					NextPullDownItem=-1;
				}
				else{
					PullDown=-1;
					//this should have closed
					PHeight=0;
					if(NextPullDownItem!=-1){
						Opening=true;
						//NextPullDown is filled, so notifies caller to repeatedly do the above.
						PullDown=Time.time;
						PullDownItem=NextPullDownItem;
						NextPullDownItem=-1;
					}
				}
			}
			else{
				PHeight=Mathf.SmoothStep(0,PullDownHeight,diff);
			}
			if(Opening){
				float oldY=-PullDownHeight+PHeight;
				GUI.matrix*=Matrix4x4.TRS(new Vector3(0.0f,oldY,0.0f),Quaternion.identity,new Vector3(1.0f,1.0f,1.0f));
				Blockout.x+=oldY;
			}
			else{
				float oldY=-PHeight;
				GUI.matrix*=Matrix4x4.TRS(new Vector3(0.0f,oldY,0.0f),Quaternion.identity,new Vector3(1.0f,1.0f,1.0f));
				Blockout.x+=oldY;
			}
			Icons=null;
			StopY=PullDownHeight;
		}
		GUI.color=new Color(1.0f,1.0f,1.0f,1.0f);
		GUI.Box(new Rect(UIX,0.0f+StopY,Width,25),"",GUI.skin.button);
		GUI.color=new Color(1.0f,1.0f,1.0f,0.8f);
		string MainText="No Active Alarms";
		
		//CurrentAlarm is the slot in the above box we want to show.
		//If alarm ==-1 the box is empty
		//otherwise it iterates over the current alarms every 5 seconds.
		
		if(Alms.CurrentAlarms.Count > 0){
			//Manage the dashboard display and cycling through the various alarms.
			if(CurrentAlarm<Alms.CurrentAlarms.Count && CurrentAlarm==-1 && AlarmTransition==-1.0f){
				CurrentAlarm=-1;
				AlarmTransition=Time.time;
				AlarmTime=-1.0f;
			}
			if(CurrentAlarm>=Alms.CurrentAlarms.Count){
				//If the alarm has been deleted....
				CurrentAlarm=0;
			}
			if(CurrentAlarm>=0){
				if(Alms.CurrentAlarms[CurrentAlarm].State!=AlarmDetail.AlarmState.Alarm){
					CurrentAlarm=0;
				}
				
				if(CurrentAlarm==0 && Alms.CurrentAlarms[CurrentAlarm].State!=AlarmDetail.AlarmState.Alarm){
					CurrentAlarm=-1;
				}
			}
		}
		if(Alms.AlarmListChanged){
			CurrentAlarm=0;
			AlarmTransition=-1.0f;
		}
		
		if(CurrentAlarm>=0 && Alms.CurrentAlarms.Count>0){
			MainText=Alms.CurrentAlarms[CurrentAlarm].Name;
			Icons=Alms.GetIcon(Alms.CurrentAlarms[CurrentAlarm]);
		}
		if(MainText!="No Active Alarms" && GUI.Button(new Rect(UIX+10,0.0f+StopY,200,25),"")){
			//Until we need the button to do more than show/hide the alarms list it ok to keep this logic in here.
			if(PullDown!=-1){
				//If something is already open - we want to test if we're the same type of pulldown
				Opening=false;
				if(PullDownItem!=1){
					//different pull down...
					NextPullDownItem=1;
				}
				else{
					//same pull down - so close it!
					NextPullDownItem=-1;
				}
			}
			else{
				//Nothing is open, so we can just open it.
				Opening=true;
				PullDownItem=1;
			}
			PullDown=Time.time;
		}
		//Show alarm blocks every 5 or so seconds.
		if(AlarmTransition!=-1.0f){
			float timediff=Time.time-AlarmTransition;
			if(timediff>0.5f){
				
				if(AlarmTime==-1.0f){
					AlarmTime=Time.time+4.5f;
					CurrentAlarm++;
					if(CurrentAlarm>=Alms.CurrentAlarms.Count){
						CurrentAlarm=0;
					}
					if(Alms.CurrentAlarms.Count>0){
						if(Alms.CurrentAlarms[CurrentAlarm].State!=AlarmDetail.AlarmState.Alarm){
							CurrentAlarm=0;
						}
					}
				}
				float alpha=(timediff-0.5f)*2.0f;
				GUI.color=new Color(1.0f,1.0f,1.0f,alpha);
			}
			else{
				float alpha=1.0f-(timediff*2.0f);
				GUI.color=new Color(1.0f,1.0f,1.0f,alpha);
			}
			if(timediff>1.0f){
				AlarmTransition=-1.0f;
			}
		}
		if(AlarmTime!=-1.0f && AlarmTime-Time.time<0.0f){
			AlarmTransition=Time.time;
			AlarmTime=-1.0f;
		}
		GUI.Label(new Rect(UIX+40,0.0f+StopY,200,25),MainText);
		
		if(Icons!=null){
			DrawAlarmIcons(UIX+10,0.0f+StopY,25,25,Icons);
		}
		
		GUI.color=new Color(1.0f,1.0f,1.0f,1.0f);
		
		//Handle The clicks....
		
		if(GUI.Button(new Rect(UIX+(Width-30),StopY,25,25),"",GUI.skin.GetStyle("Alarms"))){
			//Same as above - until we need to do more.
			if(PullDown!=-1){
				Opening=false;
				if(PullDownItem!=1){
					NextPullDownItem=1;
				}
				else{
					NextPullDownItem=-1;
				}
			}
			else{
				Opening=true;
				PullDownItem=1;
			}
			PullDown=Time.time;
		}
		if(GUI.Button(new Rect(UIX+(Width-55),StopY,25,25),"",GUI.skin.GetStyle("Movies"))){
			//Same again until we do something else.
			if(PullDown!=-1){
				Opening=false;
				if(PullDownItem!=2){
					NextPullDownItem=2;
				}
				else{
					NextPullDownItem=-1;
				}
			}
			else{
				Opening=true;
				PullDownItem=2;
			}
			PullDown=Time.time;
		}
		if(GUI.Button(new Rect(UIX+(Width-80),StopY,25,25),"",GUI.skin.GetStyle("ViewModes"))){
			//Same again until we do something else.
			if(PullDown!=-1){
				//If something is already open - we want to test if we're the same type of pulldown
				Opening=false;
				if(PullDownItem!=3){
					//different pull down...
					NextPullDownItem=3;
				}
				else{
					//same pull down - so close it!
					NextPullDownItem=-1;
				}
			}
			else{
				//Nothing is open, so we can just open it.
				Opening=true;
				PullDownItem=3;
			}
			PullDown=Time.time;
		}
		
		//Draw Pull Downs
		if(PullDown!=-1){
			if(PullDownItem==1){
				GUI.Box(new Rect(UIX,0.0f,Width,PullDownHeight),"");
				float ScrollHeight=(float)Alms.CurrentAlarms.Count*30+20;
				float TempXBackup=UIX;
				if(ScrollHeight>PullDownHeight){
					AlarmScrollbar=GUI.BeginScrollView(new Rect(UIX,0.0f,Width,PullDownHeight),AlarmScrollbar,
					                                   new Rect(0.0f,0.0f,Width,ScrollHeight));
					UIX=0.0f;
				}
				float ListY=10.0f;
				foreach(AlarmDetail Alm in Alms.CurrentAlarms){
					Icons=Alms.GetIcon(Alm);
					if(GUI.Button(new Rect(UIX+40,ListY,Width-50.0f,25),Alm.Name)){
						//This may need to call more than a simple teleport system at some stage - but that is the most
						//likly option for right now.
						if(Alm.Origin!=null){
							ChosenAlarm=Alm;
							ChoicePoint=ListY;
						}
					}
					if(Icons!=null){
						DrawAlarmIcons(UIX+10,ListY,25,25,Icons);
					}
					ListY+=30.0f;
				}
				
				if(ScrollHeight>PullDownHeight){
					GUI.EndScrollView();
				}
				UIX=TempXBackup;
			}
			
			if(PullDownItem==2){
				
				GUI.Box(new Rect(UIX,0.0f,Width,PullDownHeight),"");
				float ListY=10.0f;
				//For generic movie files
				for(int a=0;a<Playlist.Length;a++){
					if(GUI.Button(new Rect(UIX+10,ListY,Width-20,25),Playlist[a].Name)){
						if(Playlist[a].ItemType==AugmentedUI.PlayListItem.PlayListItemType.WebLink){
							Application.OpenURL(Playlist[a].File);
						}
						if(Playlist[a].ItemType==PlayListItem.PlayListItemType.Script){
							ScriptSystem2.RunFile(gameObject,Playlist[a].File);
							PullDown=Time.time;
							NextPullDownItem=-1;
							Opening=false;
						}
					}
					ListY+=35.0f;
				}
			}
			if(PullDownItem==3){
				GUI.Box(new Rect(UIX,0.0f,Width,PullDownHeight),"");
				float ListY=10.0f;
				if(DMB==null){
					DMB=DataCore.GetCore().GetComponent<DisplayModeBase>();
				}
				//Show all the modes (none at the start)
				if(GUI.Button(new Rect(UIX+10,ListY,100,25),"None")){
					if(DMB.ModeName!="" && DMB.ModeName!="None"){
						DMB.ModeName="";
					}
				}
				ListY+=28.0f;
				foreach(DisplayModeInfo Mode in DMB.DisplayModes){
					if(GUI.Button(new Rect(UIX+10,ListY,100,25),Mode.Name)){
						DMB.ModeName=Mode.Name;
					}
					ListY+=28.0f;
				}
				//Now Regions.
				if(DMB.ModeName!=null && DMB.ModeName!=""){
					ListY=10;
					for(int a=0;a<DMB.Regions.Count;a++){
						DisplayModeBase.RegionInfo Region=DMB.Regions[a];
						if(Region.Region.enabled){
							if(GUI.Button(new Rect(UIX+120,ListY,Width-130.0f,25),DMB.Regions[a].Region.Name)){
								DMB.Activate(DMB.Regions[a].Region.gameObject,false);
								Region.Region.enabled=false;
							}	
						}
						else{
							if(GUI.Button(new Rect(UIX+120,ListY,Width-130.0f,25),DMB.Regions[a].Region.Name)){
								DMB.Activate(DMB.Regions[a].Region.gameObject,true);
								Region.Region.enabled=true;
							}
						}
						ListY+=28.0f;	
					}
				}
			}
		}
		if(ControlSystem.GetActiveControlMethod().GetType().Name=="CameraAndMovement"){
			if(ChoicePoint!=-1.0f){
				//Code for choice when teleporting
				float XPos=UIX+20.0f;
				GUI.skin=MappingSkin;
				GUIStyle Style=GUI.skin.GetStyle("ChoiceButton");
				
				//Line follow
				if(GUI.Button(new Rect(XPos,ChoicePoint,50,50),"",Style)){
					PlayerGuidance PG=DataCore.GetCore().GetComponent<PlayerGuidance>();
					PG.Destinations=new Transform[1];
					PG.Destinations[0]=ChosenAlarm.Origin.transform;
					if(PG.Escape(PlayerGuidance.NavMethod.LineFollow)){
						ChoicePoint=-1.0f;
						Opening=false;
						NextPullDownItem=-1;
						PullDown=Time.time;
					}
				}
				//Guide arrow
				GUI.Label(new Rect(XPos,ChoicePoint,50,50),"",GUI.skin.GetStyle("GuideButton"));
				//Walk
				if(GUI.Button(new Rect(XPos+50,ChoicePoint,50,50),"",Style)){
					PlayerGuidance PG=DataCore.GetCore().GetComponent<PlayerGuidance>();
					PG.Destinations=new Transform[1];
					PG.Destinations[0]=ChosenAlarm.Origin.transform;
					if(PG.Escape(PlayerGuidance.NavMethod.Walk)){
						ChoicePoint=-1.0f;
						Opening=false;
						NextPullDownItem=-1;
						PullDown=Time.time;
					}
				}
				//Guide Arrow 2
				GUI.Label(new Rect(XPos+50,ChoicePoint,50,50),"",GUI.skin.GetStyle("WalkButton"));
				//Teleport
				if(GUI.Button(new Rect(XPos+100,ChoicePoint,65,50),"",Style)){
					PlayerGuidance PG=DataCore.GetCore().GetComponent<PlayerGuidance>();
					PG.Destinations=new Transform[1];
					PG.Destinations[0]=ChosenAlarm.Origin.transform;
					if(PG.Escape(PlayerGuidance.NavMethod.Teleport)){
						ChoicePoint=-1.0f;
						Opening=false;
						NextPullDownItem=-1;
						PullDown=Time.time;
					}
				}
				GUI.Label(new Rect(XPos+100,ChoicePoint,50,50),"",GUI.skin.GetStyle("TeleportButton"));
				//Select
				if(GUI.Button(new Rect(XPos+150,ChoicePoint,50,50),"",Style)){
					IndustrialUI IUI=Camera.main.GetComponent<IndustrialUI>();
					IUI.InteractWith(ChosenAlarm.Origin);
					ChoicePoint=-1.0f;
					Opening=false;
					NextPullDownItem=-1;
					PullDown=Time.time;
				}
				GUI.Label(new Rect(XPos+150,ChoicePoint,50,50),"",GUI.skin.GetStyle("SelectButton"));
				
			}
		}
		else{
			if(ChoicePoint!=-1.0f){
				//Code for choice when teleporting
				OrbitalUI OUI=Camera.main.gameObject.GetComponent<OrbitalUI>();
				
				if(ChosenAlarm.Origin!=null){
					Identity ID=ChosenAlarm.Origin.GetComponent<Identity>();
					Vector3 ViewOffset=new Vector3(1.0f,0.0f,1.0f);
					if(ID!=null && ID.ViewOffset!=Vector3.zero){
						ViewOffset=ID.ViewOffset;
					}
					
					OUI.TransitioningCamera.Camera2.transform.parent.position=ChosenAlarm.Origin.transform.position+ViewOffset;
					OUI.TransitioningCamera.Camera2.transform.parent.rotation=Quaternion.LookRotation(-ViewOffset);
					OUI.TransitioningCamera.Toggle();
					ChoicePoint=-1.0f;
					Opening=false;
					NextPullDownItem=-1;
					PullDown=Time.time;
				}
			}
		}
	}
	
	void LateUpdate(){
		//This does AFTER scripting! So removes slightly delayed scripts.
		ControlSystem.BlockoutRect(Blockout);
	}
}
