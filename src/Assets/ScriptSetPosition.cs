/*
 * Moves a named asset, or the "Player" object when Target is "Camera", and can optionally orient
 * it, all in one step. Begin either attaches the object to AttachTo, copying that object's pose
 * and then using Position as a local offset, or sets its world position from Position. After that
 * it always applies LocalPosition as a translation, then turns the object toward FaceTowardsPoint
 * and then toward FaceTowardsObject. Missing assets are reported to the AlarmManager, and Finished
 * is called in every case.
 */
using UnityEngine;

public class scriptsetposition : ScriptStep
{
    public string Target;
    public string Position;
    /// <summary>
    /// Applied after positioning as a translation along the object's own axes; the default "0,0,0"
    /// leaves it where it is.
    /// </summary>
    public string LocalPosition = "0,0,0";
    public string AttachTo;
    public string FaceTowardsPoint;
    public string FaceTowardsObject;

    public override void Begin()
    {

        GameObject G = null;

        if (Target == "Camera")
        {
            G = VEAssetHierarchy.Find("Player");
        }
        else
        {
            G = VEAssetHierarchy.Find(Target);
        }


        if (G != null)
        {
            Debug.Log("Object found - " + G.name);
            if (AttachTo != null)
            {
                GameObject Atom = VEAssetHierarchy.Find(AttachTo);
                if (Atom != null)
                {
                    G.transform.position = Atom.transform.position;
                    G.transform.rotation = Atom.transform.rotation;
                    // Passing true keeps the world pose just copied, so the object starts exactly
                    // on Atom before any local Position is applied.
                    G.transform.SetParent(Atom.transform, true);

                    if (Position != null)
                        G.transform.localPosition = ScriptStepUtils.ParsePosition(Position);
                }

            }
            else if (Position != null)
            {
                Vector3 Pos = ScriptStepUtils.ParsePosition(Position);
                Debug.Log("Setting position - " + Pos);
                G.transform.position = Pos;
            }

            if (LocalPosition != null)
            {
                Vector3 P = ScriptStepUtils.ParsePosition(LocalPosition);
                G.transform.Translate(P);
            }


            if (FaceTowardsPoint != null)
            {
                Vector3 T2O = ScriptStepUtils.ParsePosition(FaceTowardsPoint) - G.transform.position;
                // A is horizontal and perpendicular to the view direction, and B = -(T2O × A) lies
                // in the vertical plane through it, so there is no roll. For example, T2O =
                // (0,0,1) gives A = (-1,0,0) and B = (0,1,0).
                Vector3 A = Vector3.Cross(T2O, Vector3.up);
                Vector3 B = -Vector3.Cross(T2O, A);
                G.transform.rotation = Quaternion.LookRotation(T2O, B);
            }

            // When both face options are set, this one runs last, so its rotation replaces the one
            // from FaceTowardsPoint.
            if (FaceTowardsObject != null)
            {
                GameObject FP = VEAssetHierarchy.Find(FaceTowardsObject);

                if (FP != null)
                {
                    Vector3 T2O = FP.transform.position - G.transform.position;
                    Vector3 A = Vector3.Cross(T2O, Vector3.up);
                    Vector3 B = -Vector3.Cross(T2O, A);
                    G.transform.rotation = Quaternion.LookRotation(T2O, B);
                }
                else
                {
                    AlarmManager.AddError("Unable to locate asset: " + FaceTowardsObject, Color.red);
                }
            }


        }
        else
        {
            Debug.Log("Error: No object with the name: " + Target + " - could be found in the scene.");
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red);
        }

        Finished();
    }
}
