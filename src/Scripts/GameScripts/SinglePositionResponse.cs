/*
 * Drives this object's position, rotation and scale from shared properties named in the inspector.
 * Start binds one late property for each non-empty name through InteractionSystem.DependLate,
 * passing this component as the listener. PropertyUpdated then reads those bindings and writes the
 * transform. Local picks local or world space for position and rotation, while scale is always
 * local. An axis whose binding is missing, not OK or empty keeps its current value.
 */
using UnityEngine;
using UnityEngine.UI;

public class SinglePositionResponse : MonoBehaviour,ISharedPropertyUser
{
    public string Property="";
    public string PosX = "";
    public string PosY = "";
    public string PosZ = "";
    public string RotX = "";
    public string RotY = "";
    public string RotZ = "";
    public string ScaleX = "";
    public string ScaleY = "";
    public string ScaleZ = "";
    /// <summary>
    /// Subtracted from the parsed X, Y and Z position values only; rotation and scale ignore them.
    /// </summary>
    public double xoffset = 0;
    public double yoffset = 0;
    public double zoffset = 0;

    /// <summary>
    /// These stay null when their name field is empty, which PropertyUpdated treats as leaving that
    /// axis alone.
    /// </summary>
    LatePropertyBinding PosXAmount;
    LatePropertyBinding PosYAmount;
    LatePropertyBinding PosZAmount;
    LatePropertyBinding RotXAmount;
    LatePropertyBinding RotYAmount;
    LatePropertyBinding RotZAmount;
    LatePropertyBinding ScaleXAmount;
    LatePropertyBinding ScaleYAmount;
    LatePropertyBinding ScaleZAmount;

    /// <summary>
    /// False writes world position and rotation; true writes localPosition and localRotation.
    /// </summary>
    public bool Local = false;

    /// <summary>
    /// Position, rotation and scale are handled as independent groups, so a NaN result in one group
    /// does not stop the others from being applied.
    /// </summary>
    public void PropertyUpdated()
    {
        if (Local == false)
        {
            // Starts from the current position so unbound axes are kept. The whole group is
            // skipped when no position axis is bound.
            if (PosXAmount != null || PosYAmount != null || PosZAmount != null)
            {
                Vector3 EP = gameObject.transform.position; ;
                
                if (PosXAmount != null && PosXAmount.OK && PosXAmount.Empty == false)
                {
                    // Position text goes through double.Parse, which throws on text that isn't a
                    // number, and then the offset is removed. For example, a value of 12.5 with
                    // xoffset 2 gives x = 10.5.
                    EP.x = (float)(double.Parse(PosXAmount.Prop.Value)-xoffset);
                }
                if (PosYAmount != null && PosYAmount.OK && PosYAmount.Empty == false)
                {
                    EP.y = (float)(double.Parse(PosYAmount.Prop.Value)-yoffset);
                }
                if (PosZAmount != null && PosZAmount.OK && PosZAmount.Empty == false)
                {
                    EP.z = (float)(double.Parse(PosZAmount.Prop.Value)-zoffset);
                }

                // If any component is NaN, the whole vector is dropped and the transform keeps its
                // previous position.
                if (!float.IsNaN(EP.x) && !float.IsNaN(EP.y) && !float.IsNaN(EP.z))
                    gameObject.transform.position = EP;
            }

            if (RotXAmount != null || RotYAmount != null || RotZAmount != null)
            {
                // Rotation values are Euler angles in degrees from AsFloat. Unbound axes keep the
                // current eulerAngles, which Unity reports in its own normalized range, before
                // Quaternion.Euler rebuilds the rotation.
                Vector3 EP = gameObject.transform.rotation.eulerAngles;
                if (RotXAmount != null && RotXAmount.OK && RotXAmount.Empty == false)
                {
                    EP.x = RotXAmount.Prop.AsFloat;
                }
                if (RotYAmount != null && RotYAmount.OK && RotYAmount.Empty == false)
                {
                    EP.y = RotYAmount.Prop.AsFloat;
                }
                if (RotZAmount != null && RotZAmount.OK && RotZAmount.Empty == false)
                {
                    EP.z = RotZAmount.Prop.AsFloat;
                }
                if (!float.IsNaN(EP.x) && !float.IsNaN(EP.y) && !float.IsNaN(EP.z))
                    gameObject.transform.rotation = Quaternion.Euler(EP);
            }

        }
        else
        {
            if (PosXAmount != null || PosYAmount != null || PosZAmount != null)
            {
                // Same steps as the world-space branch, applied to localPosition with the same
                // offsets.
                Vector3 EP = gameObject.transform.localPosition; ;

                if (PosXAmount != null && PosXAmount.OK && PosXAmount.Empty == false)
                {
                    EP.x =(float)(double.Parse(PosXAmount.Prop.Value) - xoffset);
                }
                if (PosYAmount != null && PosYAmount.OK && PosYAmount.Empty == false)
                {
                    EP.y = (float)(double.Parse(PosYAmount.Prop.Value) - yoffset);
                }

                if (PosZAmount != null && PosZAmount.OK && PosZAmount.Empty == false)
                {
                    EP.z = (float)(double.Parse(PosZAmount.Prop.Value) - zoffset);
                }

                if (!float.IsNaN(EP.x) && !float.IsNaN(EP.y) && !float.IsNaN(EP.z))
                    gameObject.transform.localPosition = EP;
            }

            if (RotXAmount != null || RotYAmount != null || RotZAmount != null)
            {
                // Same as the world rotation branch, applied to localRotation.
                Vector3 EP = gameObject.transform.localRotation.eulerAngles;
                if (RotXAmount != null && RotXAmount.OK && RotXAmount.Empty == false)
                {

                    EP.x = RotXAmount.Prop.AsFloat;
                }
                if (RotYAmount != null && RotYAmount.OK && RotYAmount.Empty == false)
                {
                    EP.y = RotYAmount.Prop.AsFloat;
                }
                if (RotZAmount != null && RotZAmount.OK && RotZAmount.Empty == false)
                {
                    EP.z = RotZAmount.Prop.AsFloat;
                }
                if (!float.IsNaN(EP.x) && !float.IsNaN(EP.y) && !float.IsNaN(EP.z))
                    gameObject.transform.localRotation = Quaternion.Euler(EP);
            }
           

        }
        
        // Scale runs after the Local choice, so it applies in both modes, with no offset and no
        // text parsing.
        if (ScaleXAmount != null || ScaleYAmount != null || ScaleZAmount != null)
        {
            Vector3 EP = gameObject.transform.localScale;
            if (ScaleXAmount != null && ScaleXAmount.OK && ScaleXAmount.Empty == false)
            {
                EP.x = ScaleXAmount.Prop.AsFloat;
            }
            if (ScaleYAmount != null && ScaleYAmount.OK && ScaleYAmount.Empty == false)
            {
                EP.y = ScaleYAmount.Prop.AsFloat;
            }
            if (ScaleZAmount != null && ScaleZAmount.OK && ScaleZAmount.Empty == false)
            {
                EP.z = ScaleZAmount.Prop.AsFloat;
            }

            if (!float.IsNaN(EP.x) && !float.IsNaN(EP.y) && !float.IsNaN(EP.z))
                gameObject.transform.localScale= EP;
        }

    }

    // Start is called before the first frame update
    void Start()
    {
      // Each binding is made once here, and PropertyUpdated only reads them, so names changed
      // after Start have no effect.
      if (PosX!="")
       PosXAmount = InteractionSystem.DependLate(this.gameObject, this,PosX,false);

       if (PosY!="")
       PosYAmount = InteractionSystem.DependLate(this.gameObject, this,PosY,false);
       
        if (PosZ != "")
      PosZAmount=InteractionSystem.DependLate(this.gameObject, this,PosZ,false);

        if (RotX != "")
        RotXAmount = InteractionSystem.DependLate(this.gameObject, this,RotX,false);

        if (RotY != "")
        RotYAmount = InteractionSystem.DependLate(this.gameObject, this,RotY,false);
      
        if (RotZ != "")
        RotZAmount = InteractionSystem.DependLate(this.gameObject, this,RotZ,false);
        
        if (ScaleX != "")
        ScaleXAmount = InteractionSystem.DependLate(this.gameObject, this,ScaleX,false);
        
        if (ScaleY != "")
        ScaleYAmount = InteractionSystem.DependLate(this.gameObject, this,ScaleY,false);

        if (ScaleZ!="")
        ScaleZAmount = InteractionSystem.DependLate(this.gameObject, this,ScaleZ,false);

    }
}
