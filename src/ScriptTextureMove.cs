/*
 * Script step that, when loop reads as active, finds the object named Target and attaches a
 * TextureMove component configured from the string fields, then calls Finished.
 */
using UnityEngine;


public class scripttexturemove : ScriptStep
{
	
	public string speed = "1";
	public string direction = "1,0";
	public string name = "_MainTex";
	public string loop = "true";
	public string Target = "";
	
	
	private GameObject theObject;

	public override void Begin()
	{


		Debug.Log("Adding Texture Move Component");
		// When loop is not active, no component is added, but the step still reaches Finished.
		if (ScriptStep.BoolActive(loop))
		{


			theObject = VEAssetHierarchy.Find(Target);

			if(theObject != null)
			{
				Debug.Log("Target Object Found " + theObject.name + " adding it");
				TextureMove texController = theObject.AddComponent<TextureMove>();

				texController.speed = float.Parse(speed);

				// direction needs at least two comma-separated numbers; for example "1,0" gives
				// x=1 and y=0, and any parts after the second are ignored.
				string[] sDir = direction.Split(',');
				texController.direction.x = float.Parse(sDir[0]);
				texController.direction.y = float.Parse(sDir[1]);

				texController.texname = name;

			}

		}

		Finished ();
	}	
}
