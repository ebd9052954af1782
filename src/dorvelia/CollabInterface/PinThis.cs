using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using SuperSocket.ClientEngine;
using WebSocket4Net;

public class PinThis : MonoBehaviour {

	public string Code = "";
	public string PropertyName = "";
	public string Format = "";
	public string ARDIID = "";

	public void PinProperty()
	{
        PinList.AddPin(PropertyName, Code, Format, ARDIID);
	}
	public void UnpinProperty()
	{
        PinList.RemovePin(Code);
	}
}
