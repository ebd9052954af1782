/*
 * Turns loaded assets into an interactive scene and drives the finishing stages each frame. Update
 * runs a flag-driven sequence: it reloads when the server URL changes, fades the loading overlay,
 * requests one queued model per frame, then calls ShowObjects and LoadRelationships, and finally
 * enables waiting objects and polls icon textures. ShowObjects activates the objects in Created,
 * attaches position and rotation feeds, and runs ApplyBinding for each queued instruction, which
 * gives sub-objects identities, Location links and shared variables fed by the dynamic source DSS.
 * AddRelationships is a coroutine that spreads the remaining setup over several frames and ends by
 * starting texture and alert loading. Created, the list of ID and GameObject pairs, is the lookup
 * every step searches, and ApplyBinding appends to it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
public partial class TrainingEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Applies one binding instruction. It finds the asset object by AssetID, walks to a sub-object
    /// by slash path and resolves the target's details. It can then give the sub-object an identity
    /// and Location links, attach shared variables for each listed property, and, for structural
    /// bindings, pull in every property of the target. If the asset, the sub-object or the target
    /// cannot be found, it returns before changing anything. It may set BI.CopyIdentity and appends
    /// to Created, so later ID lookups reach the bound sub-object.
    /// </summary>
    private void ApplyBinding(BindingInstructions BI)
    {
        // Get the asset
        GameObject Self = null;
        // Created can hold several entries for one ID; the loop stops at the first entry matching
        // AssetID.
        foreach (ObjectIndex OI in Created)
        {
            if (OI.ID == BI.AssetID)
            {
                Self = OI.G;
                break;
            }
        }
        if (Self == null)
        {
            Debug.LogWarning("Bound Object Unavailable");
            return;
        }
        // Get the component that we're binding to 
        GameObject Bind = Self;
        List<Identity> SubComponents = new List<Identity>();
        // An empty SubComponent splits into a single empty string, so the test below leaves Bind
        // as the asset itself; a path such as Body/Door gives two segments that FollowPath walks
        // down from Self.
        string[] BindingPath = BI.SubComponent.Split('/');
        if (BindingPath.Length > 1 || BindingPath[0] != "")
        {
            Bind = FollowPath(Self, 0, ref BindingPath);
        }
        if (Bind == null)
        {
            Debug.LogWarning("Unable To Find Bound Object " + BI.SubComponent + " On Asset " + BI.AssetID + " / " + Self.name);
            return;
        }

        // Details come from Assets first; failing that, an object already in Created under BoundTo
        // stands in, and a Details is built from its Identity name. If neither exists, the binding
        // is dropped without a warning.
        BindingAssetDetail Details = null;
        foreach (BindingAssetDetail BAD in Assets)
        {
            if (BAD.ID == BI.BoundTo)
            {
                Details = BAD;
                break;
            }
        }
        GameObject BoundToGameObject = null;
        if (Details == null)
        {
            foreach (ObjectIndex OI in Created)
            {
                if (OI.ID == BI.BoundTo)
                {
                    BoundToGameObject = OI.G;
                    break;
                }
            }
            if (BoundToGameObject == null)
            {
                return;
            }
            // The built Details has only ID and Name set here, and the Name is read from the
            // target object's Identity component.
            Details = new BindingAssetDetail();
            Details.ID = BI.BoundTo;
            Details.Name = BoundToGameObject.GetComponent<Identity>().Name;
        }

        int BindID = BI.BoundTo;
        int SelfID = BI.AssetID;
        Identity IDComp = Bind.GetComponent<Identity>();
        // This changes the instruction itself: a non-zero target with no property list is handled
        // as an identity copy.
        if (BI.BoundTo != 0 && BI.BP == null)
        {
            // if there are no binding properties, assume that this identity is required
            BI.CopyIdentity = true;
        }
        // Identity handling: an identity already on Bind is taken over, otherwise a new one is
        // created and reconciled with identities higher up the hierarchy.
        if (BI.CopyIdentity)
        {

            if (IDComp != null)
            {
                // We are attaching to an existing identity, post info to say that it is a floating one
                if (Details != null)
                {
                    // BaseName keeps the identity's name from before the overwrite, for the
                    // primary test below.
                    string Name = Details.Name;
                    string BaseName = IDComp.Name;

                    // The existing identity is taken over: it is given the target's name and ID
                    // and marked secondary and not searchable.
                    IDComp.Name = Name;
                    IDComp.ARDIID = BI.BoundTo;
                    IDComp.Searchable = false;
                    IDComp.Secondary = true;
                    IDComp.ARDIID = Details.ID;
                    // The identity stays primary when its object sits directly under Environment
                    // or already carried the target's name; for example, a child named Pump bound
                    // to a target named Pump ends with Secondary false.
                    if (IDComp.gameObject.transform.parent == Environment.transform || Details.Name == BaseName)
                    {
                        IDComp.Name = Details.Name;
                        IDComp.Secondary = false;
                    }
                    // Self and Bind differ only when a sub-path was given; in that case
                    // DefineRelationship links the asset and the sub-object as Location.
                    if (Self != Bind)
                    {
                        RelatedTo.DefineRelationship("Location", Self, Bind);
                    }
                    // FocusOn and ShowDashboard are added together, and only when FocusOn is
                    // missing, so repeated bindings on one object do not stack them. The dashboard
                    // item is the identity's ID as text.
                    if (IDComp.gameObject.GetComponent<FocusOn>() == null)
                    {
                        IDComp.gameObject.AddComponent<FocusOn>().Name = "Focus";
                        ShowDashboard NewSD = IDComp.gameObject.AddComponent<ShowDashboard>();
                        NewSD.ItemID = IDComp.ARDIID.ToString();
                        NewSD.Name = "Show Dashboard";
                    }
                    // Registers the object under the target ID so that later passes searching
                    // Created by ID, such as relationships and occluders, reach it.
                    ObjectIndex NewOI = new ObjectIndex(Details.ID, IDComp.gameObject);
                    Created.Add(NewOI);
                }

            }
            else
            {
                // Create an identity
                IDComp = Bind.AddComponent<Identity>();
                // Setup identity with the correct name / ID
                IDComp.Name = Details.Name;
                IDComp.ARDIID = Details.ID;
                IDComp.Searchable = true;
                IDComp.Secondary = true;
                // TagName takes the detail's ERN; a Details built from Created above never has ERN
                // assigned in this method.
                IDComp.TagName = Details.ERN;
                if (Self != Bind)
                {
                    RelatedTo.DefineRelationship("Location", Self, Bind);
                }

                ObjectIndex NewOI = new ObjectIndex(Details.ID, Bind);
                // Among the entries this method adds to Created, only this one is flagged Bound.
                NewOI.Bound = true;
                Created.Add(NewOI);
                bool FoundAlready = false;
                // Check any object above this object to see if it is a gobal instance of this object ID (don't show as searchable, but link it)
                GameObject TestObject = Bind;
                // Walks every ancestor up to and including the root. The loop has no break, so the
                // highest ancestor with the same ID is the one left in Redirect, and FoundAlready
                // then suppresses the Location links added further down.
                while (TestObject.transform.parent != null)
                {
                    Identity HigherIdentity = TestObject.transform.parent.GetComponent<Identity>();
                    if (HigherIdentity != null)
                    {
                        if (HigherIdentity.ARDIID == Details.ID)
                        {
                            IDComp.Searchable = false;
                            IDComp.Secondary = true;
                            IDComp.Redirect = HigherIdentity.gameObject;
                            FoundAlready = true;
                        }
                    }
                    TestObject = TestObject.transform.parent.gameObject;
                }

                // The second walk covers the same ancestors except the root, because it stops once
                // Ancestor has no parent; Bind needs a parent here, since Ancestor.parent is read
                // at once. A matching identity below the root is destroyed, and this identity
                // becomes the primary, searchable one again, clearing the Redirect set above. A
                // match only on the root keeps the redirect. FoundAlready is not reset, so
                // Location links are still skipped.
                Transform Ancestor = IDComp.gameObject.transform.parent;
                while (Ancestor.parent != null)
                {
                    Identity ExistingIdentity = Ancestor.GetComponent<Identity>();
                    if (ExistingIdentity != null)
                    {
                        if (ExistingIdentity.ARDIID == IDComp.ARDIID)
                        {
                            // Unity defers Destroy to the end of the frame, so the removed
                            // identity remains attached during the rest of this frame.
                            Destroy(ExistingIdentity);
                            IDComp.Secondary = false;
                            IDComp.Name = Details.Name;
                            IDComp.Searchable = true;
                            IDComp.Redirect = null;
                            BoxCollider BC = Ancestor.GetComponent<BoxCollider>();
                            if (BC != null)
                            {
                                BC.enabled = false;
                            }
                            SharedProperty[] BoundProperties = Ancestor.GetComponents<SharedProperty>();
                            // The break after the first pass means only the ancestor's first
                            // SharedProperty is destroyed.
                            for (int i = 0; i < BoundProperties.Length; i++)
                            {
                                Destroy(BoundProperties[i]);
                                break;
                            }
                        }
                    }
                    Ancestor = Ancestor.parent;
                }

                Bind.layer = LayerNumber;
                // FindParent supplies the object this one is placed in. Links are made in both
                // directions, and each is added only if an equal Location link is not already
                // there and no ancestor redirect was found.
                TestObject = FindParent(Bind, true);
                if (TestObject != null)
                {
                    // Check if this parent already has a relationship
                    RelatedTo[] Links = Bind.GetComponents<RelatedTo>();
                    bool Found = false;
                    foreach (RelatedTo RT in Links)
                    {
                        if (RT.Relationship == "Location")
                        {
                            if (RT.Target == TestObject)
                            {
                                Found = true;
                                break;
                            }
                        }
                    }
                    // Bind's side targets the parent with Forwards false and the parent's side
                    // targets Bind with Forwards true, the same orientation AddRelationships gives
                    // a from and to pair, with Bind as the from side.
                    if (!Found && !FoundAlready)
                    {
                        RelatedTo Relation = Bind.AddComponent<RelatedTo>();
                        Relation.Relationship = "Location";
                        Relation.Target = TestObject;
                        Relation.Forwards = false;
                    }


                    Links = TestObject.GetComponents<RelatedTo>();
                    Found = false;
                    foreach (RelatedTo RT in Links)
                    {
                        if (RT.Relationship == "Location")
                        {
                            if (RT.Target == Bind)
                            {
                                Found = true;
                                break;
                            }
                        }
                    }

                    if (!Found && !FoundAlready)
                    {
                        RelatedTo Relation = TestObject.AddComponent<RelatedTo>();
                        Relation.Relationship = "Location";
                        Relation.Target = Bind;
                        Relation.Forwards = true;
                    }
                }
            }
        }


        // Both lists are read before the property loop: Renamers misses renamers added during this
        // call, while the dynamic branch queries SharedVariable components again.
        SharedVariable[] Variables = Bind.GetComponents<SharedVariable>();
        SVRenamer[] Renamers = Bind.GetComponents<SVRenamer>();
        if (BI.BP != null)
        {
            foreach (BindingProperty BP in BI.BP)
            {
                // A non-empty ModelProperty names a SharedVariable already on Bind, which is
                // mapped onto a property ID. An empty one means the property has no counterpart on
                // the model, and a new variable or AOE component is created instead.
                if (BP.ModelProperty != "")
                {
                    // Find the SV on the model
                    foreach (SharedVariable TestSV in Variables)
                    {
                        if (TestSV.Name == BP.ModelProperty)
                        {
                            // Find the type of the property

                            PropertyInfo PropertyType = null;
                            foreach (PropertyInfo TestProperty in PropertyList)
                            {
                                if (TestProperty.ID == BP.ARDIProperty)
                                {
                                    PropertyType = TestProperty;
                                    break;
                                }
                            }
                            // An unknown property ID skips only this variable; the loops over
                            // variables and instructions carry on.
                            if (PropertyType == null)
                            {
                                continue;
                            }
                            // The renamer links the variable to the property's name, and
                            // PropertiesPresent collects each property name once.
                            SVRenamer NewRenamer = Bind.AddComponent<SVRenamer>();
                            NewRenamer.Property = TestSV;
                            NewRenamer.NewName = PropertyType.Name;
                            if (!PropertiesPresent.Contains(PropertyType.Name))
                            {
                                PropertiesPresent.Add(PropertyType.Name);
                            }
                            // The variables were taken from Bind, so this tests whether Bind
                            // carries an Identity.
                            if (TestSV.gameObject.GetComponent<Identity>() != null)
                            {
                                AddBaseCollider(TestSV.gameObject);
                            }

                            // Rename SV to match Property 
                            foreach (BindingAssetProperty BAP in Details.Properties)
                            {
                                if (BAP.ID == BP.ARDIProperty)
                                {
                                    // A Format whose first character has code 124 turns animation
                                    // off for the variable.
                                    if (!string.IsNullOrEmpty(BAP.Format) && BAP.Format[0] == 124)
                                    {
                                        TestSV.Animatable = false;
                                    }
                                    if (!string.IsNullOrEmpty(BAP.Value) && BAP.Value[0] == '@')
                                    {
                                        // The property is being dynamically sourced from something
                                        // Create an empty variable, and push a dynamic source update
                                        // Targeting the newly created variable
                                        string[] Cut = BAP.Value.Split(new char[] { ':' });
                                        // Dynamic source syntax. The two-part form @entry:value
                                        // uses this detail's and property's IDs: @feed:0 with
                                        // Details.ID 12 and BAP.ID 7 sets Value 0 and subscribes
                                        // key 12:7:feed. Any other part count is read as
                                        // @entry:a:b:value and subscribes entry:a:b, so Cut[3]
                                        // must exist.
                                        string Entry = Cut[0].Substring(1);


                                        if (Cut.Length == 2)
                                        {
                                            TestSV.Value = Cut[1];
                                            DSS.AddData(TestSV, Details.ID + ":" + BAP.ID + ":" + Entry, true);
                                        }
                                        else
                                        {
                                            TestSV.Value = Cut[3];
                                            DSS.AddData(TestSV, Entry + ":" + Cut[1] + ":" + Cut[2], true);
                                        }
                                    }
                                    else
                                    {
                                        TestSV.Value = BAP.Value;
                                    }
                                    TestSV.Format = BAP.Format;

                                    // Range gives the minimum in x and the maximum in y.
                                    TestSV.Minimum = BAP.Range.x;
                                    TestSV.Maximum = BAP.Range.y;
                                    
                                    // A non-null Reference hides the variable, and a non-empty one
                                    // also renames it; this happens after the renamer above was
                                    // set on this variable.
                                    if (BAP.Reference != null)
                                    {
                                        if (BAP.Reference != "")
                                        {
                                            TestSV.Name = BAP.Reference;
                                        }
                                        TestSV.Visible = false;
                                    }

                                }
                            }

                        }

                    }


                }
                else
                {
                    // We have a dynamic binding here, one object that doesn't exist on the model at all

                    // Find the object
                    PropertyInfo PA = null;

                    // PA is looked up in PropertyList, and an unknown ID leaves this instruction
                    // entry with no effect.
                    foreach (PropertyInfo PI in PropertyList)
                    {
                        if (PI.ID == BP.ARDIProperty)
                        {
                            PA = PI;
                            break;
                        }
                    }

                    if (PA != null)
                    {
                        // An AOE property uses BP.Min as its radius and reads BP.Max equal to 1 as
                        // the no-cluster flag; Min 5 with Max 1 gives radius 5 with DontCluster
                        // set.
                        if (PA.TypeName == "AOE")
                        {
                            ARDIAOEData NewAOE = Bind.AddComponent<ARDIAOEData>();
                            NewAOE.Radius = BP.Min;
                            if (BP.Max == 1)
                            {
                                NewAOE.DontCluster = true;
                            }
                        }
                        else
                        {

                            // A variable is created only if no variable on Bind and no renamer
                            // from the earlier list already uses the property name.
                            SharedVariable[] SVAs = Bind.GetComponents<SharedVariable>();
                            bool Exists = false;
                            foreach (SharedVariable Test in SVAs)
                            {
                                if (Test.Name == PA.Name)
                                {
                                    Exists = true;
                                    break;
                                }
                            }
                            foreach (SVRenamer Test in Renamers)
                            {
                                if (Test.NewName == PA.Name)
                                {
                                    Exists = true;
                                    break;
                                }
                            }

                            if (!Exists)
                            {
                                // With an identity present, variables of the same name on the
                                // asset object Self are hidden, leaving the new variable on Bind
                                // as the visible one.
                                if (IDComp != null)
                                {
                                    foreach (SharedVariable SV in Self.GetComponents<SharedVariable>())
                                    {
                                        if (SV.Name == PA.Name)
                                        {
                                            SV.Visible = false;
                                        }
                                    }
                                }
                                Bind.tag = "Visualisation";
                                Bind.layer = LayerNumber;
                                // The variable is added before its detail is searched; if
                                // Details.Properties has no entry with this ID, it keeps default
                                // values.
                                SharedVariable NewSV = Bind.AddComponent<SharedVariable>();
                                foreach (BindingAssetProperty BAP in Details.Properties)
                                {
                                    if (BAP.ID == BP.ARDIProperty)
                                    {
                                        NewSV.Format = BAP.Format;
                                        NewSV.Minimum = BAP.Range.x;
                                        NewSV.Maximum = BAP.Range.y;
                                        NewSV.Name = PA.Name;
                                        if (!PropertiesPresent.Contains(NewSV.Name))
                                        {
                                            PropertiesPresent.Add(NewSV.Name);
                                        }
                                        if (!string.IsNullOrEmpty(BAP.Format) && BAP.Format[0] == 124)
                                        {
                                            NewSV.Animatable = false;
                                        }

                                        // Same @ dynamic source parsing and part-count rule as in
                                        // the model-property path above.
                                        if (!string.IsNullOrEmpty(BAP.Value) && BAP.Value[0] == '@')
                                        {
                                            // The property is being dynamically sourced from something
                                            // Create an empty variable, and push a dynamic source update
                                            // Targeting the newly created variable
                                            string[] Cut = BAP.Value.Split(new char[] { ':' });
                                            string Entry = Cut[0].Substring(1);


                                            if (Cut.Length == 2)
                                            {
                                                NewSV.Value = Cut[1];
                                                DSS.AddData(NewSV, Details.ID + ":" + BAP.ID + ":" + Entry, true);
                                            }
                                            else
                                            {
                                                NewSV.Value = Cut[3];
                                                DSS.AddData(NewSV, Entry + ":" + Cut[1] + ":" + Cut[2], true);
                                            }
                                        }
                                        else
                                        {
                                            NewSV.Value = BAP.Value;
                                        }
                                        // As above, Reference hides the variable and, when
                                        // non-empty, renames it after PropertiesPresent has
                                        // recorded the property name.
                                        if (BAP.Reference != null)
                                        {
                                            if (BAP.Reference != "")
                                            {
                                                NewSV.Name = BAP.Reference;
                                            }
                                            NewSV.Visible = false;
                                        }
                                        if (NewSV.gameObject.GetComponent<Identity>() != null)
                                        {
                                            AddBaseCollider(NewSV.gameObject);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        // Pass on property bindings that are not overridden by local definitions
        if (Details != null && Details.ID > 0)
        {
            // Binding is Instructed at property OR structural level
            if (BI.BP == null || BI.BP.Count == 0)
            {
                // We have a structural binding
                // If we've already matched to an identity, we don't want to bring in this identity because it belongs to something higher
                bool Execute = false;
                // The structural pass runs only when the target details carry a property list.
                if (Details.Properties != null)
                {
                    Execute = true;
                }
                // In this branch BI.BP is null or empty, so this cancels the pass only for an
                // empty but non-null list on a secondary identity.
                if (IDComp != null && IDComp.Secondary)
                {
                    if (BI != null && BI.BP != null)
                    {
                        Execute = false;
                    }
                }
                if (Execute)
                {
                    // If it hasn't been given an identity, give it one
                    if (Bind.GetComponent<Identity>() == null)
                    {
                        Identity NewID = Bind.AddComponent<Identity>();
                        NewID.Name = Details.Name;
                        NewID.ARDIID = Details.ID;
                        NewID.Searchable = true;
                        NewID.Redirect = null;
                    }


                    // The layer is set to the fixed value 8 here, while the other steps in this
                    // method use LayerNumber.
                    Bind.layer = 8;

                    // Go Through Properties Adding Dynamic Source
                    foreach (BindingAssetProperty BAP in Details.Properties)
                    {
                        if (BI != null && BI.BP != null)
                        {
                            // If this property was instructed, then don't process it again
                            bool Found = false;
                            foreach (BindingProperty BPx in BI.BP)
                            {
                                if (BPx.ARDIProperty == BAP.ID)
                                {
                                    Found = true;
                                    break;
                                }
                            }
                            if (Found == true)
                            {
                                continue;
                            }
                        }



                        SharedVariable NewSV = null;
                        // Srv is taken from the data core the first time it is needed and kept for
                        // later use.
                        if (Srv == null)
                        {
                            Srv = DataCore.GetCore().GetComponent<ARDIServer>();
                        }
                        string Name = "";
                        ARDIServer.Prop Property = null;
                        // The server's property list supplies the display name and the type for
                        // this property ID.
                        foreach (ARDIServer.Prop Pr in Srv.ARDIProperties)
                        {
                            if (BAP.ID == Pr.ID)
                            {
                                Name = Pr.Name;
                                Property = Pr;
                                break;
                            }
                        }

                        // For AOE, the radius comes from Range[0], and Range[1] equal to 1 sets
                        // no-cluster, the same rule as the instructed path uses with Min and Max.
                        if (Property.Type == "AOE")
                        {
                            ARDIAOEData NewAOE = Bind.AddComponent<ARDIAOEData>();
                            NewAOE.Radius = BAP.Range[0];
                            if (BAP.Range[1] == 1)
                            {
                                NewAOE.DontCluster = true;
                            }
                        }
                        else
                        {

                            // The shared variable probably already exists, if it doesn't, create it
                            foreach (SharedProperty Prop in Bind.GetComponents<SharedProperty>())
                            {
                                if (Prop.Name == Name)
                                {
                                    NewSV = (SharedVariable)Prop;
                                    break;
                                }
                            }
                            // An existing SharedProperty with the server name is reused and cast
                            // to SharedVariable; otherwise a new variable is added.
                            if (NewSV == null)
                            {
                                NewSV = Bind.AddComponent<SharedVariable>();
                            }
                            Bind.tag = "Visualisation";

                            // A null Value is replaced with an empty string on the detail itself,
                            // so the test below can safely read Value[0] once it has ruled out an
                            // empty string.
                            if (BAP.Value == null)
                            {
                                BAP.Value = "";
                            }

                            if (!string.IsNullOrEmpty(BAP.Format) && BAP.Format[0] == 124)
                            {
                                NewSV.Animatable = false;
                            }

                            // Same @ parsing again, with the two-part and four-part forms
                            // described above.
                            if (BAP.Value != "" && BAP.Value[0] == '@')
                            {
                                // The property is being dynamically sourced from something
                                // Create an empty variable, and push a dynamic source update
                                // Targeting the newly created variable
                                string[] Cut = BAP.Value.Split(new char[] { ':' });
                                string Entry = Cut[0].Substring(1);


                                if (Cut.Length == 2)
                                {
                                    NewSV.Value = Cut[1];
                                    DSS.AddData(NewSV, Details.ID + ":" + BAP.ID + ":" + Entry, true);
                                }
                                else
                                {
                                    NewSV.Value = Cut[3];
                                    DSS.AddData(NewSV, Entry + ":" + Cut[1] + ":" + Cut[2], true);
                                }
                            }
                            else
                            {
                                NewSV.Value = BAP.Value;
                            }

                            // The server name is applied after the value. PropertiesPresent
                            // records that name, and only afterwards may Reference replace it and
                            // hide the variable.
                            NewSV.Name = Name;
                            NewSV.Format = BAP.Format;
                            NewSV.Minimum = BAP.Range.x;
                            NewSV.Maximum = BAP.Range.y;
                            if (!PropertiesPresent.Contains(NewSV.Name))
                            {
                                PropertiesPresent.Add(NewSV.Name);
                            }

                            if (BAP.Reference != null)
                            {
                                if (BAP.Reference != "")
                                {
                                    NewSV.Name = BAP.Reference;
                                }
                                NewSV.Visible = false;
                            }

                            // Each non-AOE property registers its variable with InteractionSystem
                            // and adds another Created entry for the same ID and object, so one
                            // target can appear several times in Created.
                            DataCore.GetCore().GetComponent<InteractionSystem>().Properties.Add(NewSV);
                            ObjectIndex NewOI = new ObjectIndex(Details.ID, Bind);
                            Created.Add(NewOI);
                        }

                    }
                }

            }
        }


    }

    /// <summary>
    /// Runs its body once, guarded by ObjectsShown. It attaches position and rotation feeds from
    /// PhysicalBindings, activates every created object, applies pre-behaviours and every queued
    /// binding, then refreshes the interaction, display-mode and search lists. Update calls it both
    /// when loading completes and when relationships are first loaded; the flag turns the second
    /// call into a no-op. DSS is read again on every call, even when the guard skips the rest.
    /// </summary>
    private void ShowObjects()
    {
        DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        if (!ObjectsShown)
        {
            ObjectsShown = true;
            // Set when any position or rotation feed is attached, so DSS is enabled at the end.
            bool ActivatedSlider = false;
            // We now add the relative placement, anything without a parent gets a placement component added
            foreach (ObjectIndex OI in Created)
            {
                // Every PhysicalBindings entry is scanned for each Created entry, so an object
                // listed twice under the same ID would get these components twice.
                foreach (KeyValuePair<int, PhysicalBinding> Bindings in PhysicalBindings)
                {
                    if (Bindings.Key == OI.ID)
                    {
                        // A non-empty Position string is the source key fed into DSS for a new
                        // Position property. The combined binding's offsets are copied from
                        // EnvBoundMin; for example, a minimum of (-10, 0, -5) gives offsets -10, 0
                        // and -5.
                        if (Bindings.Value.Position != "")
                        {
                            SharedProperty NewSV = OI.G.AddComponent<SharedProperty>();
                            NewSV.Name = "Position";
                            DataCore.GetCore().GetComponent<InteractionSystem>().UpdateListUnder(OI.G);
                            DSS.AddData(NewSV, Bindings.Value.Position, true);
                            PositionBindingCombined NewPB = OI.G.AddComponent<PositionBindingCombined>();
                            NewPB.xoffset = EnvBoundMin.x;
                            NewPB.yoffset = EnvBoundMin.y;
                            NewPB.zoffset = EnvBoundMin.z;
                            NewPB.PropertyName = "Position";
                            ActivatedSlider = true;
                        }
                        if (Bindings.Value.Rotation != "")
                        {
                            SharedProperty NewSV = OI.G.AddComponent<SharedProperty>();
                            NewSV.Name = "Rotation";
                            DataCore.GetCore().GetComponent<InteractionSystem>().UpdateListUnder(OI.G);
                            DSS.AddData(NewSV, Bindings.Value.Rotation, true);
                            RotationBindingCombined NewPB = OI.G.AddComponent<RotationBindingCombined>();
                            NewPB.PropertyName = "Rotation";
                            ActivatedSlider = true;
                        }
                    }
                }
                // Every created object is activated, whether or not it had a physical binding.
                OI.G.SetActive(true);
            }
            Debug.Log("Refreshing Interaction System Properties & Binding");
            string Total = "";
            foreach (ObjectIndex OI in Created)
            {
                Total += ", " + OI.ID + "=" + OI.G.name;
            }

            // Pre-behaviours run before any binding, and bindings run only after all loaded
            // objects are active, so the Created lookups in ApplyBinding see the full load list.
            ApplyPreBehaviours();

            foreach (BindingInstructions BI in ToBind)
            {
                ApplyBinding(BI);
            }

            InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
            if (IS != null)
            {
                IS.UpdateList();
            }
            if (ActivatedSlider)
            {
                DSS.enabled = true;
            }

            DataCore.GetCore().GetComponent<DisplayModeBase>().ReloadObjectList();

            SearchIndex.Refresh();
        }
    }

    /// <summary>
    /// Rebuilds the scene by calling ReloadAround with two empty strings, after logging at error
    /// level.
    /// </summary>
    private void ReloadEverything()
    {
        Debug.LogError("Reloading!");
        ReloadAround("", "");
    }

    /// <summary>
    /// Last server URL seen. It stays empty until Update first sees Srv, so that first sighting
    /// only records the URL.
    /// </summary>
    private string LastSrvName = "";
    // Update is called once per frame
    void Update()
    {

        // Check for the active server changing, reloading everything on a change
        if (Srv != null)
        {
            // The first URL is only stored; any later change triggers a full reload, and Reloaded
            // then stops AddRelationships from overwriting the progress texts.
            if (LastSrvName != "")
            {
                if (Srv.WebServerURL != LastSrvName)
                {
                    ReloadEverything();
                    Reloaded = true;
                    LastSrvName = Srv.WebServerURL;
                }
            }
            else
            {
                LastSrvName = Srv.WebServerURL;
            }
        }
        // VEFade holds the fade start time, with -1 meaning no fade. Alpha falls at twice the rate
        // of time: 0.25 s after the start, Fade is 0.5 and alpha 0.5; past 0.5 s the overlay is
        // hidden. A failure while setting the colour, such as a missing Image, ends the fade the
        // same way.
        if (VEFade != -1)
        {
            float Fade = (Time.time - VEFade) * 2.0f;
            if (Fade > 1)
            {
                VEFade = -1;
                VEUI.SetActive(false);
            }
            else
            {
                try
                {
                    VEUI.GetComponent<Image>().color = new Color(0, 0, 0, 1 - Fade);
                }
                catch
                {
                    VEFade = -1;
                    VEUI.SetActive(false);
                }
            }
        }
        // AllDone stops everything below, while the server check and the fade above keep running.
        if (AllDone)
        {
            return;
        }
        if (ServerName == "")
        {
            ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
        }
        // Load is called on every frame while a server URL is known, Initialised is false and
        // AroundAsset is positive; before initialising, without an asset, the rest of Update is
        // skipped.
        if (ServerName != "" && !Initialised && AroundAsset > 0)
        {
            Load();
        }
        else if (!Initialised)
        {
            return;
        }

        // Construction starts once, on the first frame VEDetails is non-empty.
        if (VEDetails != "" && !ConstructionStarted)
        {
            ConstructionStarted = true;
            StartConstruction(VEDetails);
        }
        // Load assets, finalise
        if (Loadable)
        {
            // Models are requested one per frame from the front of ObjectsPresent, and a new
            // request starts only while Loading is false. When the queue is empty and nothing is
            // loading, the scene is marked Complete and ShowObjects runs.
            if (!Loading && ObjectsPresent.Count == 0)
            {
                Loadable = false;
                Complete = true;
                ConnectionDetails.SetMessage("Building Scene");
                VEText.text = "Building Scene";
                Debug.Log("Load Complete!");
                ShowObjects();
            }
            else if (!Loading)
            {
                Loading = true;
                // An entry with a null Temporary is removed from the queue without a model
                // request.
                if (ObjectsPresent[0].Temporary != null)
                {
                    Debug.Log("Loading Model for " + ObjectsPresent[0].Name);
                    GetObjectModel(ObjectsPresent[0]);
                }
                ObjectsPresent.RemoveAt(0);
            }
        }

        // Add relationships on complete
        if (Complete && !RelationshipsAdded)
        {
            // RelationshipsAdded is set before LoadRelationships, so this block runs once; the
            // ShowObjects call here does nothing if the load-complete path already ran it.
            RelationshipsAdded = true;
            LoadRelationships(0);
            ShowObjects();
        }

        // The reveal waits for all four stages. On each frame while Faded is false, the waiting
        // objects are enabled and the environment list is loaded, and StartFade is called on any
        // frame where Faded is false or AwaitingFade is true.
        if (Complete && RelationshipsAdded && AlertsAdded && EnvironmentsLoaded)
        {
            if (!Faded)
            {
                foreach (GameObject G in EnableWhenDone)
                {
                    G.SetActive(true);
                }
                LoadEnvironmentList();
            }
            if (!Faded || AwaitingFade)
            {
                StartFade();
            }
            // DelayTimer uses -1 for unset. Once DSS is unsubscribed with data queued, the timer
            // starts; 1.5 s later DynamicPositions is cleared and the timer reset, which ends this
            // check.
            if (!DSS.Subscribed && DSS.DataList.Count > 0 && DynamicPositions)
            {
                if (DelayTimer == -1)
                {
                    DelayTimer = Time.time;
                }
                else
                {
                    if ((Time.time - DelayTimer) > 1.5f)
                    {
                        DynamicPositions = false;
                        DelayTimer = -1;
                    }
                }
            }
        }

        // Loading icons...
        if (LoadingIcons.Count > 0)
        {
            // Iterates backwards so RemoveAt does not shift entries not yet visited. Failed icons
            // are dropped with a warning, loaded ones are stored in the display mode's icon lookup
            // under their index, and pending ones are left for a later frame.
            for (int i = LoadingIcons.Count - 1; i >= 0; i--)
            {
                if (LoadingIcons[i].Req.Texture.Loaded == TextureHub.TextureBank.TexStatus.failed)
                {
                    Debug.LogWarning("Could not load icon for " + LoadingIcons[i].DMI.Name + " / " + LoadingIcons[i].Index);
                    LoadingIcons.RemoveAt(i);
                }
                else if (LoadingIcons[i].Req.Texture.Loaded == TextureHub.TextureBank.TexStatus.loaded)
                {
                    Debug.Log("Loaded " + LoadingIcons[i].DMI.Name + " Icon for Value " + LoadingIcons[i].Index);
                    LoadingIcons[i].DMI.IconLookup.Set(LoadingIcons[i].Index, "", LoadingIcons[i].Req.Texture.Tex);
                    LoadingIcons.RemoveAt(i);
                }
            }
        }
    }

    //////////////
    //
    // RELATIONSHIPS
    //
    /////////////



    private IEnumerator AddRelationships()
    {
        // Coroutine that finishes the scene in stages, setting a progress text and yielding a
        // frame between them. It builds the relationship type details, links related objects in
        // both directions, fixes placement and layers, then adds effects, occluder actions,
        // rigidbodies, display modes and property flows. Finally it starts texture loading and the
        // alert coroutine. RelationshipsAdded is set first, which stops Update's own relationship
        // trigger from firing.
        RelationshipsAdded = true;
        yield return 0;
        RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
        RelDetail[] Details = new RelDetail[Relationships.Count];
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Assigning Relationships");
            VEText.text = "Assigning Relationships";
        }
        yield return 0;
        int RelIndex = 0;
        // One RelDetail per relationship type, in the order of Relationships; DownName names the
        // forward direction and UpName the backward one.
        foreach (RelationInfo RI in Relationships)
        {
            RelDetail Det = new RelDetail();
            Det.Name = RI.Name;
            Det.Forwards = RI.DownName;
            Det.ForwardsString = RI.DownName;
            Det.Backwards = RI.UpName;
            Det.BackwardsString = RI.UpName;
            Det.Colour = RI.Colour;
            Det.ID = RI.ID;
            // Passes is a comma list of property IDs, turned into names at the same positions,
            // with blank or unknown IDs left null: 3,,9 with IDs 3 and 9 known gives name3, null,
            // name9. FlowVariables is assigned at the first non-blank entry. A non-numeric entry
            // ends parsing, but names already written stay, because FlowVariables holds the same
            // array.
            if (RI.Passes != "")
            {
                try
                {
                    string[] Cut = RI.Passes.Split(',');
                    string[] Passes = new string[Cut.Length];
                    int Pos = -1;
                    foreach (string CC in Cut)
                    {
                        Pos++;
                        if (CC != "")
                        {
                            string XX = "";
                            int ZZ = int.Parse(CC);
                            foreach (PropertyInfo PP in PropertyList)
                            {
                                if (PP.ID == ZZ)
                                {
                                    XX = PP.Name;
                                    break;
                                }
                            }
                            if (XX != "")
                            {
                                Passes[Pos] = XX;
                            }
                            Det.FlowVariables = Passes;
                        }
                    }

                }
                catch
                { }
            }
            // Any type other than physical is drawn thin.
            if (RI.TypeName != "physical")
            {
                Det.Thin = true;
            }
            Details[RelIndex] = Det;
            RelIndex++;
        }
        RD.Relationships = Details;

        Debug.Log("There are " + Relations.Count + " Relationships To Be Added Across " + Created.Count + " Objects");
        int Failed = 0;
        // Each relation finds both of its ends in Created by ID, and the scan stops once both are
        // known.
        foreach (RelInfo RI in Relations)
        {
            GameObject Left = null, Right = null;
            foreach (ObjectIndex OI in Created)
            {
                if (OI.ID == RI.from)
                {
                    Left = OI.G;
                }
                if (OI.ID == RI.to)
                {
                    Right = OI.G;
                }
                if (Left != null && Right != null)
                {
                    break;
                }
            }
            // A type of 0 skips the relation without counting it as failed. An unknown type is
            // logged, and a relation with a missing end adds to Failed.
            if (RI.type != 0)
            {
                RelationInfo Link = null;
                foreach (RelationInfo Test in Relationships)
                {
                    if (Test.ID == RI.type)
                    {
                        Link = Test;
                        break;
                    }
                }
                if (Link == null)
                {
                    Debug.LogError("ERROR - Relationship Information Not Found For " + RI.type);
                }
                else
                {
                    if (Left != null && Right != null)
                    {

                        // Duplicates are checked only on the from side, by target and relationship
                        // name. A new relation adds a pair: the from object with Forwards false
                        // and the to object with Forwards true.
                        bool Found = false;
                        RelatedTo[] RTS = Left.GetComponents<RelatedTo>();
                        foreach (RelatedTo RT in RTS)
                        {
                            if (RT.Target == Right)
                            {
                                if (RT.Relationship == Link.Name)
                                {
                                    Found = true;
                                    break;
                                }
                            }
                        }

                        if (!Found)
                        {
                            RelatedTo Relation = Left.AddComponent<RelatedTo>();
                            Relation.Target = Right;
                            Relation.Relationship = Link.Name;
                            Relation.Forwards = false;

                            RelatedTo Relation2 = Right.AddComponent<RelatedTo>();
                            Relation2.Target = Left;
                            Relation2.Relationship = Link.Name;
                            Relation2.Forwards = true;


                            GameObject FromAnchor = null;
                            string[] Words = Link.Name.ToUpper().Split(' ');
                            GameObject ToAnchor = GetAnchor(Right, true, Link.Name);
                            FromAnchor = GetAnchor(Left, false, Link.Name);

                            if (ToAnchor != null && FromAnchor != null)
                            {
                            }
                        }
                    }
                    else
                    {
                        Failed++;
                    }
                }

            }
        }
        if (Failed > 0)
        {
            Debug.Log("Failed to add relationships across " + Failed + " assets.");
        }
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Finalising World Sizing");
            VEText.text = "Finalising World Sizing";
        }
        yield return 0;
        // Correct for World position
        CorrectPlacement();

        // Layers are applied after placement, to every created object and its children.
        foreach (ObjectIndex OI in Created)
        {
            SetChildLayers(OI.G, LayerNumber);
        }
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Preparing Effects");
            VEText.text = "Preparing Effects";
        }
        yield return 0;
        // Behaviours run only when EnableEffects is set.
        if (EnableEffects == true)
        {
            ApplyBehaviours();
        }
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Preparing Scene Data");
            VEText.text = "Preparing Scene Data";
        }
        yield return 0;
        // Every Created entry matching an occluder ID gets a Look Inside action carrying that ID
        // and the object's name.
        foreach (int N in Occluders)
        {
            foreach (ObjectIndex OI in Created)
            {
                if (OI.ID == N)
                {
                    OpenChildren NewOC = OI.G.AddComponent<OpenChildren>();
                    NewOC.Name = "Look Inside";
                    NewOC.AssetName = OI.G.name;
                    NewOC.ARDIID = N;
                }
            }
        }
        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
        if (IS != null)
        {
            IS.UpdateList();
        }
        SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();
        if (SI != null)
        {
            SI.Reload();
        }
        // RequestDetails runs as its own coroutine, and this one carries on without waiting for
        // it.
        StartCoroutine(RequestDetails(null));

        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Optimising Scene");
            VEText.text = "Optimising Scene";
        }
        yield return 0;

        // With InPlaceLoading at zero, every collider under every created object gets a kinematic
        // Rigidbody with mass 0, reusing any existing one. Otherwise only the last Created entry
        // is processed, so Created must not be empty. Kinematic bodies are not moved by the
        // physics simulation.
        if (InPlaceLoading == 0)
        {
            foreach (ObjectIndex OI in Created)
            {
                Collider[] Cols = OI.G.GetComponentsInChildren<Collider>();
                for (int idx = 0; idx < Cols.Length; idx++)
                {
                    Rigidbody RB = Cols[idx].GetComponent<Rigidbody>();
                    if (RB == null)
                    {
                        RB = Cols[idx].gameObject.AddComponent<Rigidbody>();
                    }
                    RB.mass = 0;
                    RB.isKinematic = true;
                }
            }
        }
        else
        {
            Collider[] Cols = Created[Created.Count - 1].G.GetComponentsInChildren<Collider>();
            for (int idx = 0; idx < Cols.Length; idx++)
            {
                Rigidbody RB = Cols[idx].GetComponent<Rigidbody>();
                if (RB == null)
                {
                    RB = Cols[idx].gameObject.AddComponent<Rigidbody>();
                }
                RB.mass = 0;
                RB.isKinematic = true;
            }
        }

        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

        if (DMB != null)
        {
            DMB.ReloadObjectList();
            DMB.ProcessSubModes();
        }

        // Any exception from the property flow manager is caught here, so texture and alert
        // loading still start.
        try
        {
            PropertyFlowManager PFM = DataCore.GetCore().GetComponent<PropertyFlowManager>();
            if (PFM != null)
            {
                PFM.Apply();
            }
        }
        catch { }

        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Loading Textures");
            VEText.text = "Loading Textures";
        }
        yield return 0;

        // TextureLoading is raised just before LoadTextures, and IsLoading is cleared before the
        // alert coroutine starts, without waiting for the alerts.
        TextureLoading = true;
        LoadTextures();

        IsLoading = false;
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Loading Alerts");
            VEText.text = "Loading Alerts";
        }
        StartCoroutine(LoadAlerts());
    }
}
