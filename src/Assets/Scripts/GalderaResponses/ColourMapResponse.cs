/*
 * Tints the object by mapping a property's float value to a colour, either through a display
 * mode's lookup table or by sampling its scale image across a value range. SetProperty binds the
 * property and adds a disabled TintResponse, which PropertyUpdated recolours and reapplies.
 */
using UnityEngine;

public class ColourMapResponse : MonoBehaviour, ISharedPropertyUser
{
	public string Property = "";

	private ColourLookupTable CLT;
	private bool Discrete=true;
	private float AMin;
	private float AMax = 100;
	private DisplayModeInfo ActiveMode;
		
	private LatePropertyBinding Prop;
	private TintResponse TR;

	private void Start()
	{
		if(Property != "") SetProperty(Property);
	}

	public void SetProperty(string nm)
	{
		Property = nm;
		Prop = InteractionSystem.DependLate(gameObject,this,Property,false);

		string S = nm;
		string[] Bits = S.Split('.');
		// Only the text after the last '.' is matched against display mode names, so "x.y.z"
		// matches a mode named "z".
		S = Bits[Bits.Length-1];

		foreach(DisplayModeInfo d in DisplayModeBase.Instance.DisplayModes)
		{
			if(d.Name == S)
			{
				if(d.ColourLookup != null) 
				{
					CLT = d.ColourLookup;
				}
				else
				{
					Discrete = false;
					AMin = d.DefaultRange.x;
					AMax = d.DefaultRange.y;
					ActiveMode = d;
				}
			}
		}

		TR = gameObject.AddComponent<TintResponse>();
		TR.FlashRate = 0;
		TR.ColourA = Color.white;
		TR.Priority = 1;
		TR.enabled = false;
	}
	private void OnDestroy()
	{
		if(TR != null) Destroy(TR);
	}

	public void PropertyUpdated()
	{
		float v = Prop.Prop.AsFloat;
		Color C = Color.grey;
		if(Discrete)
		{
			// If no mode matched, CLT stays null, the exception is swallowed and the colour stays
			// grey.
			try
			{
				C = CLT.Get((int)v);
			}
			catch
			{
			}
		}
		else
		{
			// With a range of 0..100 and v=25, V is 0.25, which samples a quarter of the way
			// across row 1.
			float V = (v-AMin)/(AMax-AMin);
			if(V < 0f) V = 0;
			if(V > 1f) V = 1f;
			C = ActiveMode.ScaleImage.GetPixel((int)(V*ActiveMode.ScaleImage.width),1);
		}

		TR.ColourA = C;
		TR.enabled = true;
		TR.Reapply();
	}
}
