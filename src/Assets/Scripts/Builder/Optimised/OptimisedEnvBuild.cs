using System;
using System.Collections.Generic;
using System.IO.Compression;
using UnityEngine;
using System.Xml;
using System.Linq;
using System.Globalization;
using System.Text;

public partial class OptimisedEnvBuild : MonoBehaviour
{
    private void LoadObjectDetails(string S)
    {
        XmlDocument doc = new XmlDocument();
        try
        {
            Debug.Log("Loading Details...");
            doc.LoadXml(S);
            string Loc = "";
            string ModelID = "";

            LoadingDoc = doc;

            string ID = doc.GetElementsByTagName("id")[0].InnerText;

            foreach (XmlNode XN in doc.GetElementsByTagName("properties")[0].ChildNodes)
            {
                XmlNode pType = XN.Attributes.GetNamedItem("type");
                if (pType != null)
                {
                    if (pType.Value == "LOCATION")
                    {
                        Loc = XN.InnerText;
                        Debug.Log("Found Location: " + Loc);

                        if (Loc.Split('|').Length > 2)
                        {
                            Debug.Log("Detailed Location Found: " + Loc);
                            //Detailed Location Information
                            string LocInf = Loc.Split('|')[0];
                            string ScaleInf = Loc.Split('|')[1];
                            string RotInf = Loc.Split('|')[2];

                            string[] Vals = LocInf.Split(',');

                            Location = new Vector3(float.Parse(Vals[0], CultureInfo.InvariantCulture), float.Parse(Vals[1], CultureInfo.InvariantCulture), float.Parse(Vals[2], CultureInfo.InvariantCulture));
                            Vals = RotInf.Split(',');
                            Facing = new Quaternion(float.Parse(Vals[0], CultureInfo.InvariantCulture), float.Parse(Vals[1], CultureInfo.InvariantCulture), float.Parse(Vals[2], CultureInfo.InvariantCulture), float.Parse(Vals[3], CultureInfo.InvariantCulture));

                            Vals = ScaleInf.Split(',');
                            Scaling = new Vector3(float.Parse(Vals[0], CultureInfo.InvariantCulture), float.Parse(Vals[1], CultureInfo.InvariantCulture), float.Parse(Vals[2], CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            string[] Vals = Loc.Split(',');

                            if (Vals.Length < 2)
                            {
                                Debug.Log("Invalid Location " + Loc);
                                Location = new Vector3(0, 0, 0);
                                Loc = "0,0,0";
                            }
                            else
                            {
                                if (Vals[0].Length > 5)
                                {
                                    Vals[0] = Vals[0].Substring(0, 5);
                                }
                                if (Vals[1].Length > 5)
                                {
                                    Vals[1] = Vals[1].Substring(0, 5);
                                }
                                Location = new Vector3(float.Parse(Vals[0], CultureInfo.InvariantCulture), float.Parse(Vals[1], CultureInfo.InvariantCulture), 0);
                            }
                            Facing = Quaternion.identity;
                            Scaling = new Vector3(1, 1, 1);
                        }
                    }

                    if (pType.Value == "MODEL")
                    {
                        //Model information for an Object.
                        //Grab the Model ID
                        int Skin = 0;

                        TextureDetail NewDetail = new TextureDetail();

                        foreach (XmlNode Prop in XN)
                        {
                            if (Prop.Name == "modelid")
                            {
                                ModelID = Prop.InnerText;
                                Debug.Log("Got A Model ID!");
                            }

                            if (Prop.Name == "skinid")
                            {
                                //Texture ID
                                try
                                {
                                    int TexId = int.Parse(Prop.InnerText);
                                    Skin = TexId;
                                    NewDetail.SkinID = TexId;
                                }
                                catch
                                {
                                }
                            }

                            if (Prop.Name == "colour")
                            {
                                //Color Tint
                                try
                                {
                                    string col = Prop.InnerText.Substring(1).ToUpper();
                                    NewDetail.Colour = HexToRGB(col);
                                }
                                catch
                                {
                                }
                            }
                        }

                        if (Skin != 0)
                        {
                            if (TextureList.ContainsKey(Skin))
                            {
                                TextureList[Skin].Add(NewDetail);
                            }
                            else
                            {
                                TextureList.Add(Skin, new List<TextureDetail>());
                                TextureList[Skin].Add(NewDetail);
                            }
                        }
                    }
                }
            }

            if (ModelID != "" && Loc != "")
            {
                Debug.Log("Loading Object Model # " + ModelID + " For Object " + ID);
            }
            else
            {
                ObjectsPresent.RemoveAt(0);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }
    }

    private GameObject FindParent(GameObject G, bool first = true)
    {
        if (!first && G.GetComponent<Identity>() != null)
        {
            return G;
        }
        else
        {
            if (G.transform.parent != null)
            {
                return FindParent(G.transform.parent.gameObject, false);
            }
            else
            {
                return null;
            }
        }
    }

    public static Identity GetContainingObjectIdentity(GameObject G)
    {
        Identity Targ = G.GetComponent<Identity>();
        Transform Par = G.transform.parent;
        //follow to the top of the transform hierarchy.
        while (Par != null)
        {
            Identity ParID = Par.gameObject.GetComponent<Identity>();
            if (ParID != null)
            {
                Targ = ParID;
            }
            Par = Par.parent;
        }
        return Targ;
    }

    private bool FindMemberMeshRenderer(GameObject G)
    {
        if (G.GetComponent<MeshRenderer>() != null)
        {
            Identity G_ID = G.GetComponent<Identity>();

            //check if it's part of a different unified object.
            if (G.layer == UnfadedLayer)
            {
                return false;
            }

            if (G_ID != null)
            {
                //Part of an object or asset.
                return false;
            }
            else
            {
                return true;
            }
        }
        else
        {
            foreach (Transform T in G.transform)
            {
                if (FindMemberMeshRenderer(T.gameObject))
                {
                    return true;
                }
            }
            return false;
        }
    }

    private bool HasValidMeshRenderers(GameObject G)
    {
        if (G.GetComponent<MeshRenderer>())
        {
            return true;
        }

        else
        {
            foreach (Transform T in G.transform)
            {
                if (FindMemberMeshRenderer(T.gameObject))
                {
                    return true;
                }
            }
            return false;
        }
    }

    private void AddBaseCollider(GameObject G)
    {
        if (G.GetComponent<Collider>() != null)
        {
            return;
        }
        if (!HasValidMeshRenderers(G))
        {
            return;
        }

        //We only need one collider for an object, so encapsulate all the transforms into a collider gizmo.
        List<GameObject> RemainingToCheck = new List<GameObject>();

        StringBuilder DebugText = new StringBuilder("Preparing " + G.name + "...\r\n");

        Bounds TotalAssetBounds;

        MeshRenderer TopRenderer = G.GetComponent<MeshRenderer>();
        if (TopRenderer != null)
        {
            TotalAssetBounds = new Bounds(TopRenderer.bounds.center, TopRenderer.bounds.size);
        }
        else
        {
            TotalAssetBounds = new Bounds(G.transform.position, Vector3.zero);
        }

        foreach (Transform T in G.transform)
        {
            RemainingToCheck.Add(T.gameObject);
        }

        int ChildrenProcessed = 0;
        while (RemainingToCheck.Count > 0)
        {
            GameObject C = RemainingToCheck[RemainingToCheck.Count - 1];

            RemainingToCheck.RemoveAt(RemainingToCheck.Count - 1);
            Identity CI = C.GetComponent<Identity>();
            if (CI != null)
            {
                if (CI.Redirect == null)
                {
                    continue;
                }
            }

            if (C.layer == UnfadedLayer)
            {
                continue;
            }
            MeshRenderer CRenderer = C.GetComponent<MeshRenderer>();
            if (CRenderer != null)
            {
                if (CRenderer.bounds.size.sqrMagnitude == 0)
                {
                    continue;
                }
                if (TotalAssetBounds.size.x == 0)
                {
                    TotalAssetBounds = new Bounds(CRenderer.bounds.center, CRenderer.bounds.size);
                }
                else
                {
                    TotalAssetBounds.Encapsulate(CRenderer.bounds);
                }
                DebugText.Append("  Encapsulating " + C.name + " @ " + CRenderer.bounds + "\r\n");
                ChildrenProcessed++;
            }
            foreach (Transform T in C.transform)
            {
                RemainingToCheck.Add(T.gameObject);
            }
        }

        //By Now it should have a total size.

        if (G.GetComponent<MeshCollider>() == null)
        {
            BoxCollider C = G.AddComponent<BoxCollider>();

            Vector3 S = G.transform.InverseTransformVector(TotalAssetBounds.size);
            C.size = new Vector3(Mathf.Abs(S.x), Mathf.Abs(S.y), Mathf.Abs(S.z));
            C.center = G.transform.InverseTransformPoint(TotalAssetBounds.center);
        }

        bool AddRigidBody = true;
        for (Transform CP = G.transform; CP != null; CP = CP.parent)
        {
            if (CP.gameObject.name == "Dynamic Object Base")
            {
                break;
            }
            if (CP.gameObject.GetComponent<Imobile>() != null)
            {
                AddRigidBody = false;
                break;
            }
        }

        if (AddRigidBody)
        {
            Rigidbody RB = G.AddComponent<Rigidbody>();
            RB.isKinematic = true;
        }

        ShaderHistory.Instance.OrderRendering(G);
    }

    public static void MarkAssetMobile(GameObject G)
    {
        Tagged T = G.GetComponent<Tagged>();
        if (T == null)
        {
            T = G.AddComponent<Tagged>();
            T.Add("Mobile");
        }
        else
        {
            T.Add("Mobile");
        }
    }

    private bool IsAssetMobile(GameObject G)
    {
        Tagged T = G.GetComponent<Tagged>();
        if (T != null)
        {
            if (T.IsTagged("Mobile"))
            {
                return true;
            }
        }

        MonoBehaviour[] Scripts = G.GetComponents<MonoBehaviour>();
        foreach (MonoBehaviour B in Scripts)
        {
            if (B == null)
            {
                Debug.LogError("Null MonoBehaviour found ?? on GameObject: " + G.name);
            }
            else
            {
                string Name = B.GetType().Name;
                switch (Name)
                {
                    case "CylinderStroke":
                    case "DynamicPath":
                    case "FollowObjectTransform":
                    case "FollowPosition":
                    case "Animator":
                    case "Lanimator":
                    case "PositionResponse":
                    case "SinglePositionResponse":
                    case "AbsoluteAngle":
                    case "CylinderMove":
                    case "CylinderStretch":
                    case "MechanimAnimate":

                        return true;
                }
            }
        }

        return false;
    }

    public static bool IsDependent(GameObject G)
    {
        MonoBehaviour[] Scripts = G.GetComponents<MonoBehaviour>();
        foreach (MonoBehaviour B in Scripts)
        {
            if (B == null)
            {
                continue;
            }
            else
            {
                string Name = B.GetType().Name;
                switch (Name)
                {
                    case "DynamicPath":
                    case "FollowObjectTransform":
                    case "FollowPosition":
                    case "ConnectAssets":
                        return true;
                }
            }
        }
        return false;
    }

    private void OptimiseRigidBodies()
    {
        foreach (ObjectIndex OI in Created)
        {
            GameObject G = OI.G;
            Collider[] Cs = G.GetComponentsInChildren<Collider>();

            for (int i = 0; i < Cs.Length; i++)
            {
                bool IsMobile = IsAssetMobile(Cs[i].gameObject);
                Rigidbody RB = Cs[i].GetComponent<Rigidbody>();
                if (IsMobile)
                {
                    if (RB == null)
                    {
                        RB = Cs[i].gameObject.AddComponent<Rigidbody>();
                    }
                    RB.mass = 0;
                    RB.isKinematic = true;
                }
                else
                {
                    if (RB != null)
                    {
                        Destroy(RB);
                    }
                }
            }
        }
    }

    private void StripSuspectBehaviours(GameObject G)
    {
        //Removes things that may not be valid in a static environment -
        //Specifically does not remove things that are relied in almost every case, such as ConnectAssets.

        BindingResponse[] BindR = G.GetComponents<BindingResponse>();
        foreach (BindingResponse B in BindR)
        {
            Destroy(B);
        }

        AbsoluteAngle[] AAngle = G.GetComponents<AbsoluteAngle>();
        foreach (AbsoluteAngle A in AAngle)
        {
            Destroy(A);
        }

        MechanimAnimate[] Anim = G.GetComponents<MechanimAnimate>();
        foreach (MechanimAnimate M in Anim)
        {
            Destroy(M);
        }

        RotationBindingCombined[] RotC = G.GetComponents<RotationBindingCombined>();
        foreach (RotationBindingCombined R in RotC)
        {
            Destroy(R);
        }

        PositionBindingCombined[] PosC = G.GetComponents<PositionBindingCombined>();
        foreach (PositionBindingCombined P in PosC)
        {
            Destroy(P);
        }

        foreach (Transform T in G.transform)
        {
            StripSuspectBehaviours(T.gameObject);
        }
    }

    private void AddRelationshipsToAssets()
    {
        List<int> NonSimulationTypes = new List<int>();

        foreach (RelationInfo RI in Relationships)
        {
            if (RI.Name == "Model")
            {
                //A Child, not an Associate.
                NonSimulationTypes.Add(RI.ID);
            }
        }

        RelInfo Relation = null;
        for (int i = Relations.Count - 1; i >= 0; i--)
        {
            GameObject From = null;
            GameObject To = null;
            Relation = Relations[i];
            if (IDMapping.ContainsKey(Relation.from))
            {
                From = IDMapping[Relation.from];
            }
            if (IDMapping.ContainsKey(Relation.to))
            {
                To = IDMapping[Relation.to];
            }
            foreach (ObjectIndex OI in Created)
            {
                if (OI.ID == Relation.from)
                {
                    From = OI.G;
                }
                if (OI.ID == Relation.to)
                {
                    To = OI.G;
                }
                if ((From != null) && (To != null))
                {
                    break;
                }
            }

            if (Relation.type != 0)
            {
                RelationInfo Info = null;
                foreach (RelationInfo RI in Relationships)
                {
                    if (RI.ID == Relation.type)
                    {
                        Info = RI;
                        break;
                    }
                }
                if (Info == null)
                {
                    Debug.LogError("ERROR - Relationship Information Not Found For " + Relation.type);
                }
                else
                {
                    if (!NonSimulationTypes.Contains(Info.ID))
                    {
                        if (From != null && To != null)
                        {
                            Relations.RemoveAt(i);
                            //Check if we need to add relations on either of these.
                            {
                                bool AddReference = true;
                                RelatedTo[] OldReferences = From.GetComponents<RelatedTo>();
                                foreach (RelatedTo RT in OldReferences)
                                {
                                    if (RT.Target == To && RT.Relationship == Info.Name)
                                    {
                                        //no need to re-add.
                                        AddReference = false;
                                        break;
                                    }
                                }

                                if (AddReference)
                                {
                                    RelatedTo Ref = From.AddComponent<RelatedTo>();
                                    Ref.Target = To;
                                    Ref.Relationship = Info.Name;
                                    Ref.Forwards = false;

                                    RelatedTo BRef = To.AddComponent<RelatedTo>();
                                    BRef.Target = From;
                                    BRef.Relationship = Info.Name;
                                    BRef.Forwards = true;

                                    GameObject ToAnchor = null;
                                    GameObject FromAnchor = null;
                                    //Get our anchors set up.

                                    ToAnchor = GetAnchor(To, true, Info.Name);

                                    FromAnchor = GetAnchor(From, false, Info.Name);
                                }
                            }
                        }
                        else
                        {
                            Debug.Log("  Coundn't Find GameObjects For A Relationship Between " + Relation.from + " and " + Relation.to);
                        }
                    }
                }
            }
        }
    }
}
