/*
 * Script step that adds a sub camera and finishes at once. Type 'World' creates a roaming sub
 * camera, optionally attached to a named asset and placed from text coordinates. Type 'Feed' adds
 * a security feed camera, and any other Type adds nothing.
 */
using UnityEngine;

public class scriptaddsubcamera : ScriptStep {
	public string Type = "World";
	public string FeedName = "";
	public string AttachTo = "";
	public string Name;
	public string Position;
	public string Rotation;
    public override void Begin()
    {
        base.Begin();

        if (Type == "World") {
            GameObject AttachToObject = null;
            GameObject NewSubCam = null;
            if (AttachTo != null)
            {
                AttachToObject = VEAssetHierarchy.Find(AttachTo, null);
                // A missing asset raises a minor alarm, but the step goes on with a null attach
                // target.
                if (AttachToObject == null)
                {
                    AlarmManager.AddError("12Unable to locate asset: " + AttachTo, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                }
            }
            if (Position != null || Rotation != null)
            {
                // Whichever of Position or Rotation is absent keeps the main camera's current
                // value.
                Vector3 FinalPosition = Camera.main.transform.position;
                Quaternion FinalRotation = Camera.main.transform.rotation;

                if (Position != null)
                {
                    string[] split = Position.Split(',');
                    // Expects 'x,y,z', for example '1,2.5,-3'. Fewer than three values or a bad
                    // number throws before Finished is reached.
                    FinalPosition = new Vector3(float.Parse(split[0]), float.Parse(split[1]), float.Parse(split[2]));
                }
                if (Rotation != null)
                {
                    string[] Split = Rotation.Split(',');
                    // Parsed the same way, as Euler angles in degrees.
                    FinalRotation = Quaternion.Euler(new Vector3(float.Parse(Split[0]), float.Parse(Split[1]), float.Parse(Split[2])));
                }

                NewSubCam = RoamingCameras.AddSubCamera(FinalPosition, FinalRotation, AttachToObject);
            }
            else
            {
                NewSubCam = RoamingCameras.AddSubCamera(AttachToObject);
            }
            if (Name != null && NewSubCam != null)
            {
                NewSubCam.name = Name;
            }
        }
        else if (Type == "Feed")
        {
            SubCameraUI.AddSecuritySubCamera(FeedName, Name);
        }
        Finished();
    }

}
