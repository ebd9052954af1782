/*
 * Downloads a mesh and an optional texture named by script arguments and turns them into a
 * coloured, placed GameObject. Begin asks the parent script for the external resources. OnUpdate
 * then polls them each frame. Once every requested download has succeeded, it parses the mesh by
 * file extension, builds a material, attaches or positions the object, names it and calls
 * Finished. A failed download of either resource raises an alarm and finishes the step instead.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

using static ScriptSystem2;

public class scriptaddmesh : ScriptStep
{
	public string File;
	/// <summary>
	/// Read as "x,y,z" with float.Parse; it is a world position when AttachTo is absent, and a
	/// local offset from the parent when AttachTo is found.
	/// </summary>
	public string Position = "0,0,0";
	public string Name;
	public string Texture; 
	public string Color;
	public string AttachTo;
	public string Transparent = "false";

	private ScriptResource SR;
	private ScriptResource TextureResource;
	private GameObject theObject;
	
	public override void Begin()
	{
		// The texture is only requested when File is present; without File the step ends here and
		// no download is started.
		if(File != null)
		{
			SR = Parent.GetExternalResource(File);
			
			if(Texture != null)
				TextureResource = Parent.GetExternalResource(Texture);
		}
		else
		{
			Debug.Log("Error no file argument in script");
			Finished();
		}
	}
	
	public override void Cleanup ()
	{
		base.Cleanup();
		
	}
	public override void OnUpdate ()
	{
		// Nothing happens here until the mesh and, when Texture is set, the texture have both
		// downloaded; each earlier frame just falls through to the failure check.
		if(SR.State == ScriptResource.DownloadState.success && (Texture == null || TextureResource.State == ScriptResource.DownloadState.success))
		{
			// The last dot-separated part of the lowercased path picks the loader, so
			// "Models/Tank.FBX" gives "fbx"; any other extension leaves theObject null and reaches
			// the error below.
			string[] allparts = File.ToLower().Split('.');
			switch(allparts[allparts.Length-1])
			{
			case "fbx":
				try
				{
					MemoryStream ms = new MemoryStream(SR.Content.bytes);
					theObject = FBXCreator.CreateFromBinary(ms);
				}
				catch (Exception e) 
				{
					Debug.LogError("Unable to load 3D model due to exception - " + e.Message + " / " + e.StackTrace);
					AlarmManager.AddError("Unable to load 3D model due to exception - " + e.Message,UnityEngine.Color.red,true,AlarmDetail.AlarmPriority.ErrorMinor);
				}
				break;
			case "obj":
				try
				{
					theObject = OBJCreator.CreateFromText(SR.Content.text,"AssetInfo");
				}
				catch (Exception e) 
				{
					Debug.LogError("Unable to load 3D model due to exception - " + e.Message + " / " + e.StackTrace);
					AlarmManager.AddError("Unable to load 3D model due to exception - " + e.Message,UnityEngine.Color.red,true,AlarmDetail.AlarmPriority.ErrorMinor);
				}
				break;
			}
			
			if(theObject == null)
			{
				Debug.Log("Error: Unable to create mesh from " + File);
				Finished();
				return;
			}

			if(theObject.GetComponent<MeshRenderer>() == null)
				theObject.AddComponent<MeshRenderer> ();
	
			string sShader = "Standard";
			if (BoolActive (Transparent))
				sShader = "Particles/Alpha Blended";

			Material meshMaterial = new Material (Shader.Find (sShader));
			
			if(Texture != null)
			{
				Texture2D Text = new Texture2D(TextureResource.Content.texture.width,TextureResource.Content.texture.height);
				TextureResource.Content.LoadImageIntoTexture(Text);
				meshMaterial.SetTexture("_MainTex",Text);
			}
			
			
			
			if(Color != null)
			{
				float f = 1;
				
				float r=f,g=f,b=f,a=1;
				
				// Fewer than three parts leaves the colour white; "1,0,0" gives opaque red and
				// "0,0,1,0.5" half-transparent blue.
				string[] sColor = Color.Split(',');
				
				
				if(sColor.Length > 2)
				{	
					r = float.Parse(sColor[0]);
					g = float.Parse(sColor[1]);
					b = float.Parse(sColor[2]);
					if(sColor.Length > 3)
						a = float.Parse(sColor[3]);
				}
				
				meshMaterial.SetColor("_Color",new UnityEngine.Color(r,g,b,a));
				
				///Material Color.
			}
			
			theObject.GetComponent<MeshRenderer>().material  = meshMaterial;


			theObject.AddComponent<ScriptedObject>();

			Vector3 vPosition = Vector3.zero;
			if(AttachTo != null)
			{
				GameObject ParentObj = VEAssetHierarchy.Find(AttachTo);
				// If the parent asset is missing, an alarm is raised and the Position string is
				// not applied.
				if(ParentObj == null) {
					AlarmManager.AddError("10Unable to locate asset: "+ AttachTo,UnityEngine.Color.red,true,AlarmDetail.AlarmPriority.ErrorMinor);
				}
				else {
					// Moving to the parent's world position before parenting starts the object at
					// the parent's origin; the localPosition below then offsets it from there.
					theObject.transform.position = ParentObj.transform.position;
					theObject.transform.parent = ParentObj.transform;
					
					
					if(Position != null)
					{
						string[] sCoords = Position.Split(',');
						
						theObject.transform.localPosition = new Vector3(float.Parse(sCoords[0]),float.Parse(sCoords[1]),float.Parse(sCoords[2]));
					}
				}
			}
			else if(Position != null)
			{
				
				string[] sCoords = Position.Split(',');
				
				vPosition = new Vector3(float.Parse(sCoords[0]),float.Parse(sCoords[1]),float.Parse(sCoords[2]));
				
				
				theObject.transform.position = vPosition;
			}
			
			theObject.AddComponent<MeshRenderer>();
			theObject.AddComponent<MeshFilter>();
			
			if(Name != null)
			{
				theObject.name = Name;
			}

			if(TrixBehaviour.Instance != null)
			{
				TrixBehaviour.Instance.ArmsAway();
				TrixBehaviour.Instance.PointRightAngled(theObject, 30, 50);
				TrixBehaviour.Instance.PointLaserAt(theObject);
				TrixBehaviour.Instance.LookAtCam();
			}

			Finished();
		}

		// Checked every frame, even right after success, so a failure of either download ends the
		// step with an alarm.
		if(SR.State == ScriptResource.DownloadState.failed || (Texture != null && TextureResource.State == ScriptResource.DownloadState.failed))
		{
			Debug.Log("Error: Problems loading mesh or texture " + File + " "+ Texture);
			AlarmManager.AddError("Error: Problems loading mesh or texture " + File + " "+ Texture,UnityEngine.Color.red,true,AlarmDetail.AlarmPriority.ErrorMinor);
			Finished();
		}
	}
}
