/*
 * Drives this object's local rotation from up to three shared properties, one for each Euler axis.
 * Start records the starting Euler angles and binds the properties. Update keeps retrying the
 * binding until every named property resolves. Each property change rebuilds the angle and applies
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class RotationBinding : MonoBehaviour, ISharedPropertyUser
{
    public string XAxisProperty = "";
	public bool InvertX = false;
    public string YAxisProperty = "";
    public bool InvertY = false;
    public string ZAxisProperty = "";
    public bool InvertZ = false;
	public bool AddInitial = false;
	public bool Absolute = false;

	private SharedProperty PX;
    private SharedProperty PY;
    private SharedProperty PZ;

    Vector3 Recorded=new Vector3(float.MaxValue,float.MaxValue, float.MaxValue);
    private Vector3 Initial=Vector3.zero;
    bool AllLoaded=false;

    private void Load()
    {
        if (XAxisProperty!="" && PX==null)
        PX = InteractionSystem.Depend(this.gameObject, this, XAxisProperty);

        if (YAxisProperty != "" && PY == null)
            PY = InteractionSystem.Depend(this.gameObject, this, YAxisProperty);
        
        if (ZAxisProperty != "" && PZ == null)
            PZ = InteractionSystem.Depend(this.gameObject, this, ZAxisProperty);
        
        if (PX != null || PY!=null || PZ!=null)
        {
            // Stays false until every non-empty property name has been resolved, so Update keeps
            // calling Load until then.
            AllLoaded = (XAxisProperty=="" || PX!=null) && (YAxisProperty=="" || PY!=null) && (ZAxisProperty=="" || PZ!=null);
            PropertyUpdated();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        Initial = this.transform.localRotation.eulerAngles;
        Load();
    }

    // Update is called once per frame
    void Update()
    {
        if (AllLoaded==false)
        {      
            Load();
        }
    }

    public void PropertyUpdated()
    {
        // Changes that arrive while the component is disabled are dropped, not queued.
        if (isActiveAndEnabled == false) return;

        if (PX != null || PY != null || PZ != null)
        {
            // Axes without a bound property keep their starting value: with Initial (10,0,5) and
            // only Y bound to 90, the angle becomes (10,90,5).
            Vector3 Angle = Initial;

			// A value of "^" on the X property zeroes all three axes and skips inversion.
			if (PX != null && PX.Value=="^")
			{
				Angle = Vector3.zero;
			}
			else
			{
            if (PX != null)
            {
                Angle.x = PX.AsFloat;
            }
            if (PY!=null)
            {
                Angle.y = PY.AsFloat;
            }
            if (PZ!=null)
            {
                Angle.z = PZ.AsFloat;
            }

            if (InvertX)
                Angle.x = -Angle.x;
            if (InvertY)
                Angle.y = -Angle.y;
            if (InvertZ)
                Angle.z = -Angle.z;
			}

            // If any axis is NaN, the current rotation is left as it is.
            if (float.IsNaN(Angle.x) || float.IsNaN(Angle.y) || float.IsNaN(Angle.z))
            {
                return;
            }
            
        
			try {
		  if (AddInitial)
			 {

				// The starting rotation is applied first, and Angle is then composed onto it in
				// that local frame.
				if (float.IsNaN(Angle.x)==false && float.IsNaN(Initial.x)==false)
							this.transform.localRotation = Quaternion.Euler(Initial)*Quaternion.Euler(Angle);
			 }
		  else
				this.transform.localRotation = Quaternion.Euler(Angle);
		  }
			catch
			{

			}
        }
    }
}
