/*
 * Sets a named shader colour on this renderer's materials: OnColor when the bound property's value
 * is exactly "1", and OffColor for any other value.
 */
using UnityEngine;

public class ChangeColourResponse : MonoBehaviour,ISharedPropertyUser {
	public string Property;
	SharedProperty	Prop;
	public Color OffColor = new Color(1f,0f,0f,1f);
	public Color OnColor = new Color(0f,1f,0f,1f);
	public string ShaderColorName="_Tint";
	// Use this for initialization
	void Start () {
		Prop = InteractionSystem.Depend(gameObject,this,Property);
	}

	void SetColour(Color C)
	{
		for(int i=0;i<GetComponent<Renderer>().materials.Length;i++)
		{
			// Materials whose shader lacks the property are skipped.
			if(GetComponent<Renderer>().materials[i].HasProperty(ShaderColorName))
				GetComponent<Renderer>().materials[i].SetColor(ShaderColorName,C);
		}
	}

	public void PropertyUpdated()
	{
		if(Prop.Value == "1") 
		{
			SetColour(OnColor);
		}
		else
		{
			SetColour(OffColor);
		}
	}
}
