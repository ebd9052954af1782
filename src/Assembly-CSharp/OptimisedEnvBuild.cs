/*
 * Fetches the 3D model for one pending object and puts it in the scene in place of that object's
 * temporary placeholder, then reuses it for other pending objects with the same model ID. The
 * coroutine first looks for a local cached copy. If none is found, it asks the server, passing a
 * hash of any matching local file. It then picks a loader from the content type: text goes to
 * LoadObject, octet-stream to LoadObjectBinary, and anything else is read as an asset bundle. Each
 * download is written back to the cache folder and recorded in CachedModels. The coroutine shares
 * Running, Loading, CachedModels, Created, ObjectsPresent and RS with the rest of the class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using xml = System.Xml;

public partial class OptimisedEnvBuild : MonoBehaviour {
	[Serializable]
	public class ImageLookup {
		public string Lookup;
		public Texture2D Image;
	}

	private partial class BindingInstructions : IComparable<BindingInstructions> {
		/// <summary>
		/// Orders first by AssetID, then by SubComponent length with shorter first, then by
		/// BoundTo, so instructions for one asset sort together.
		/// </summary>
		public int CompareTo(BindingInstructions other) {
			int res = AssetID.CompareTo(other.AssetID);
			if (res != 0) return res; 
			res = SubComponent.Length.CompareTo(other.SubComponent.Length);
			if (res != 0) return res; 
			res = BoundTo.CompareTo(other.BoundTo);
			return res;
		}
	}

	private class ChildObjectInfo {
		public GameObject G;
		public Vector3 Pos;
		public Quaternion Rot;
		public Vector3 Scale;
		public int Parent;
	}

	private class BehaviourDetails {
		public Dictionary<string, string> Properties = new Dictionary<string, string>();
		public string Name;
		public int TargetAsset;
		public xml.XmlNodeList ChildNodes;
	}

	private class PropertyInfo {
		public int ID;
		public string Name;
		public string TypeName;
	}
	private class RelInfo {
		public int from;
		public int to;
		public int type;
	}
	private class TextureDetail {
		public GameObject Ob;
		public Color Colour;
		public int SkinID;
	}

	private class BURel {
		public GameObject Obj;
		public string Name = "";
		public bool Upstream;
	}

	private class UpdateQueueItem {
		public int AssetID;
		public GameObject Asset;

		public UpdateQueueItem(int aid, GameObject Obj) {
			AssetID = aid;
			Asset = Obj;
		}
	}
	
	private class LoadingIcon {
		public TextureHub.Request Req;
		public DisplayModeInfo DMI;
		public int Index;
		
		public LoadingIcon(ref DisplayModeInfo D, int i, ref TextureHub.Request R) {
			Req = R;
			Index = i;
			DMI = D;
		}
	}

	/// <summary>
	/// para[0] must be an ObjectDetail whose Temporary placeholder still exists, because its
	/// transform and children are moved onto the loaded model.
	/// </summary>
	IEnumerator RequestObjectModel(object[] para) {
		Running.Add("RequestObjectModel");
		ObjectDetail Detail = (ObjectDetail)para[0];
		int ModelID = Detail.ModelID;
		string ModelName = Detail.ModelID.ToString();
		xml.XmlNode Data = Detail.Data;
		Loading = true;

		string ContentType = "";
		string URL = ServerName + "/api/getobjmodel?id=" + ModelName + "&ver=" + Application.unityVersion;
		string CachePath = "";
		bool FromCache = false;
		string Sep = Path.DirectorySeparatorChar.ToString();

		// With no cache folder, a tick-count timestamp gives each request a distinct URL and
		// nothing is written to disk.
		if (CacheFolder == "") {
			Debug.LogWarning("No Cache Present - Requesting From Parent");
			URL += "&ts=" + DateTime.Now.Ticks;
		} else {
			// On a hit, the content type is inferred from the extension. An .fbx file counts as
			// binary only if it starts with "Kaydara"; otherwise it goes down the text path.
			CachePath = IsInCache(ModelName, new string[] { "obj", "fbx", "assetbundle" });
			if (CachePath != "") {
				if (CachePath.IndexOf(".fbx") > 0) {
					ContentType = "text/plain";
					using (StreamReader Reader = new StreamReader(new FileStream(CachePath, FileMode.Open, FileAccess.Read))) {
						char[] Header = new char[7];
						Reader.Read(Header, 0, 7);
						if (new string(Header) == "Kaydara")
							ContentType = "application/octet-stream";
					}
				} else if (CachePath.IndexOf(".assetbundle") > 0) {
					ContentType = "application/vnd.unity";
				} else {
					ContentType = "text/plain";
				}
				FromCache = true;
			} else {
				// Without a direct hit, probes .fbx, then .assetbundle, then .obj under a
				// server-derived name; the first existing file sets ContentType and CachePath as a
				// file URI.
				string BaseName = ServerName + Sep + "getobjectmodel" + Sep + ModelName;

				string Local = CacheFolder + Sep + FileNameClean(BaseName + ".fbx").Replace('/', Path.DirectorySeparatorChar);
				if (File.Exists(Local)) {
					ContentType = "application/octet-stream";
					CachePath = new Uri(Local).AbsoluteUri;
				} else {
					Local = "";
				}

				if (Local == "") {
					Local = CacheFolder + Sep + FileNameClean(BaseName + ".assetbundle").Replace('/', Path.DirectorySeparatorChar);
					if (File.Exists(Local)) {
						ContentType = "application/vnd.unity";
						CachePath = new Uri(Local).AbsoluteUri;
					} else {
						Local = "";
					}
				}

				if (Local == "") {
					Local = CacheFolder + Sep + FileNameClean(BaseName + ".obj");
					if (File.Exists(Local)) {
						ContentType = "text/plain";
						CachePath = new Uri(Local).AbsoluteUri;
					} else {
						Local = "";
					}
				}

				// Sending the local file's MD5 lets the server answer 304 when the copy is
				// current; if hashing throws, the timestamp is used instead.
				if (Local != "") {
					try {
						URL += "&md5=" + GetMD5HashFromFile(Local);
					} catch (Exception ex) {
						Debug.LogError(ex.Message + " / " + ex.StackTrace);
						URL += "&ts=" + DateTime.Now.Ticks;
					}
				} else {
					Debug.Log("No Cache Entry Available For " + ModelID);
					URL += "&ts=" + DateTime.Now.Ticks;
				}
			}
		}

		WWW www = null;
		Dictionary<string, string> Headers = new Dictionary<string, string>();
		if (!FromCache) {
			Debug.Log("Fetching " + URL);
			www = new WWW(URL);
			yield return www;
			Headers = www.responseHeaders;
			// A 304 status reloads the local file from CachePath and overrides the response
			// content type with the one inferred from the cached file.
			if (Headers.ContainsKey("STATUS") && Headers["STATUS"].IndexOf("304") > -1) {
				www = new WWW(CachePath);
				yield return www;
				Headers["CONTENT-TYPE"] = ContentType;
			}
		} else {
			URL = CachePath;
			www = new WWW(CachePath);
			yield return www;
			Headers["CONTENT-TYPE"] = ContentType;
		}

		if (Headers.ContainsKey("CONTENT-TYPE"))
			ContentType = Headers["CONTENT-TYPE"];
		Debug.Log("Fetched " + URL + " - " + ContentType);

		GameObject Obj = null;
		if (ContentType.ToLower().IndexOf("text/html") != -1)
			Debug.Log("Returned HTML Content: " + www.text);

		// Text is parsed as OBJ and always saved under the .obj extension, whatever the source
		// file was.
		if (ContentType.ToLower().IndexOf("text/plain") != -1) {
			Obj = LoadObject(www.text, ModelName, Data, null);
			if (CacheFolder != "") {
				string Folder = CacheFolder + Sep + FileNameClean(ServerName + Sep + "getobjectmodel" + Sep);
				Directory.CreateDirectory(Folder);
				File.WriteAllText(Folder + ModelName + ".obj", www.text);
			}
			// Dictionary.Add throws on a duplicate ModelID; the empty catch keeps the existing
			// entry.
			try {
				CachedModels.Add(ModelID, new ModelCacheDetail(Obj, false));
			} catch {
			}
			InstantiateMaterials(Obj, ModelName);
		} else if (ContentType.ToLower().IndexOf("octet-stream") != -1) {
			Obj = LoadObjectBinary(www.bytes, ModelName, Data, null);
			try {
				CachedModels.Add(ModelID, new ModelCacheDetail(Obj, false));
			} catch {
			}
			if (Obj == null)
				Debug.LogError("Unable to read model: " + URL);
			else
				InstantiateMaterials(Obj, ModelName);
			if (CacheFolder != "") {
				string Folder = CacheFolder + Sep + FileNameClean(ServerName + Sep + "getobjectmodel" + Sep);
				Directory.CreateDirectory(Folder);
				string FileName = Folder + ModelName + ".fbx";
				try {
					File.WriteAllBytes(FileName, www.bytes);
				} catch {
					Debug.LogError("Unable to Cache Asset @ " + FileName);
				}
			}
		} else {
			// Any other content type is treated as an asset bundle. Loaded bundle objects get
			// solid colliders and animators set to CullUpdateTransforms.
			Obj = LoadBundleObject(www.assetBundle, Detail, null);
			if (Obj != null)
				Obj.AddComponent<FromBundle>();
			if (CacheFolder != "") {
				string Folder = CacheFolder + Sep + FileNameClean(ServerName + Sep + "getobjectmodel" + Sep);
				Debug.Log("Trying To Create Cache Entry: " + Folder);
				Directory.CreateDirectory(Folder);
				File.WriteAllBytes(Folder + ModelName + ".assetbundle", www.bytes);
			}
			if (Obj == null) {
				Debug.LogError("Bundle Object Failed To Load!");
			} else {
				foreach (Collider C in Obj.GetComponentsInChildren<Collider>())
					C.isTrigger = false;
				foreach (Animator A in Obj.GetComponentsInChildren<Animator>())
					A.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
				try {
					CachedModels.Add(ModelID, new ModelCacheDetail(Obj, true));
				} catch {
				}
			}
		}

		// A cube stands in when loading failed, so the placement steps below always have an
		// object.
		if (Obj == null)
			Obj = GameObject.CreatePrimitive(PrimitiveType.Cube);

		string OriginalName = "";
		if (Obj != null) {
			Obj.transform.parent = Detail.Temporary.transform.parent;
			Obj.transform.position = Detail.Temporary.transform.position;
			Obj.transform.rotation = Detail.Temporary.transform.rotation;
			Obj.transform.localScale = Vector3.one;

			// Bounds are measured at unit scale, and Compensation is the reciprocal of their size.
			// For example, a model 4 units wide gets 0.25 on x, so the result matches the
			// placeholder's own scale.
			Bounds B = GetRendererBoundsFor(Obj);
			Vector3 Compensation = new Vector3(1f / (B.extents.x * 2f), 1f / (B.extents.y * 2f), 1f / (B.extents.z * 2f));
			Obj.transform.localScale = Detail.Temporary.transform.localScale;
			// The compensation is stored on the CachedModels entry so that copies can reuse it. If
			// that ModelID is absent, the indexer throws and the model keeps its raw scale without
			// OriginalScaling, although RS already has the entry.
			if (Compensation != Vector3.one) {
				RS.Add(new RescaleInfo(Obj, Compensation));
				try {
					CachedModels[ModelID].CompensatingScale = Compensation;
					try {
						Obj.transform.localScale = new Vector3(Obj.transform.localScale.x * Compensation.x, Obj.transform.localScale.y * Compensation.y, Obj.transform.localScale.z * Compensation.z);
					} catch {
						Debug.LogError("WARNING: This model may be empty!");
					}
					Obj.AddComponent<OriginalScaling>().OriginalScale = Compensation;
				} catch {
					Debug.Log("Unloaded Model Detected");
				}
			}

			Obj.name = Detail.Name;
			Obj.layer = LayerNumber;
			Obj.tag = "Visualisation";

			Identity Ident = Obj.GetComponent<Identity>();
			if (Ident == null)
				Ident = Obj.AddComponent<Identity>();
			Ident.Name = Detail.Name;
			Ident.ARDIID = Detail.ID;
			Ident.Searchable = true;
			Ident.TagName = Detail.ERN;
			OriginalName = Detail.Name;

			// Child Identity names are prefixed with the parent's name; the copy loop strips this
			// prefix using OriginalName before applying its own.
			foreach (Identity Child in Obj.GetComponentsInChildren<Identity>()) {
				if (Child != Ident)
					Child.Name = Ident.Name + " " + Child.Name;
			}

			// Objects are left inactive, and Created maps the detail ID to the new object.
			Obj.SetActive(false);
			Loading = false;
			Created.Add(new ObjectIndex(Detail.ID, Obj));

			// Children are moved from last to first because reparenting removes each one from
			// Temporary's child list.
			for (int x = Detail.Temporary.transform.childCount - 1; x >= 0; x--)
				Detail.Temporary.transform.GetChild(x).transform.parent = Obj.transform;
			Destroy(Detail.Temporary);
		}

		// Each other pending object with the same non-zero ModelID gets a clone and is removed
		// from ObjectsPresent; y-- keeps the index on the element that moved into slot y.
		for (int y = 0; y < ObjectsPresent.Count; y++) {
			if (ObjectsPresent[y].ModelID != 0 && ObjectsPresent[y].ID != Detail.ID && Detail.ModelID == ObjectsPresent[y].ModelID) {
				try {
					ObjectDetail Other = ObjectsPresent[y];
					GameObject Copy = Instantiate<GameObject>(Obj);
					Copy.transform.parent = Other.Temporary.transform.parent;
					Copy.transform.position = Other.Temporary.transform.position;
					Copy.transform.rotation = Other.Temporary.transform.rotation;
					Copy.transform.localScale = Other.Temporary.transform.localScale;
					Copy.layer = LayerNumber;
					Copy.tag = "Visualisation";
					Copy.name = Other.Name;

					// The scale comes from CachedModels; if the entry is missing, the exception is
					// swallowed and that object stays pending.
					Vector3 Scale = CachedModels[Detail.ModelID].CompensatingScale;
					Copy.transform.localScale = new Vector3(Copy.transform.localScale.x * Scale.x, Copy.transform.localScale.y * Scale.y, Copy.transform.localScale.z * Scale.z);

					for (int c = Other.Temporary.transform.childCount - 1; c >= 0; c--)
						Other.Temporary.transform.GetChild(c).transform.parent = Copy.transform;
					Destroy(Other.Temporary);
					// Temporary now points to the clone, so any other holder of this ObjectDetail
					// sees the real model.
					Other.Temporary = Copy;

					Identity CopyIdent = Copy.GetComponent<Identity>();
					if (CopyIdent == null)
						CopyIdent = Copy.AddComponent<Identity>();
					CopyIdent.Name = Other.Name;
					CopyIdent.ARDIID = Other.ID;
					CopyIdent.Searchable = true;
					CopyIdent.TagName = Other.ERN;

					foreach (Identity Child in Copy.GetComponentsInChildren<Identity>()) {
						if (Child != CopyIdent)
							Child.Name = Other.Name + " " + Child.Name.Replace(OriginalName + " ", "");
					}

					CopyAnimations(Obj, Copy);
					CopyProperties(Copy, Other);
					Copy.SetActive(false);

					ObjectsPresent.RemoveAt(y);
					y--;
					Created.Add(new ObjectIndex(Other.ID, Copy));
				} catch {
				}
			}
		}

		// Clearing the Running entry marks this request as finished.
		Loading = false;
		Running.Remove("RequestObjectModel");
	}
}
