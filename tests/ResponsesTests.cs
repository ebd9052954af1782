/*
 * Xunit tests that build small Unity scenes in code, step them with EngineLoop and check what
 * kinematic, billboard, animation, binding and display components do to transforms, materials,
 * animation states and property-bus values. Most tests start from Engine.Fresh, directly or
 * through BusScene; the timing checks treat its argument as seconds per frame. BusScene loads the
 * Virtual Environment, and Variable registers each asset's SharedVariable with
 * InteractionSystem.ISys. A typical test builds its parts and runs a frame or two so the
 * components start and read their starting state. It then changes the inputs, runs more frames and
 * asserts, with Part, MainCamera, Clip and Tint as shared builders and readers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public partial class ResponsesTests {
    /// <summary>
    /// Parents first with worldPositionStays false and sets the world position afterwards, so `at`
    /// is always a world position, even under a moved or rotated parent; the local position is
    /// whatever places the object there.
    /// </summary>
    static GameObject Part(string name, Vector3 at, Transform parent = null) {
        var g = new GameObject(name);
        if (parent != null) g.transform.SetParent(parent, false);
        g.transform.position = at;
        return g;
    }

    /// <summary>
    /// The MainCamera tag is what Unity's Camera.main looks up, so components that ask for the main
    /// camera get this one.
    /// </summary>
    static Camera MainCamera(Vector3 at) {
        var cam = new GameObject("Main Camera").AddComponent<Camera>();
        cam.gameObject.tag = "MainCamera";
        cam.transform.position = at;
        return cam;
    }

    /// <summary>
    /// Five linkages share one target. After a first frame, the target moves from 5 away to
    /// (6,3,8), the cylinder drops from 100% to 25% and the flat part's parent turns 90 degrees
    /// about Y. The stretcher is expected to scale z by the new distance over the old, √109/5 ≈
    /// 2.088. The locked part takes only the target's y, giving (3,3,0), and the rod sits at 2 ×
    /// 0.25 = 0.5. (0,0,2) turned 90 degrees about Y lands at (2,0,0), still 2 from the arm.
    /// </summary>
    [Fact]
    public void LinkagesHoldTheirConstraintsAfterTheDriverMoves() {
        Engine.Fresh();
        GameObject target = Part("Target", new Vector3(0, 0, 5));
        var point = Part("Pointer", Vector3.zero).AddComponent<KinPointTowards>();
        point.Target = target;
        var stretch = Part("Stretcher", Vector3.zero).AddComponent<KinStretchTowards>();
        stretch.Target = target; stretch.Axis = KinStretchTowards.StretchAxis.ZAxis;
        var lockAxis = Part("Locked", new Vector3(3, 0, 0)).AddComponent<LockAxis>();
        lockAxis.Target = target.transform;
        var cylinder = Part("Cylinder", Vector3.zero).AddComponent<CylinderStroke>();
        cylinder.Rod = Part("Rod", Vector3.zero, cylinder.transform);
        cylinder.Rod.transform.localPosition = new Vector3(0, 0, 2);
        cylinder.Percentage = 100;
        GameObject parent = Part("Arm", Vector3.zero);
        var flat = Part("Flat", new Vector3(0, 0, 2)).AddComponent<MaintainFlatVector>();
        flat.Parent = parent;
        // The expected stretch ratio and rod stroke are measured from the set-up state, so this
        // frame has to run before anything moves.
        EngineLoop.RunFrames(1);

        target.transform.position = new Vector3(6, 3, 8);
        cylinder.Percentage = 25;
        parent.transform.rotation = Quaternion.Euler(0, 90, 0);
        EngineLoop.RunFrames(1);

        // The pointer sits at the origin, so the target's position is also the direction it must
        // face.
        Assert.True(Vector3.Angle(point.transform.forward, target.transform.position) < 0.1f);
        Assert.Equal(new Vector3(6, 3, 8).magnitude / 5f, stretch.transform.localScale.z, 3);
        Assert.Equal(new Vector3(3, 3, 0), lockAxis.transform.position);
        Assert.Equal(0.5f, cylinder.Rod.transform.localPosition.z, 4);
        Assert.True((flat.transform.position - new Vector3(2, 0, 0)).magnitude < 1e-3f);
        Assert.Equal(2f, (flat.transform.position - parent.transform.position).magnitude, 3);
    }

    /// <summary>
    /// Hinged parts on a boom, a barrel-and-rod cylinder, a turner, a rocker with a crank, an
    /// inverted stretching ram, two absolute-angle sensors and an angle-solved elbow all have their
    /// drivers moved at once, then are checked after three frames.
    /// </summary>
    [Fact]
    public void HingedPartsKeepTheirAbsoluteAnglesAndCylindersFollowTheirEnds() {
        Engine.Fresh();
        GameObject boom = Part("Boom", Vector3.zero);
        var hold = Part("Bucket", new Vector3(0, 0, 3), boom.transform).AddComponent<HoldAbsoluteAngle>();
        hold.Amount = 30;
        var level = Part("Level", new Vector3(0, 0, 5), boom.transform).AddComponent<AbsoluteAngleSingle>();
        level.Angle = 10;
        GameObject end = Part("RodEnd", new Vector3(0, 0, 4));
        var cyl = Part("Barrel", Vector3.zero).AddComponent<CylinderMove>();
        cyl.ConnectedTo = end.transform; cyl.RodEnd = end.transform;
        cyl.Rod = Part("Rod", new Vector3(0, 0, 1), cyl.transform).transform;
        var turn = Part("Turner", new Vector3(2, 0, 0)).AddComponent<KinTurnTowards>();
        turn.Target = end;
        var joint = Part("Rocker", new Vector3(0, 0, -10)).AddComponent<KinJointSolver2>();
        joint.LocalPoint = Part("Plug", new Vector3(-2, 0, -10), joint.transform).transform;
        GameObject crank = Part("Crank", new Vector3(4, 0, -10));
        joint.RotatingPoint = Part("CrankPin", new Vector3(4, 0, -7), crank.transform).transform;
        joint.Link = Part("Link", new Vector3(4, 0, -7));
        GameObject frame = Part("Frame", new Vector3(0, -5, 0));
        GameObject anchor = Part("Anchor", new Vector3(0, -5, 3));
        var ram = Part("Ram", new Vector3(0, -5, 0), frame.transform).AddComponent<CylinderStretch>();
        ram.ConnectedTo = ram.RodEnd = anchor.transform; ram.Invert = true;
        ram.Rod = Part("Piston", new Vector3(0, -5, 1), ram.transform).transform;
        var tube = Part("Tube", new Vector3(0, 8, 0));
        var flatSensor = Part("Sensor0", new Vector3(0, 8, 0), tube.transform).AddComponent<AbsoluteAngle>();
        var tiltSensor = Part("Sensor10", new Vector3(0, 8, 1), tube.transform).AddComponent<AbsoluteAngle>();
        tiltSensor.Pitch = 10;
        var elbow = Part("Elbow", new Vector3(0, 0, 20)).AddComponent<KinAngleSolver>();
        elbow.HingePointLocal = Part("ElbowPin", new Vector3(0, -2, 20), elbow.transform).transform;
        elbow.HingePointRemote = Part("RamEye", new Vector3(0, 4, 23)).transform;
        elbow.HingedObject = Part("Stick", new Vector3(0, 0, 24), elbow.transform).AddComponent<HoldAbsoluteAngle>().transform;
        // Two frames settle the set-up before the level's and the tilt sensor's world rotations
        // are taken as baselines; the later checks compare against these rather than against fixed
        // angles.
        EngineLoop.RunFrames(2);
        Quaternion levelFlat = level.transform.rotation;
        Quaternion tilted = tiltSensor.transform.rotation;

        boom.transform.rotation = Quaternion.Euler(-20, 0, 0);
        end.transform.position = new Vector3(0, 3, 6);
        // The crank pin is the crank's child, so moving the crank carries the pin from (4,0,-7) to
        // (3,0,-6).
        crank.transform.position = new Vector3(3, 0, -9);
        anchor.transform.position = new Vector3(3, -5, 3);
        tube.transform.rotation = Quaternion.Euler(-25, 0, 0);
        elbow.HingePointRemote.position = new Vector3(0, 8, 26);   // the ram extends past the link: the arm lines up with it
        EngineLoop.RunFrames(3);

        // The ram's barrel starts 3 from the anchor with its piston 1 along, so (3 − 1) / 2 = 1
        // leaves the piston scale unchanged. After the anchor moves, the distance is √(3² + 3²) =
        // √18 ≈ 4.243, and (4.243 − 1) / 2 ≈ 1.621 is the expected scale.
        Assert.True(Vector3.Angle(ram.transform.forward, anchor.transform.position - ram.transform.position) < 0.1f);
        Assert.Equal((Mathf.Sqrt(18) - 1f) / 2f, ram.Rod.localScale.y, 3);   // stretched by the travel beyond the barrel
        Assert.True(Quaternion.Angle(tilted, tiltSensor.transform.rotation) < 0.1f);   // absolute: the tube's tilt doesn't turn it
        // The sensors differ only by the tilt sensor's Pitch of 10, and the 10-degree gap between
        // them is expected to survive the tube's −25-degree turn.
        Assert.Equal(10f, Quaternion.Angle(flatSensor.transform.rotation, tiltSensor.transform.rotation), 2);
        // The elbow sits at (0,0,20) and the remote pin has moved to (0,8,26), a reach of (0,8,6)
        // of length 10. The local pin must stay 2 from the elbow and lie along that reach, which
        // leaves 10 − 2 = 8 to the remote pin.
        Vector3 pin = elbow.HingePointLocal.position - elbow.transform.position, reach = elbow.HingePointRemote.position - elbow.transform.position;
        Assert.Equal(2f, pin.magnitude, 3);
        Assert.True(Vector3.Angle(pin, reach) < 0.1f);
        Assert.Equal(8f, (elbow.HingePointRemote.position - elbow.HingePointLocal.position).magnitude, 3);
        // The unit reach is (0,0.8,0.6), so Asin(0.6) ≈ 36.87 degrees, and the stick's Amount is
        // expected at −36.87 − 90 ≈ −126.87.
        Assert.Equal(-Mathf.Asin(0.6f) * Mathf.Rad2Deg - 90f, elbow.HingedObject.GetComponent<HoldAbsoluteAngle>().Amount, 2);   // the stick held at the link's angle

        // An up vector whose y is −0.5 points 120 degrees from world up; the boom's −20-degree
        // pitch does not enter the expected value.
        Assert.Equal(-0.5f, hold.transform.up.y, 3);
        Assert.True(Quaternion.Angle(levelFlat, level.transform.rotation) < 0.1f);
        Assert.True(Vector3.Angle(cyl.transform.forward, end.transform.position) < 0.1f);
        // The expected rod travel is (distance to the rod end − 1) / 3. At the start, (4 − 1) / 3
        // = 1 matches the rod's local z of 1; after the end moves to (0,3,6), it is (√45 − 1) / 3
        // ≈ 1.903.
        Assert.Equal((end.transform.position.magnitude - 1f) / 3f, cyl.Rod.localPosition.z, 3);
        Assert.True(Vector3.Angle(turn.transform.forward, end.transform.position - turn.transform.position) < 0.1f);
        // The rocker's local point started 2 from the rocker and must stay so, while also lying 3
        // from the crank's new position (3,0,-9); its solved position has to meet both distances.
        Assert.Equal(2f, (joint.LocalPoint.position - joint.transform.position).magnitude, 3);
        Assert.Equal(3f, (joint.LocalPoint.position - crank.transform.position).magnitude, 3);
    }

    /// <summary>
    /// RightArrow is held for 120 frames, with a one-frame DownArrow press after the first 60. The
    /// expected values are 5 degrees on the jaw's local x and the cab's Amount raised from 10 to
    /// 15. This fits each half of the hold moving one bone by 5.
    /// </summary>
    [Fact]
    public void BoneKeysTweakAPlainBoneAndALevelledOne() {
        Engine.Fresh();
        GameObject body = Part("Body", Vector3.zero);
        GameObject plain = Part("Jaw", Vector3.zero, body.transform);
        GameObject levelled = Part("Cab", Vector3.zero, body.transform);
        // Rolled 90 degrees about Z, the cab's right vector starts out along the body's up.
        levelled.transform.localRotation = Quaternion.Euler(0, 0, 90);
        levelled.AddComponent<KinLevelOut>().Amount = 10;
        var bones = body.AddComponent<BoneController>();
        bones.Bones = new[] {
            new BoneController.BoneControlSetup { Name = "Jaw", Bone = plain, Axis = BoneController.BoneControlSetup.BAxis.XAxis },
            new BoneController.BoneControlSetup { Name = "Cab", Bone = levelled, Axis = BoneController.BoneControlSetup.BAxis.YAxis } };
        EngineLoop.RunFrames(1);
        Input.SetKey(KeyCode.RightArrow, true);
        EngineLoop.RunFrames(60);
        Input.SetKey(KeyCode.DownArrow, true);
        EngineLoop.RunFrames(1);
        Input.SetKey(KeyCode.DownArrow, false);
        EngineLoop.RunFrames(59);
        Input.SetKey(KeyCode.RightArrow, false);
        // The body is turned after the keys are released and before the last two frames, so the
        // cab's final check is taken in world space under a pitched and yawed body.
        body.transform.rotation = Quaternion.Euler(-15, 40, 0);
        EngineLoop.RunFrames(2);

        Assert.Equal(5f, plain.transform.localEulerAngles.x, 1);
        Assert.Equal(15f, levelled.GetComponent<KinLevelOut>().Amount, 1);
        // Asin of −right.y is the world tilt of the cab's right axis; it is expected to equal the
        // Amount of 15 while the body has its own −15-degree pitch.
        Assert.Equal(15f, Mathf.Asin(-levelled.transform.right.y) * Mathf.Rad2Deg, 1);
    }

    /// <summary>
    /// The camera starts in front of the origin and moves to (10,10,0). The full billboard and the
    /// simple label must face its position directly. The Y-pivot one may only yaw, so its forward
    /// is the level part of that direction, (1,0,0), with no y.
    /// </summary>
    [Fact]
    public void BillboardsFaceTheCameraWholeOrAboutOneAxis() {
        Engine.Fresh();
        Camera cam = MainCamera(new Vector3(0, 0, -10));
        var full = Part("Full", Vector3.zero).AddComponent<SymetricalBillboard>();
        var yaw = Part("Yaw", Vector3.zero).AddComponent<PivotTrack>();
        yaw.PivotOn = PivotTrack.PivotAxisName.PivotOnY;
        var spin = Part("Sign", Vector3.zero).AddComponent<FaceCamera>();
        spin.Face = FaceCamera.FacingMode.spinonx;
        var label = Part("Label", Vector3.zero).AddComponent<SimpleFaceCamera>();
        EngineLoop.RunFrames(1);

        cam.transform.position = new Vector3(10, 10, 0);
        EngineLoop.RunFrames(1);

        Assert.True(Vector3.Angle(full.transform.forward, cam.transform.position) < 0.1f);
        Assert.True(Vector3.Angle(label.transform.forward, cam.transform.position) < 0.1f);
        Assert.True(Vector3.Angle(yaw.transform.forward, Vector3.right) < 0.1f);
        Assert.Equal(0f, yaw.transform.forward.y, 4);
        // The spin-on-X sign is checked with the camera level on the x axis, where its expected
        // forward is straight along +x.
        cam.transform.position = new Vector3(10, 0, 0);
        EngineLoop.RunFrames(1);
        Assert.True(Vector3.Angle(spin.transform.forward, Vector3.right) < 0.1f);
    }

    /// <summary>
    /// The follow and crawl behaviours are applied the way the environment applies them: Apply is
    /// called on plain objects that carry only the settings and the GameObject.
    /// </summary>
    [Fact]
    public void FollowerKeepsItsOffsetAndACrawlerAdvancesWithItsProperty() {
        BusScene();
        GameObject leader = Variable("Shearer", "Chainage", "0").gameObject;
        // FollowAsset finds the leader by this ARDIID, given to it as the string "7".
        leader.GetComponent<Identity>().ARDIID = 7;
        GameObject cable = Variable("Cable", "Slack", "0").gameObject;
        // The environment's behaviours as OEB applies them from the asset's XML.
        new FollowAsset { gameObject = cable, Asset = "7", Offset = "0,1,-2", ROffset = "0,90,0", MatchRotation = "1" }.Apply();
        SharedVariable ram = Variable("Roof Support #3", "Ram", "500");
        ram.Maximum = 1000;
        ram.transform.position = new Vector3(5, 0, 0);
        // CrawlWithProperty watches the support's Ram value, which starts at 500 of a Maximum of
        // 1000.
        new CrawlWithProperty { gameObject = ram.gameObject, PropertyName = "Ram" }.Apply();
        // A path along the supports' "Sequence" chain, relationship and property named by their ids in the site's configuration.
        var ardi = DataCore.GetCore().GetComponent<ARDIServer>();
        ardi.ARDIRelationships.Add(new ARDIServer.Rel { Name = "Sequence", ID = 4 });
        ardi.ARDIProperties.Add(new ARDIServer.Prop { Name = "Travel", ID = 12 });
        GameObject last = null;
        // The count runs down so that each support links through RelatedTo "Sequence" to the one
        // made just before it. Support 2 links to 3 and support 1 to 2, a chain 21 → 22 → 23 by
        // ARDIID.
        for (int i = 3; i >= 1; i--) {
            GameObject support = Variable("Support " + i, "Leg", "0").gameObject;
            support.GetComponent<Identity>().ARDIID = 20 + i;
            support.transform.position = new Vector3(10 * i, 0, -10);
            if (last != null) { var link = support.AddComponent<RelatedTo>(); link.Relationship = "Sequence"; link.Target = last; }
            last = support;
        }
        SharedVariable travel = Variable("Shuttle", "Travel", "0");
        travel.Maximum = 100;
        // StartingAsset 21 is support 1, and the relationship and the based-on property are given
        // by the ids 4 and 12 registered on ARDIServer above, not by name.
        new FollowARelationship { gameObject = travel.gameObject, StartingAsset = 21, Relationship = "4", BasedOnProperty = "[12]", Offset = "0,1,0" }.Apply();
        leader.transform.position = new Vector3(5, 0, 5);
        leader.transform.rotation = Quaternion.Euler(0, 30, 0);
        EngineLoop.RunFrames(1);

        // The offset (0,1,−2) is added to the leader's (5,0,5) without the leader's 30-degree yaw,
        // giving (5,1,3), while the rotation offset adds 90 to that yaw for 120.
        Assert.Equal(new Vector3(5, 1, 3), cable.transform.position);
        Assert.Equal(120f, cable.transform.eulerAngles.y, 2);
        // Following the leader is expected to have added IgnorePosition to it.
        Assert.NotNull(leader.GetComponent<IgnorePosition>());
        EngineLoop.RunFrames(1);
        ram.Set("400");   // the ram draws in: the support steps forward by the travel
        EngineLoop.RunFrames(1);
        ram.Set("450");   // pushing out again leaves it where it is
        EngineLoop.RunFrames(1);
        ram.Set("300");
        EngineLoop.RunFrames(1);
        // The two draw-ins, 500 to 400 and 450 to 300, add up to 250, and the expected step along
        // z is 25, a tenth of that; the push-out from 400 to 450 adds nothing.
        Assert.Equal(new Vector3(5, 0, 25), ram.transform.position);
        travel.Set("75");   // three quarters along the chain of three
        // The chain runs at x = 10, 20 and 30, so 75% of the way is 25, and the offset lifts it to
        // y 1. The position is checked straight after Set, with no frame between.
        Assert.Equal(new Vector3(25, 1, -10), travel.transform.position);
    }

    /// <summary>
    /// With 0.5 given to Engine.Fresh, three frames move the offset by 3 × 0.5 × speed 2 = 3 along
    /// the direction (1,0), which is what the first check expects.
    /// </summary>
    [Fact]
    public void TexturesAndShaderFloatsScrollWithTime() {
        Engine.Fresh(0.5f);
        GameObject flow = GameObject.CreatePrimitive(PrimitiveType.Quad);
        var move = flow.AddComponent<TextureMove>();
        move.speed = 2; move.direction = new Vector2(1, 0);
        GameObject holo = GameObject.CreatePrimitive(PrimitiveType.Quad);
        holo.AddComponent<HolographicTexture>();
        GameObject spin = GameObject.CreatePrimitive(PrimitiveType.Quad);
        spin.AddComponent<SpinDistortion>();
        EngineLoop.RunFrames(3);
        // The base reading is taken after three frames, so the check measures only the scroll of
        // the next three.
        float before = flow.GetComponent<MeshRenderer>().sharedMaterial.GetTextureOffset("_MainTex").x;
        EngineLoop.RunFrames(3);

        Assert.Equal(before + 3f, flow.GetComponent<MeshRenderer>().sharedMaterial.GetTextureOffset("_MainTex").x, 3);
        // The holographic float cycles every 4 seconds of Time.time, and the noise offset tracks
        // Time.time itself; both are read from each object's own material instance.
        Assert.Equal((Time.time / 4f) % 1f, holo.GetComponent<MeshRenderer>().material.GetFloat("_Movement"), 4);
        Assert.Equal(Time.time, spin.GetComponent<MeshRenderer>().material.GetTextureOffset("_NoiseTex").x, 4);
        Object.Destroy(move);   // the flow stops back at its base offset
        EngineLoop.RunFrames(1);
        Assert.Equal(Vector2.zero, flow.GetComponent<MeshRenderer>().sharedMaterial.GetTextureOffset("_MainTex"));
    }

    /// <summary>
    /// At 0.05 seconds a frame, 20 frames are one second of a take whose keys sit at indexes 0 and
    /// 2 and whose TotalTime is 2. Each channel is therefore expected halfway: 45 of 90 degrees, 2
    /// of 4 along x, and a scale of 2 between 1 and 3.
    /// </summary>
    [Fact]
    public void FbxTakeAnimatesThePartsOverTime() {
        Engine.Fresh(0.05f);
        GameObject root = Part("Machine", Vector3.zero);
        GameObject arm = Part("Arm", Vector3.zero, root.transform);
        var builder = new Lamination.LanimBuilder();
        Lamination.ChannelBuilder turn = builder.AddChannel("Arm/Rotate:Y");
        turn.Keyframes[0] = 0; turn.Keyframes[2] = 90;
        // A channel named without a path drives the Laminator's own object, which is why the
        // root's local x is checked.
        Lamination.ChannelBuilder slide = builder.AddChannel("Translate:X");
        slide.Keyframes[0] = 0; slide.Keyframes[2] = 4;
        Lamination.ChannelBuilder grow = builder.AddChannel("Arm/Scale:X");
        grow.Keyframes[0] = 1; grow.Keyframes[2] = 3;
        // Asking again for an existing channel name gives back the same builder, not a second
        // channel.
        Assert.Same(turn, builder.AddChannel("Arm/Rotate:Y"));
        Assert.True(builder.Valid());
        var lam = root.AddComponent<Laminator>();
        lam.anim = builder.Create();
        lam.Speed = 1;
        EngineLoop.RunFrames(20);

        Assert.Equal(2f, lam.anim.TotalTime);
        Assert.Equal(45f, arm.transform.localEulerAngles.y, 1);
        Assert.Equal(2f, root.transform.localPosition.x, 2);
        Assert.Equal(new Vector3(2, 1, 1), arm.transform.localScale);
        // Forty more frames take the play to 3 seconds, past the take's end. The arm rests at the
        // last key of 90 and the Speed is expected to drop to 0.
        EngineLoop.RunFrames(40);
        Assert.Equal(90f, arm.transform.localEulerAngles.y, 1);
        Assert.Equal(0f, lam.Speed);

        // A take in an ASCII FBX: the part's channel is keyed over one second of the take's reference time.
        GameObject model = FBXCreator.CreateFromText(Engine.FbxWithTake);
        Laminator take = model.GetComponent<Laminator>();
        take.Speed = 1;
        // Ten frames at 0.05 seconds are half a second of the imported take.
        EngineLoop.RunFrames(10);
        Assert.Equal(2f, model.transform.Find("Slide").localPosition.x, 2);
    }

    /// <summary>
    /// The pipe is the unit cube, spanning −0.5 to 0.5 on each axis. Stretching along z to the
    /// points 4 and 8 is expected to give a mesh from z 0 to 8 with its x extent unchanged at 0.5.
    /// A child named Front is placed at the last point, and its own mesh ends at its origin.
    /// </summary>
    [Fact]
    public void StretchedModelAndTrailMeshesAreBuiltFromTheSlice() {
        Engine.Fresh(0.5f);
        GameObject pipe = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pipe.name = "Pipe";
        var stretch = pipe.AddComponent<StretchModel>();
        stretch.Axis = new Vector3(0, 0, 1);
        stretch.StretchPoints.Add(new Vector3(0, 0, 4));
        stretch.StretchPoints.Add(new Vector3(0, 0, 8));
        GameObject mover = GameObject.CreatePrimitive(PrimitiveType.Cube);
        mover.name = "Mover";
        mover.AddComponent<Trailer>();
        EngineLoop.RunFrames(1);
        // The mover steps from z 1 to 4, three frames at each, so the trail's expected span is
        // −0.5 to 4.5: the cube's half-depth beyond its start at 0 and beyond its last position at
        // 4.
        for (int i = 1; i <= 4; i++) { mover.transform.position = new Vector3(0, 0, i); EngineLoop.RunFrames(3); }

        Mesh stretched = pipe.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal("Pipe Stretch", stretched.name);
        Assert.Equal(0f, stretched.bounds.min.z, 3);
        Assert.Equal(8f, stretched.bounds.max.z, 3);
        Assert.Equal(0.5f, stretched.bounds.max.x, 3);
        Assert.Equal(new Vector3(0, 0, 8), pipe.transform.Find("Front").position);
        Assert.Equal(0f, pipe.transform.Find("Front").GetComponent<MeshFilter>().sharedMesh.bounds.max.z, 3);
        // Reapply is called directly after the last point is edited, with no frame between, and
        // both the mesh and Front are expected to follow.
        stretch.StretchPoints[stretch.StretchPoints.Count - 1] = new Vector3(0, 0, 11);   // the run lengthens
        stretch.Reapply();
        Assert.Equal(11f, pipe.GetComponent<MeshFilter>().sharedMesh.bounds.max.z, 3);
        Assert.Equal(new Vector3(0, 0, 11), pipe.transform.Find("Front").position);
        // The trail mesh belongs to an object the test does not hold, so it is found among all
        // MeshFilters by name: the mover's name plus " Trail".
        Mesh trail = Object.FindObjectsOfType<MeshFilter>().Select(f => f.sharedMesh).First(m => m != null && m.name == "Mover Trail");
        Assert.Equal(-0.5f, trail.bounds.min.z, 3);
        Assert.Equal(4.5f, trail.bounds.max.z, 3);
        Assert.True(trail.triangles.Length > 0);
    }

    /// <summary>
    /// Only mesh data is used, with no scene set up. The cube's y runs from −0.5 to 0.5, so a
    /// Percentage of 0.75 puts the cut at y 0.25, the expected OffsetLength. The piece asked for
    /// with true is the 0.25 above the cut, and the piece asked for with false is the 0.75 below
    /// it.
    /// </summary>
    [Fact]
    public void SliceOutlineWeldsOnlyWhenSmoothingAndPartsSplitAtTheCut() {
        Mesh cube = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;
        var slice = new Slicing.ModelSlice { mesh = cube, Percentage = 0.75f, Axis = Vector3.up, Smoothing = false };
        Slicing.Outline hard = slice.GetOutline();
        slice.Smoothing = true;
        Slicing.Outline smooth = slice.GetOutline();

        Assert.Equal(0.25f, hard.OffsetLength, 4);
        // Without smoothing, each edge keeps its own two vectors. With smoothing, the outline has
        // fewer vectors, all flattened to y 0 and with unit normals.
        Assert.Equal(hard.Edges.Length * 2, hard.Vectors.Length);
        Assert.True(smooth.Vectors.Length < hard.Vectors.Length);
        Assert.All(smooth.Vectors, v => Assert.Equal(0f, v.y, 4));
        Assert.All(smooth.Normals, n => Assert.Equal(1f, n.magnitude, 3));
        Assert.Equal(0.25f, slice.GetPartMesh(true).bounds.size.y, 3);
        Assert.Equal(0.75f, slice.GetPartMesh(false).bounds.size.y, 3);
    }

    /// <summary>
    /// Loads the Virtual Environment so the indicator switching has its scene. A child of an object
    /// tagged "Indicator" is expected hidden after the first frame, shown with its parent by
    /// IndicatorVis.On, and hidden again with it by one frame of LeftShift.
    /// </summary>
    [Fact]
    public void IndicatorsShowAndHideTogetherByCallOrKey() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        GameObject tag = Part("Tag", Vector3.zero);
        tag.tag = "Indicator";
        GameObject label = Part("Label", Vector3.zero, tag.transform);
        EngineLoop.RunFrames(1);
        Assert.False(IndicatorVis.IsVisible());
        Assert.False(label.activeSelf);

        IndicatorVis.On();
        EngineLoop.RunFrames(1);
        Assert.True(tag.activeSelf && label.activeSelf);
        Input.SetKey(KeyCode.LeftShift, true);
        EngineLoop.RunFrames(1);
        // The key is released before the checks, so the hide must already have happened in the
        // frame the key was held.
        Input.SetKey(KeyCode.LeftShift, false);
        Assert.False(IndicatorVis.IsVisible());
        Assert.False(tag.activeSelf || label.activeSelf);
    }

    [Fact]
    public void VibrationOscillatesAndTextMeshesFollowTheirStrings() {
        // At 0.25 seconds a frame, the eight sampled frames cover two seconds. The midpoint of the
        // lowest and highest heights is expected at the pump's starting y of 3, so the shake
        // centres on where it began.
        Engine.Fresh(0.25f);
        var spin = Part("Fan", Vector3.zero).AddComponent<VibrateResponse>();
        spin.amount = 2; spin.speed = 1;
        var shake = Part("Pump", new Vector3(0, 3, 0)).AddComponent<VibratePosResponse>();
        shake.amount = 0.5f; shake.speed = 1;
        var text = Part("Readout", Vector3.zero).AddComponent<TextUpdateResponse>();
        text.TM = Part("Value", Vector3.zero).AddComponent<TextMesh>();
        text.LabelTM = Part("Label", Vector3.zero).AddComponent<TextMesh>();
        text.Text = "12.5 bar"; text.Label = "Pressure";
        EngineLoop.RunFrames(1);
        float first = spin.transform.localEulerAngles.y;
        EngineLoop.RunFrames(2);
        text.Text = "13.0 bar";
        EngineLoop.RunFrames(1);

        Assert.NotEqual(first, spin.transform.localEulerAngles.y);
        float low = float.MaxValue, high = float.MinValue;
        for (int i = 0; i < 8; i++) {
            EngineLoop.RunFrames(1);
            low = Mathf.Min(low, shake.transform.localPosition.y); high = Mathf.Max(high, shake.transform.localPosition.y);
        }
        Assert.True(high > low);
        Assert.Equal(3f, (low + high) / 2, 4);
        Assert.Equal("13.0 bar", text.TM.text);
        Assert.Equal("Pressure", text.LabelTM.text);
        // Disabling the response is expected to deactivate its TextMesh's object at once; no frame
        // runs before the check.
        text.enabled = false;
        Assert.False(text.TM.gameObject.activeSelf);
    }

    // The responses below join the property bus as the scene does: the Virtual Environment with its InteractionSystem on DataCore,
    // each asset under the environment's Dynamic Object Base, an Identity with one SharedVariable in the interaction system's list.
    static void BusScene() {
        // At 0.1 seconds a frame, 60 degrees a second turns 30 in five frames; the bus tests'
        // timing checks rest on this.
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        GameObject env = GameObject.Find("Environment");     // the scene's environment builder, its loading from ARDI left off
        // Bob is static, so it is pointed at this scene's builder on every call, before the
        // builder is disabled.
        OptimisedEnvBuild.Bob = env.GetComponent<OptimisedEnvBuild>();
        OptimisedEnvBuild.Bob.enabled = false;
        // Variable looks this object up by name to parent every asset under it, so it must exist
        // before any Variable call.
        new GameObject("Dynamic Object Base").transform.SetParent(env.transform);
        // One frame lets the freshly loaded scene's components start before any assets are added.
        EngineLoop.RunFrames(1);
    }

    /// <summary>
    /// Uses a primitive so the asset has a renderer for the tint and colour checks, and names its
    /// Identity after the asset. Tests address the variable as "asset.property", as with
    /// "Relay.Latched".
    /// </summary>
    static SharedVariable Variable(string asset, string prop, string value, PrimitiveType shape = PrimitiveType.Cube) {
        var g = GameObject.CreatePrimitive(shape);
        g.name = asset;
        g.transform.SetParent(GameObject.Find("Dynamic Object Base").transform, false);
        g.AddComponent<Identity>().Name = asset;
        var v = g.AddComponent<SharedVariable>();
        v.Name = prop; v.Value = value;
        // The interaction system's list is rebuilt after each new variable; tests that add more
        // SharedVariables to an asset call UpdateList again themselves.
        InteractionSystem.ISys.UpdateList();
        return v;
    }

    /// <summary>
    /// Each binding reads its own asset's property. All values are set in one go, and five frames
    /// of 0.1 seconds run before the checks.
    /// </summary>
    [Fact]
    public void BoundValuesMoveTurnAndSpinTheirObjects() {
        BusScene();
        SharedVariable at = Variable("Crane", "Hook", "0|0|0");
        var move = at.gameObject.AddComponent<PositionResponse>();
        move.Property = "Hook";
        SharedVariable angles = Variable("Boom", "Angles", "0,0,0");
        angles.gameObject.AddComponent<RotationBindingCombined>().PropertyName = "Angles";
        SharedVariable rpm = Variable("Fan", "RPM", "0");
        rpm.gameObject.AddComponent<RotationSpeedResponse>().VarName = "RPM";
        SharedVariable ram = Variable("Ram", "Stroke", "0");
        var stroke = ram.gameObject.AddComponent<KinStroke>();
        // KinStroke is expected to move its Target by value × Scale: 50 × 0.01 = 0.5, seen as x
        // −0.5 with the rod's z of 1 untouched.
        stroke.PropName = "Stroke"; stroke.Scale = 0.01f;
        stroke.Target = Part("Rod", new Vector3(0, 0, 1), ram.transform);
        SharedVariable gps = Variable("Truck", "GPS", "0,0,0");
        gps.gameObject.AddComponent<PositionBindingCombined>().PropertyName = "GPS";
        SharedVariable heading = Variable("Dozer", "Heading", "0");
        var turn = heading.gameObject.AddComponent<RotationBinding>();
        turn.YAxisProperty = "Heading"; turn.InvertY = true;
        SharedVariable x = Variable("Shuttle", "X", "0");
        var single = x.gameObject.AddComponent<SinglePositionResponse>();
        // The x value 3 minus xoffset 1 gives the expected local x of 2, and the same value,
        // unshifted, sets the y scale to 3.
        single.PosX = "X"; single.ScaleY = "X"; single.Local = true; single.xoffset = 1;
        SharedVariable travel = Variable("Skip", "Travel", "0");
        travel.Minimum = 0; travel.Maximum = 100;
        var path = travel.gameObject.AddComponent<DynamicPath>();
        path.PropertyName = "Travel";
        // Path percentages run from 0 to 1 while Travel runs from 0 to 100, so 75 becomes 0.75.
        // That is halfway between the points at 0.5, (0,10,0), and at 1, (10,10,0), giving
        // (5,10,0).
        path.Points.Add(new DynamicPath.Point { Percentage = 0, Position = Vector3.zero });
        path.Points.Add(new DynamicPath.Point { Percentage = 0.5f, Position = new Vector3(0, 10, 0) });
        path.Points.Add(new DynamicPath.Point { Percentage = 1, Position = new Vector3(10, 10, 0) });
        EngineLoop.RunFrames(1);

        at.Set("1.5|0|2");
        angles.Set("0,90,0");
        rpm.Set("10");  // 60 degrees a second
        ram.Set("50");
        gps.Set("4,5,6");   // easting, northing, height
        heading.Set("30");
        x.Set("3");
        travel.Set("75");
        // The starting yaw is read after Set but before any frame, so the expected 30 degrees is
        // exactly five frames × 0.1 seconds × 60 degrees a second.
        float before = rpm.transform.eulerAngles.y;
        EngineLoop.RunFrames(5);

        Assert.Equal(new Vector3(1.5f, 0, 2), at.transform.localPosition);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), angles.transform.localRotation) < 0.01f);
        Assert.Equal(30f, Mathf.DeltaAngle(before, rpm.transform.eulerAngles.y), 2);
        Assert.Equal(new Vector3(-0.5f, 0, 1), stroke.Target.transform.position);
        // GPS comes in as easting, northing and height and is expected in Unity's axes as
        // (easting, height, northing), so "4,5,6" lands at (4,6,5).
        Assert.Equal(new Vector3(4, 6, 5), gps.transform.position);
        Assert.Equal(-30f, Mathf.DeltaAngle(0, heading.transform.localEulerAngles.y), 2);
        Assert.Equal(2f, x.transform.localPosition.x, 4);
        Assert.Equal(3f, x.transform.localScale.y, 4);
        Assert.Equal(new Vector3(5, 10, 0), travel.transform.position);
        // The historian hands the path its recorded values: it draws them as a trace along the waypoints.
        var samples = new HistoryPlayback.HistoryPoint { Values = new System.Collections.Generic.List<HistoryPlayback.HistoryPoint.HistoryValue>() };
        // Three samples, 0, 50 and 100, are stamped one minute apart by v / 50.
        foreach (float v in new[] { 0f, 50f, 100f }) samples.Values.Add(new HistoryPlayback.HistoryPoint.HistoryValue(new System.DateTime(2026, 1, 5, 8, (int)v / 50, 0), v));
        var package = new NTHistoryPackage();
        package.Channels.Add(new NTHistoryPackage.Channel { Prop = travel, Samples = samples });
        path.NonTrivialRender(package, false);
        // Rendering the history is expected to add a child named Tracker whose trace reuses the
        // path's three waypoints and is running.
        var trace = travel.transform.Find("Tracker").GetComponent<MovementTraceFromHistory>();
        Assert.Equal(new[] { Vector3.zero, new Vector3(0, 10, 0), new Vector3(10, 10, 0) }, trace.Points.Select(p => p.Position));
        Assert.True(trace.GetComponent<Tracing3D>().Running);
        heading.Set("n/a");   // can't be parsed: the heading stays
        Assert.Equal(-30f, Mathf.DeltaAngle(0, heading.transform.localEulerAngles.y), 2);
        // The check after the frame uses Unity's overloaded ==, under which a destroyed component
        // equals null.
        at.Set("");
        EngineLoop.RunFrames(1);
        Assert.True(at == null);  // an emptied position removes the object
    }

    /// <summary>
    /// Several value-driven responses, each on its own asset, are checked after two set-up frames
    /// and again after each batch of Sets.
    /// </summary>
    [Fact]
    public void ValuesShowHideTintAndEnableBehaviours() {
        BusScene();
        SharedVariable mode = Variable("Light", "Mode", "off");
        GameObject lamp = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        lamp.transform.SetParent(mode.transform, false);
        var shown = lamp.AddComponent<EnabledResponse>();
        // Mode drives the lamp child: either listed value shows it, and "off" hides it.
        shown.Property = "Mode"; shown.ActiveValues.Add("on"); shown.ActiveValues.Add("flash");
        SharedVariable run = Variable("Motor", "Run", "0");
        run.GetComponent<Renderer>().material.SetColor("_Tint", Color.white);  // the asset shader's tint
        run.gameObject.AddComponent<ChangeColourResponse>().Property = "Run";
        SharedVariable level = Variable("Tank", "Level", "50");
        // The in-range response uses the variable's own Minimum of 20 and Maximum of 80: 50 and 30
        // enable the vibration, and 95 disables it.
        level.Minimum = 20; level.Maximum = 80;
        var inRange = level.gameObject.AddComponent<BehaviourEnabledInRangeResponse>();
        inRange.Property = "Level"; inRange.ToEnable = level.gameObject.AddComponent<VibrateResponse>();
        SharedVariable pressure = Variable("Boiler", "Pressure", "0");
        var over = pressure.gameObject.AddComponent<BehaviourEnabledResponse>();
        // A greater comparison with an EnableValue of 10 leaves the behaviour off at 0 and turns
        // it on at 12.7.
        over.Property = "Pressure"; over.Compare = BehaviourEnabledResponse.ComparisonType.greater; over.EnableValues.Add("10");
        over.ToEnable = pressure.gameObject.AddComponent<VibrateResponse>();
        SharedVariable valve = Variable("Valve", "State", "closed");
        var stages = valve.gameObject.AddComponent<StateColorAnimation>();
        stages.VarName = "State"; stages.VarValue = "closed"; stages.MaterialProperty = "_Color"; stages.Anim = Clip(valve.gameObject, "Open");
        stages.States = new[] { new StateColorStages { Value = "open", Color = Color.green }, new StateColorStages { Value = "closed", Color = Color.red } };
        EngineLoop.RunFrames(2);
        Assert.True(inRange.ToEnable.enabled);
        Assert.False(over.ToEnable.enabled);
        Assert.Equal(Color.red, valve.GetComponent<Renderer>().material.GetColor("_Color"));

        mode.Set("flash"); run.Set("1"); level.Set("95"); pressure.Set("12.7"); valve.Set("open");
        EngineLoop.RunFrames(2);
        Assert.True(lamp.activeSelf);
        // Run 1 is expected to tint the renderer material's _Tint green, and Run 0 red.
        Assert.Equal(new Color(0, 1, 0, 1), run.GetComponent<Renderer>().material.GetColor("_Tint"));
        Assert.False(inRange.ToEnable.enabled);
        Assert.True(over.ToEnable.enabled);
        Assert.Equal(Color.green, valve.GetComponent<Renderer>().material.GetColor("_Color"));
        Assert.True(valve.GetComponent<Animation>()["Open"].enabled);   // the wind-up plays

        mode.Set("off"); run.Set("0"); level.Set("30");
        EngineLoop.RunFrames(2);
        Assert.False(lamp.activeSelf);
        Assert.Equal(new Color(1, 0, 0, 1), run.GetComponent<Renderer>().material.GetColor("_Tint"));
        Assert.True(inRange.ToEnable.enabled);

        // The condition "[Pressure>=10]" is checked with the value exactly on its bound.
        var atLeast = pressure.gameObject.AddComponent<VibrateResponse>();   // a behaviour's "at least" condition holds at its bound
        new DynamicBehaviour { EnabledValue = "[Pressure>=10]" }.OnlyActiveWhenEnabled(atLeast);
        pressure.Set("10");
        EngineLoop.RunFrames(2);
        Assert.True(atLeast.enabled);

        // A tint flashes between its two colours at its rate; a colour map tints by the vision mode's scale;
        // a translucent response swaps the shader while enabled.
        var heat = new DisplayModeInfo { Name = "Heat", DefaultRange = new Vector2(0, 100), ScaleImage = new Texture2D(4, 2) };
        // Heat's range is 0 to 100 and its scale image is 4 pixels wide. The kiln's 60 is 0.6 of
        // the range, and 0.6 × 4 = 2.4 falls in column 2, where the magenta pixel is set.
        heat.ScaleImage.SetPixel(2, 1, Color.magenta);
        DataCore.GetCore().GetComponent<DisplayModeBase>().DisplayModes = new[] { heat };   // as the site's configuration gives them
        SharedVariable kiln = Variable("Kiln", "Heat", "0");
        kiln.gameObject.AddComponent<ColourMapResponse>().Property = "Heat";
        GameObject conveyor = Variable("Conveyor", "Speed", "0").gameObject;
        conveyor.SetActive(false);   // set up before it wakes, as the scene holds it
        var tint = conveyor.AddComponent<TintResponse>();
        // The colour read before the six frames is expected yellow, and the one read 0.6 seconds
        // later blue.
        tint.FlashRate = 2; tint.ColourA = Color.yellow; tint.ColourB = Color.blue;
        conveyor.SetActive(true);
        GameObject silo = Variable("Silo", "Fill", "0").gameObject;
        // The silo starts on the asset shader so the translucent response has a shader to swap out
        // and record in OriginalMaterial.
        silo.GetComponent<Renderer>().material.shader = Shader.Find("ARDI/Asset");   // the environment's asset shader
        var glass = silo.AddComponent<TranslucentResponse>();
        EngineLoop.RunFrames(1);
        kiln.Set("60");
        Color first = Tint(conveyor);
        EngineLoop.RunFrames(6);
        Assert.Equal(Color.yellow, first);
        Assert.Equal(Color.blue, Tint(conveyor));
        Assert.Equal(Color.magenta, Tint(kiln.gameObject));
        Assert.Same(Resources.Load<Material>("Materials/TranslucentAsset").shader, silo.GetComponent<Renderer>().material.shader);
        Assert.Equal("ARDI/Asset", silo.GetComponent<OriginalMaterial>().OriginalShader.name);
        Assert.Equal(new Color(1, 1, 1, 0.2f), silo.GetComponent<Renderer>().material.GetColor("_Tint"));
        // Disabling the response is expected to put the recorded shader back at once, with no
        // frame run.
        glass.enabled = false;
        Assert.Equal("ARDI/Asset", silo.GetComponent<Renderer>().material.shader.name);

        // A side-list panel is prioritised while its value is non-zero: hiding it then leaves it on screen.
        var list = new GameObject("Side List").AddComponent<UIVerticalManager>();
        // The manager is given RectTransform objects for its expand scroller and background before
        // any panel is added.
        list.ExpandScroller = new GameObject("Scroller").AddComponent<RectTransform>().gameObject;
        list.ExpandBackground = new GameObject("Backing").AddComponent<RectTransform>().gameObject;
        SharedVariable alert = Variable("Press", "Alert", "0");
        var panel = new GameObject("Alert Panel").AddComponent<RectTransform>();
        panel.SetParent(list.transform, false);
        list.AddElement(panel);
        panel.gameObject.AddComponent<UIVerticalPriorityResponse>().Manager = list;
        // The priority response names its variable as "asset.property", here the Press asset's
        // Alert.
        panel.GetComponent<UIVerticalPriorityResponse>().PropertyName = "Press.Alert";
        EngineLoop.RunFrames(1);
        // Set and Hide follow each other with no frame between, so the alert's value already
        // counts when Hide is called.
        alert.Set("1");
        list.Hide(panel);
        Assert.True(panel.gameObject.activeSelf);
        alert.Set("0");
        list.Hide(panel);
        Assert.False(panel.gameObject.activeSelf);
    }

    /// <summary>
    /// Reads _Color from the renderer's MaterialPropertyBlock rather than from its material, so it
    /// sees colours set per renderer through property blocks; the tint and colour-map responses are
    /// expected to set them that way.
    /// </summary>
    static Color Tint(GameObject g) {
        var block = new MaterialPropertyBlock();
        g.GetComponent<Renderer>().GetPropertyBlock(block);
        return block.GetColor("_Color");
    }

    /// <summary>
    /// Smooth is given a target of 10 and a 5; two seconds is 20 frames at 0.1 seconds. The checks
    /// expect 5 at frame 10, just under 10 at frame 19, and the exact string "10" at frame 20, so
    /// the last step writes the target value itself.
    /// </summary>
    [Fact]
    public void SmootherRampsAVariableAndSetResetLatchesOnItsConditions() {
        BusScene();
        SharedVariable speed = Variable("Conveyor", "Speed", "0");
        SharedVariable start = Variable("Panel", "Start", "0");
        SharedVariable stop = Variable("Panel2", "Stop", "0");
        SharedVariable latch = Variable("Relay", "Latched", "no");
        var sr = new GameObject("Latch").AddComponent<SetResetResponse>();
        // The latch writes yes when Panel.Start reads 1 and no when Panel2.Stop reads 1.
        sr.VariableName = "Relay.Latched"; sr.SetValue = "yes"; sr.ResetValue = "no";
        sr.OnSetVariable = "Panel.Start"; sr.OnSetValue = "1";
        sr.OnResetVariable = "Panel2.Stop"; sr.OnResetValue = "1";
        EngineLoop.RunFrames(1);

        VariableSmoother.Smooth("Conveyor.Speed", 10, 5);  // two seconds
        EngineLoop.RunFrames(10);
        float half = speed.AsFloat;
        EngineLoop.RunFrames(9);
        float nearly = speed.AsFloat;
        EngineLoop.RunFrames(1);

        Assert.Equal(5f, half, 2);
        Assert.InRange(nearly, 9.9f, 9.99f);
        Assert.Equal("10", speed.Value);
        Assert.Equal("no", latch.Value);
        start.Set("1");
        EngineLoop.RunFrames(1);
        // Start returns to 0 before the check, so the expected "yes" shows the latch holding after
        // its set condition ends.
        start.Set("0");
        EngineLoop.RunFrames(1);
        Assert.Equal("yes", latch.Value);
        stop.Set("1");
        EngineLoop.RunFrames(1);
        Assert.Equal("no", latch.Value);
    }

    /// <summary>
    /// One kiln asset carries three SharedVariables, Temp, Alarm and Mode, read by text, gauge,
    /// switch, billboard and tag responses. Temp's Format "{0:0.0} C" and its range of 0 to 400
    /// shape most of the expected readings.
    /// </summary>
    [Fact]
    public void TextsAndIndicatorsShowTheFormattedValue() {
        BusScene();
        SharedVariable temp = Variable("Kiln", "Temp", "0");
        temp.Format = "{0:0.0} C"; temp.Minimum = 0; temp.Maximum = 400;
        GameObject kiln = temp.gameObject;
        var alarm = kiln.AddComponent<SharedVariable>();
        alarm.Name = "Alarm"; alarm.Value = "0";
        var mode = kiln.AddComponent<SharedVariable>();
        mode.Name = "Mode"; mode.Value = "0";
        // The two extra variables were added after Variable's UpdateList, so the list is rebuilt
        // to include them.
        InteractionSystem.ISys.UpdateList();
        GameObject panel = Part("Panel", Vector3.zero, kiln.transform);
        var caption = panel.AddComponent<TextResponse>();
        caption.PropertyName = "Temp"; caption.Target = Part("Caption", Vector3.zero).AddComponent<UnityEngine.UI.Text>();
        var reading = panel.AddComponent<Indicator>();
        reading.Property = "Temp"; reading.Value = Part("Reading", Vector3.zero).AddComponent<TextMesh>();
        var gauge = panel.AddComponent<VariableIndicator>();
        gauge.Name = "Temp"; gauge.ForceFormat = "{0} deg"; gauge.Value = Part("Gauge", Vector3.zero).AddComponent<TextMesh>();
        gauge.Bar = Part("Bar", Vector3.zero); gauge.Bar.transform.localScale = new Vector3(1, 2, 1);
        var dial = panel.AddComponent<VariableIndicatorSpin>();
        dial.Name = "Temp"; dial.Bar = Part("Dial", Vector3.zero);
        var lamp = panel.AddComponent<VariableSwitchIndicator>();
        lamp.Name = "Alarm"; lamp.Target = GameObject.CreatePrimitive(PrimitiveType.Quad);
        var changing = panel.AddComponent<ChangingIndicator>();
        changing.Property = "Mode"; changing.Value = Part("Changing", Vector3.zero).AddComponent<TextMesh>();
        // A quoted Variable is shown as literal text, here Off for Mode 0; an unquoted one names a
        // property whose formatted value is shown, here Temp for Mode 1.
        changing.Changes = new[] { new ChangingIndicator.ChangingReason { Value = "0", Variable = "\"Off\"" },
                                   new ChangingIndicator.ChangingReason { Value = "1", Variable = "Temp" } };
        GameObject board = new GameObject("Billboard");
        board.SetActive(false);   // set up before it wakes, as the asset's prefab holds it
        board.transform.SetParent(kiln.transform, false);
        var fader = board.AddComponent<FaderBillboard>();
        fader.PropertyName = "Temp"; fader.FollowCam = true;
        fader.Value = Part("Text", Vector3.zero, board.transform).AddComponent<TextMesh>();
        fader.LabelValue = Part("Label", Vector3.zero, board.transform).AddComponent<TextMesh>();
        foreach (TextMesh t in new[] { fader.Value, fader.LabelValue })   // each with its font's material
            (t.GetComponent<MeshRenderer>() ?? t.gameObject.AddComponent<MeshRenderer>()).sharedMaterial = new Material(Shader.Find("GUI/Text Shader"));
        fader.BG = GameObject.CreatePrimitive(PrimitiveType.Quad).GetComponent<MeshRenderer>();
        fader.BGImage = Part("Back", Vector3.zero, board.transform).AddComponent<UnityEngine.UI.Image>();
        board.SetActive(true);
        Texture2D cold = new Texture2D(2, 2), hot = new Texture2D(2, 2);
        // The lookup holds Cold from 0 and Hot from 250 under a display mode named Temp, like the
        // property; the badge is expected to show cold at 0 and hot at 250.
        var icons = new IconLookupTable();
        icons.Set(0, "Cold", cold);
        icons.Set(250, "Hot", hot);
        DataCore.GetCore().GetComponent<DisplayModeBase>().DisplayModes = new[] { new DisplayModeInfo { Name = "Temp", IconLookup = icons } };
        GameObject badge = new GameObject("Badge");
        badge.SetActive(false);
        badge.transform.SetParent(kiln.transform, false);
        var icon = badge.AddComponent<FaderBillboardImage>();
        icon.PropertyName = "Temp";
        icon.BG = GameObject.CreatePrimitive(PrimitiveType.Quad).GetComponent<MeshRenderer>();
        icon.Img = GameObject.CreatePrimitive(PrimitiveType.Quad).GetComponent<MeshRenderer>();
        badge.SetActive(true);
        var tag = Part("Tag", Vector3.zero).AddComponent<EffectHandler>();
        // The tag follows the kiln 2 above it and is visible only within 50; Initialize is called
        // directly once its fields are set.
        tag.TrackTarget = kiln; tag.LocalOffset = new Vector3(0, 2, 0); tag.VisibilityRange = 50;
        tag.Background = GameObject.CreatePrimitive(PrimitiveType.Quad);
        tag.Background.transform.SetParent(tag.transform, false);
        tag.Initialize();
        Camera cam = Camera.main;
        // The billboard sits at the kiln's origin, 6 along the camera's view, so the fader's
        // expected alpha is 1 − 6/30 = 0.8.
        kiln.transform.position = cam.transform.position + cam.transform.forward * 6;
        badge.transform.rotation = Quaternion.LookRotation(-cam.transform.forward);   // facing the viewer
        EngineLoop.RunFrames(1);
        Assert.Same(cold, icon.Img.sharedMaterial.GetTexture("_MainTex"));
        // With Alarm at 0, the lamp quad's texture is expected offset halfway up; with Alarm at 1,
        // it is expected back at zero.
        Assert.Equal(new Vector2(0, 0.5f), lamp.Target.GetComponent<Renderer>().material.GetTextureOffset("_MainTex"));
        Assert.Equal("Off", changing.Value.text);

        temp.Set("250"); alarm.Set("1"); mode.Set("1");
        float before = dial.Bar.transform.localEulerAngles.z;
        EngineLoop.RunFrames(2);

        Assert.Equal("250", caption.Target.text);
        Assert.Equal("250.0 C", reading.Value.text);
        Assert.Equal("250 deg", gauge.Value.text);
        // 250 of 400 is 0.625, so the bar's starting y scale of 2 becomes 1.25. The dial turns
        // 0.625 × 360 = 225 degrees a second, which is 45 over the two 0.1-second frames.
        Assert.Equal(1.25f, gauge.Bar.transform.localScale.y, 4);
        Assert.Equal(45f, Mathf.DeltaAngle(before, dial.Bar.transform.localEulerAngles.z), 2);   // 360 a second at full scale
        Assert.Equal(new Vector2(0, 0), lamp.Target.GetComponent<Renderer>().material.GetTextureOffset("_MainTex"));
        Assert.Equal("250.0 C", changing.Value.text);
        Assert.Equal("250.0 C", fader.Value.text);
        float near = 1 - (cam.transform.position - board.transform.position).magnitude / 30;   // fades out over 30 m
        Assert.Equal(near, fader.Value.GetComponent<MeshRenderer>().material.GetColor("_Color").a, 3);
        Assert.Equal(kiln.transform.position + new Vector3(0, 2, 0), tag.transform.position);
        Assert.True(tag.Background.activeSelf);
        Assert.Same(hot, icon.Img.sharedMaterial.GetTexture("_MainTex"));   // the vision mode's icon for the value
        Assert.True(icon.Img.enabled);
        badge.transform.rotation = Quaternion.LookRotation(cam.transform.right);   // seen edge-on it fades away
        EngineLoop.RunFrames(1);
        Assert.False(icon.Img.enabled);

        kiln.GetComponent<MeshRenderer>().enabled = false;   // the asset hidden: its tag hides with it
        EngineLoop.RunFrames(1);
        Assert.False(tag.Background.GetComponent<Renderer>().enabled);
        // Eighty along the view is beyond both the fader's 30-metre fade and the tag's range of
        // 50.
        kiln.transform.position = cam.transform.position + cam.transform.forward * 80;
        EngineLoop.RunFrames(2);   // the tag checks its range before it follows
        Assert.False(fader.Value.gameObject.activeSelf);   // too far: faded out
        Assert.False(tag.Background.activeSelf);           // beyond its visibility range
    }

    /// <summary>A one-second legacy clip on an Animation of g.</summary>
    static AnimationClip Clip(GameObject g, string name) {
        // Unity's legacy Animation component plays legacy clips. This curve moves the object's own
        // local y from 0 to 1 over one second. The clip is added under its name so tests can index
        // its AnimationState by that name.
        var clip = new AnimationClip { name = name, legacy = true };
        clip.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0, 0, 1, 1));
        g.AddComponent<Animation>().AddClip(clip, name);
        return clip;
    }

    [Fact]
    public void ValuesPlayClipsBothWaysAndSetAnimatorBools() {
        BusScene();
        SharedVariable door = Variable("Door", "Open", "0");
        var anim = door.gameObject.AddComponent<AnimateResponse>();
        anim.VarName = "Open"; anim.VarValue = "1"; anim.Anim = Clip(door.gameObject, "Swing");
        SharedVariable pump = Variable("Pump", "Running", "0");
        Animator animator = pump.gameObject.AddComponent<Animator>();
        var flags = pump.gameObject.AddComponent<BooleanAnimationResponse>();
        flags.PropertyName = "Running"; flags.BooleanName = "On";
        SharedVariable lift = Variable("Lift", "Height", "0");
        lift.Minimum = 0; lift.Maximum = 200;
        var scrub = lift.gameObject.AddComponent<MechanimAnalogAnimateResponse>();
        scrub.VarName = "Height"; scrub.StateName = "Raise"; scrub.ToOperate = lift.gameObject.AddComponent<Animator>();
        var reach = Part("Arm", Vector3.zero).AddComponent<MechanimAnimate>();   // scrubbed by its percentage field
        reach.StateName = "Reach"; reach.Reverse = true; reach.ToOperate = reach.gameObject.AddComponent<Animator>();
        SharedVariable compressor = Variable("Compressor", "On", "0");
        var sound = compressor.gameObject.AddComponent<AudioActiveWhen>();
        sound.PropertyName = "On"; sound.OnValue = "1";
        sound.StartupSound = AudioClip.Create("Start", 44100, 1, 44100, false);   // one second
        sound.RunningSound = AudioClip.Create("Run", 44100, 1, 44100, false);
        // 22050 samples at 44100 Hz make the shut-down sound half a second long.
        sound.ShutdownSound = AudioClip.Create("Stop", 22050, 1, 44100, false);
        EngineLoop.RunFrames(1);
        Assert.False(sound.SoundSource.enabled);

        // The lift's 50 of 0 to 200 puts the Raise state at a normalized time of 0.25, checked
        // straight after Set.
        door.Set("1"); pump.Set("2.5"); lift.Set("50"); compressor.Set("1");
        AnimatorStateInfo raise = scrub.ToOperate.GetCurrentAnimatorStateInfo(0);
        Assert.True(raise.IsName("Raise"));
        Assert.Equal(0.25f, raise.normalizedTime, 3);
        Assert.Same(sound.StartupSound, sound.SoundSource.clip);
        Assert.True(sound.SoundSource.isPlaying);
        // Reverse scrubs from the end, so a Percentage of 40 is expected as 1 − 0.4 = 0.6.
        reach.Percentage = 40;
        EngineLoop.RunFrames(1);
        Assert.Equal(0.6f, reach.ToOperate.GetCurrentAnimatorStateInfo(0).normalizedTime, 3);
        AnimationState swing = door.GetComponent<Animation>()["Swing"];
        Assert.True(swing.enabled);
        Assert.Equal(1f, swing.speed);
        // The pump's 2.5 sets the On bool true and its 0 sets it false; a bool that was never set
        // reads false.
        Assert.True(animator.GetBool("On"));
        Assert.False(animator.GetBool("Unknown"));
        // Twelve more frames at 0.1 seconds bring the time since switch-on to 1.3 seconds, past
        // the one-second start-up clip.
        EngineLoop.RunFrames(12);
        Assert.Same(sound.RunningSound, sound.SoundSource.clip);   // the start-up sound gave way to the running loop
        Assert.True(sound.SoundSource.loop && sound.SoundSource.isPlaying);

        door.Set("0"); pump.Set("0"); compressor.Set("0");
        EngineLoop.RunFrames(1);
        // Switching the door back plays the same clip backwards at twice the speed and leaves it
        // enabled.
        Assert.Equal(-2f, swing.speed);
        Assert.True(swing.enabled);
        Assert.False(animator.GetBool("On"));
        Assert.Same(sound.ShutdownSound, sound.SoundSource.clip);
        // Eight frames since switch-off make 0.8 seconds, past the half-second shut-down clip.
        EngineLoop.RunFrames(7);
        Assert.False(sound.SoundSource.enabled);   // silent once the shut-down sound ends
    }

    /// <summary>
    /// Bindings write into component members named by string: a Light's intensity and range, a
    /// TextMesh's text, and the amount and speed of VibrateResponses.
    /// </summary>
    [Fact]
    public void BindingsWriteScaledCopiedAndAcceptedValuesIntoComponentMembers() {
        BusScene();
        SharedVariable level = Variable("Tank", "Level", "0");
        level.Minimum = 0; level.Maximum = 200;
        Light lamp = level.gameObject.AddComponent<Light>();
        var range = level.gameObject.AddComponent<BindingResponse>();
        range.IncomingProperty = "Level"; range.Comp = lamp; range.ComponentProperty = "intensity";
        // In range mode, the value's place in 0 to 200 is mapped from Alpha to Beta: 150 is 0.75,
        // and 1 + 0.75 × (3 − 1) = 2.5 is the expected intensity.
        range.Mode = BindingResponse.BindingMode.range; range.Alpha = 1; range.Beta = 3;
        var reach = level.gameObject.AddComponent<BindingResponse>();   // direct: (value + alpha) x beta
        reach.IncomingProperty = "Level"; reach.Comp = lamp; reach.ComponentProperty = "range"; reach.Alpha = 10; reach.Beta = 0.5f;
        TextMesh readout = new GameObject("Readout").AddComponent<TextMesh>();
        var copy = level.gameObject.AddComponent<BindingResponse>();
        copy.IncomingProperty = "Level"; copy.Comp = readout; copy.ComponentProperty = "text";
        copy.Mode = BindingResponse.BindingMode.copy;
        SharedVariable state = Variable("Motor", "State", "0");
        var shake = state.gameObject.AddComponent<VibrateResponse>();
        var accepted = state.gameObject.AddComponent<BooleanBindingResponse>();
        accepted.IncomingProperty = "State"; accepted.Comp = shake; accepted.ComponentProperty = "amount";
        // Only the accepted values 2 and 3 give an amount of 1; 0 and 4 give 0.
        accepted.AcceptedValues = new[] { 2, 3 };
        SharedVariable gear = Variable("Gearbox", "Gear", "0");
        var fan = gear.gameObject.AddComponent<VibrateResponse>();
        var gears = gear.gameObject.AddComponent<BindingEnumResponse>();
        gears.IncomingProperty = "Gear"; gears.Comp = fan; gears.ComponentProperty = "speed";
        // The expected speeds fit reading each BindInfo as from, to and value: gear 0 gives 0,
        // gear 2 falls in 1 to 2 for 5, and gear 4 falls in 3 to 9 for 20.
        gears.Bindings = new[] { new BindingEnumResponse.BindInfo(0, 0, 0), new BindingEnumResponse.BindInfo(1, 2, 5), new BindingEnumResponse.BindInfo(3, 9, 20) };
        var misnamed = gear.gameObject.AddComponent<BindingResponse>();
        // Member names are matched exactly, so "Speed" finds nothing on VibrateResponse, whose
        // field is speed.
        misnamed.IncomingProperty = "Gear"; misnamed.Comp = fan; misnamed.ComponentProperty = "Speed"; misnamed.Mode = BindingResponse.BindingMode.copy;
        EngineLoop.RunFrames(2);
        Assert.Equal(0f, shake.amount);
        Assert.Equal(0f, fan.speed);

        level.Set("150"); state.Set("3"); gear.Set("4");
        EngineLoop.RunFrames(1);
        Assert.Equal(2.5f, lamp.intensity, 4);
        // Direct mode gives (150 + 10) × 0.5 = 80 for the range.
        Assert.Equal(80f, lamp.range, 4);
        Assert.Equal("150", readout.text);
        Assert.Equal(1f, shake.amount);
        Assert.Equal(20f, fan.speed);
        Assert.False(misnamed.enabled);   // no member of that name: the binding switches itself off
        // These Sets are checked without a frame between, so each binding is expected to write as
        // its value changes.
        state.Set("4"); gear.Set("2");
        Assert.Equal(0f, shake.amount);
        Assert.Equal(5f, fan.speed);
        gear.Set("fast");   // can't be parsed: the field keeps its value
        Assert.Equal(5f, fan.speed);
    }

    /// <summary>
    /// Each interaction is started with Interact(null); its label reads Turn On while its value is
    /// 0 and Turn Off while it is 1.
    /// </summary>
    [Fact]
    public void InteractionsPlayTheirClipOrFadeThenSetTheVariableAndLabel() {
        BusScene();
        SharedVariable power = Variable("Breaker", "Power", "0");
        var sw = power.gameObject.AddComponent<Switch>();
        sw.VariableName = "Power"; sw.Anim = Clip(power.gameObject, "Throw");
        SharedVariable light = Variable("Lamp", "Lit", "0");
        var toggle = light.gameObject.AddComponent<Switch>();  // no clip: toggles at once
        toggle.VariableName = "Lit";
        SharedVariable cover = Variable("Housing", "Cover", "0");
        GameObject lid = new GameObject("Lid");
        lid.SetActive(false);
        var appear = cover.gameObject.AddComponent<Appear>();
        // The lid starts inactive and carries its own clip. Interact is expected to show the lid
        // at once and parent it under the housing, while the value follows when the clip ends.
        appear.VariableName = "Cover"; appear.Target = lid; appear.Anim = Clip(lid, "Lift");
        EngineLoop.RunFrames(1);
        Assert.Equal("Turn On", sw.Name);

        sw.Interact(null); toggle.Interact(null); appear.Interact(null);
        Assert.Equal("1", light.Value);
        Assert.Equal("Turn Off", toggle.Name);
        Assert.True(lid.activeSelf);
        Assert.Same(cover.transform, lid.transform.parent);
        // Five frames are half of the one-second Throw clip, so the breaker's value is still 0.
        EngineLoop.RunFrames(5);
        Assert.Equal("0", power.Value);
        // RunUntil runs up to 100 frames, waiting for both values.
        EngineLoop.RunUntil(() => power.Value == "1" && cover.Value == "1", 100);
        Assert.Equal("Turn Off", sw.Name);
        Assert.Equal("Turn Off", appear.Name);

        appear.Interact(null);
        EngineLoop.RunUntil(() => cover.Value == "0", 100);
        Assert.False(lid.activeSelf);
        Assert.Equal("Turn On", appear.Name);

        // Animate-and-set sets its value once its clip has played; a screen fade sets it when the screen is black.
        SharedVariable gate = Variable("Gate", "Position", "shut");
        var swing = gate.gameObject.AddComponent<AnimateAndSet>();
        swing.VariableName = "Position"; swing.VariableValue = "open"; swing.Anim = Clip(gate.gameObject, "Swing");
        SharedVariable shift = Variable("Site", "Shift", "day");
        var fade = shift.gameObject.AddComponent<ScreenFade>();
        fade.VariableName = "Shift"; fade.VariableValue = "night"; fade.Black = new Texture2D(2, 2);
        EngineLoop.RunFrames(1);
        var guard = gate.gameObject.AddComponent<Interlock>();   // a response built on ComplexResponse
        // The interlock's one condition is the gate's Position reaching open.
        guard.Conditions = new[] { new InteractionLink { Variable = "Position", Value = "open" } };
        EngineLoop.RunFrames(1);
        Assert.False(guard.Ready);
        swing.Interact(null); fade.Interact(null);
        // Eight frames are 0.8 seconds, still inside the one-second Swing clip, and the fade has
        // not yet set Shift.
        EngineLoop.RunFrames(8);
        Assert.Equal("shut", gate.Value);
        Assert.Equal("day", shift.Value);
        Assert.True(EngineLoop.RunUntil(() => gate.Value == "open" && shift.Value == "night", 30));
        Assert.True(guard.Ready);   // told when its conditions came to hold
        Assert.False(guard.isReady());   // never offered as a menu action itself
        // Setting the gate back is expected to report the condition as lost at once, before any
        // frame.
        gate.Set("shut");
        Assert.False(guard.Ready);
    }

    /// <summary>
    /// A minimal ComplexResponse that stores each status it is given, so the test can read when its
    /// conditions come to hold or stop holding.
    /// </summary>
    class Interlock : ComplexResponse {
        public bool Ready;
        public override void StatusChanged(bool f) { Ready = f; }
    }

    /// <summary>
    /// Scrubs a press clip by its stroke, splits a shearer's cut between two clips by direction,
    /// derives a pump state from two inputs, and toggles a vibration behaviour through interaction.
    /// </summary>
    [Fact]
    public void AnalogueValuesScrubTheirClipsStatesFollowTheInputsAndAToggleSwitchesBehaviours() {
        BusScene();
        SharedVariable stroke = Variable("Press", "Stroke", "0");
        stroke.Minimum = 0; stroke.Maximum = 200;
        var scrub = stroke.gameObject.AddComponent<AnalogAnimateResponse>();
        // 150 of 0 to 200 is expected as a normalized time of 0.75 on the Travel clip.
        scrub.VarName = "Stroke"; scrub.Anim = Clip(stroke.gameObject, "Travel");
        SharedVariable cut = Variable("Shearer", "Cut", "0");
        cut.Minimum = 0; cut.Maximum = 100;
        var heading = cut.gameObject.AddComponent<SharedVariable>();
        heading.Name = "Direction"; heading.Value = "-1";
        InteractionSystem.ISys.UpdateList();
        var split = cut.gameObject.AddComponent<ConditionalAnimationSplitter>();
        // With PlayTwoWhenOver at 0, a Direction of 1 is expected to pick AnimTwo and −1 AnimOne.
        split.AnimateProperty = "Cut"; split.ConditionProperty = "Direction"; split.PlayTwoWhenOver = 0;
        split.AnimOne = Clip(cut.gameObject, "Left");
        split.AnimTwo = new AnimationClip { name = "Right", legacy = true };
        split.AnimTwo.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0, 0, 1, 1));
        // Clip adds an Animation component, so the second clip is added by hand to the one it made
        // on the shearer.
        cut.GetComponent<Animation>().AddClip(split.AnimTwo, "Right");
        // The state starts empty and, with neither input at its target, is expected to read
        // Offline after the set-up frames.
        SharedVariable state = Variable("Pump", "State", "");
        foreach (string name in new[] { "Run", "Fault" }) {
            var input = state.gameObject.AddComponent<SharedVariable>();
            input.Name = name; input.Value = "0";
        }
        InteractionSystem.ISys.UpdateList();
        var states = state.gameObject.AddComponent<MultiInputStateResponse>();
        states.WriteProperty = "Pump.State";
        states.Properties = new[] { new MultiInputStateResponse.MultiInputProperty { Property = "Run", TargetValue = "1", State = "Running" },
                                    new MultiInputStateResponse.MultiInputProperty { Property = "Fault", TargetValue = "1", State = "Faulted" } };
        var effects = stroke.gameObject.AddComponent<ToggleEffects>();
        var shake = stroke.gameObject.AddComponent<VibrateResponse>();
        effects.Behaviours = new MonoBehaviour[] { shake };
        EngineLoop.RunFrames(4);

        stroke.Set("150");
        AnimationState travel = stroke.GetComponent<Animation>()["Travel"];
        Assert.True(travel.enabled);
        Assert.Equal(0.75f, travel.normalizedTime, 3);
        EngineLoop.RunFrames(3);
        Assert.False(travel.enabled);  // held for three frames, then stopped

        // The splitter scrubs one of two clips, chosen by the condition; the first matching input names the state.
        Assert.Equal("Offline", state.Value);
        cut.Set("40"); heading.Set("1");
        AnimationState right = cut.GetComponent<Animation>()["Right"];
        Assert.True(right.enabled);
        // 40 of 0 to 100 gives 0.4, and a speed of 0 shows the clip is posed at that time rather
        // than played.
        Assert.Equal(0.4f, right.normalizedTime, 3);
        Assert.Equal(0f, right.speed);
        heading.Set("-1");
        Assert.False(right.enabled);
        Assert.Equal(0.4f, cut.GetComponent<Animation>()["Left"].normalizedTime, 3);
        // SetValue addresses the inputs as "asset.property", and each state is checked with no
        // frame run.
        InteractionSystem.SetValue("Pump.Run", "1");
        Assert.Equal("Running", state.Value);
        // With both Run and Fault at 1, the expected state is Faulted, the second entry.
        InteractionSystem.SetValue("Pump.Fault", "1");
        Assert.Equal("Faulted", state.Value);
        InteractionSystem.SetValue("Pump.Run", "0"); InteractionSystem.SetValue("Pump.Fault", "0");
        Assert.Equal("Offline", state.Value);

        // Each Interact flips the listed behaviours and the interaction's label together.
        effects.Interact(null);
        Assert.True(shake.enabled);
        Assert.Equal("Turn Off", effects.Name);
        effects.Interact(null);
        Assert.False(shake.enabled);
        Assert.Equal("Turn On", effects.Name);
    }

    /// <summary>
    /// Serves a temporary folder holding one 2×2 PNG under digitaltextures through
    /// ArdiServer.ArdiStandIn on a free port, and links the scene to it. The test then checks that
    /// a digital ring picks up that texture. It also checks that the display options hide rings,
    /// indicators and decorations and change the alarm mode.
    /// </summary>
    [Fact]
    public void DisplayOptionsHideEachKindTogetherAndRingsWearTheirStateTexture() {
        // A random folder name keeps separate runs from sharing files.
        string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ardi-" + System.IO.Path.GetRandomFileName());
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folder, "digitaltextures"));
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "digitaltextures", "3_1.png"), new Texture2D(2, 2).EncodeToPNG());
        var server = new ArdiServer.ArdiStandIn(folder, ArdiServer.ArdiStandIn.FreePort());
        server.Start();
        // The server is stopped in finally, so it stops even when an assertion fails.
        try {
            Engine.SceneLink(server);   // the site's server, never connected (no licence asked)
            GameObject core = DataCore.GetCore();
            var display = core.GetComponent<PropertyDisplay>();
            display.Digitals.Add(new PropertyDisplay.Digital { ID = 3, RingMode = 1 });   // as the site's configuration gives a STATUS property

            GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
            var running = pump.AddComponent<SharedVariable>();
            running.Name = "Running"; running.Value = "1";
            var rings = pump.AddComponent<RingThing>();
            rings.RingBase = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            rings.RingBase.SetActive(false);
            // The ring is made for the Running variable with Stopped and Running as its state
            // names, and is later found as a GameObject named Running.
            rings.AddDigital(running, 3, "Stopped", "Running");
            GameObject marker = new GameObject("Marker"), grid = new GameObject("Grid");
            PropertyDisplay.RegisterAs(marker, PropertyDisplay.VisionOption.indicators);
            PropertyDisplay.RegisterAs(grid, PropertyDisplay.VisionOption.decorations);
            Texture ringTexture = null;
            // The texture arrives from the server over several frames. Each polled frame sleeps a
            // millisecond, so the 5000-frame limit spans at least five seconds.
            Assert.True(EngineLoop.RunUntil(() => {
                System.Threading.Thread.Sleep(1);
                GameObject ring = GameObject.Find("Running");
                ringTexture = ring == null ? null : ring.GetComponent<MeshRenderer>().material.GetTexture("_MainTex");
                return ringTexture != null;
            }, 5000));
            // A width of 2 shows the ring wears the 2×2 PNG written into the folder.
            Assert.Equal(2, ringTexture.width);

            UIToggleVision ringsButton = display.RingToggle;   // the scene's rings button
            // The test presses the button by invoking its onClick. Afterwards the ring object is
            // expected gone and the button's second state object hidden.
            ringsButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            EngineLoop.RunFrames(1);
            Assert.Null(GameObject.Find("Running"));
            Assert.False(ringsButton.StateObjects[1].activeSelf);
            // ToggleVisionOption is expected to return 0 for indicators, hiding the marker, and 2
            // for alarms, leaving the overlay on normal-only alarms; decorations stay shown until
            // they are disabled directly.
            Assert.Equal(0, display.ToggleVisionOption(PropertyDisplay.VisionOption.indicators));
            Assert.False(marker.activeSelf);
            Assert.True(grid.activeSelf);
            display.DisableVisionOption(PropertyDisplay.VisionOption.decorations);
            Assert.False(grid.activeSelf);
            Assert.Equal(2, display.ToggleVisionOption(PropertyDisplay.VisionOption.alarms));
            Assert.Equal(PointerOverlayUI.AlarmMode.normalonly, display.Overlay.Alarms);
            // After Init, the rings' off setting is expected to remain while indicators are back
            // on.
            display.Init();   // the rings' choice is kept for the site
            Assert.False(display.RingsOn);
            Assert.True(display.IndicatorsOn);
        }
        finally { server.Stop(); }
    }
}
