using System.Linq;
using UnityEngine;
using Xunit;

public class A10ResponsesTests {
    static GameObject Part(string name, Vector3 at, Transform parent = null) {
        var g = new GameObject(name);
        if (parent != null) g.transform.SetParent(parent, false);
        g.transform.position = at;
        return g;
    }

    static Camera MainCamera(Vector3 at) {
        var cam = new GameObject("Main Camera").AddComponent<Camera>();
        cam.gameObject.tag = "MainCamera";
        cam.transform.position = at;
        return cam;
    }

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
        EngineLoop.RunFrames(1);

        target.transform.position = new Vector3(6, 3, 8);
        cylinder.Percentage = 25;
        parent.transform.rotation = Quaternion.Euler(0, 90, 0);
        EngineLoop.RunFrames(1);

        Assert.True(Vector3.Angle(point.transform.forward, target.transform.position) < 0.1f);
        Assert.Equal(new Vector3(6, 3, 8).magnitude / 5f, stretch.transform.localScale.z, 3);
        Assert.Equal(new Vector3(3, 3, 0), lockAxis.transform.position);
        Assert.Equal(0.5f, cylinder.Rod.transform.localPosition.z, 4);
        Assert.True((flat.transform.position - new Vector3(2, 0, 0)).magnitude < 1e-3f);
        Assert.Equal(2f, (flat.transform.position - parent.transform.position).magnitude, 3);
    }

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
        EngineLoop.RunFrames(2);
        Quaternion levelFlat = level.transform.rotation;

        boom.transform.rotation = Quaternion.Euler(-20, 0, 0);
        end.transform.position = new Vector3(0, 3, 6);
        crank.transform.position = new Vector3(3, 0, -9);
        EngineLoop.RunFrames(3);

        Assert.Equal(-0.5f, hold.transform.up.y, 3);
        Assert.True(Quaternion.Angle(levelFlat, level.transform.rotation) < 0.1f);
        Assert.True(Vector3.Angle(cyl.transform.forward, end.transform.position) < 0.1f);
        Assert.Equal((end.transform.position.magnitude - 1f) / 3f, cyl.Rod.localPosition.z, 3);
        Assert.True(Vector3.Angle(turn.transform.forward, end.transform.position - turn.transform.position) < 0.1f);
        Assert.Equal(2f, (joint.LocalPoint.position - joint.transform.position).magnitude, 3);
        Assert.Equal(3f, (joint.LocalPoint.position - crank.transform.position).magnitude, 3);
    }

    [Fact]
    public void BoneKeysTweakAPlainBoneAndALevelledOne() {
        Engine.Fresh();
        GameObject body = Part("Body", Vector3.zero);
        GameObject plain = Part("Jaw", Vector3.zero, body.transform);
        GameObject levelled = Part("Cab", Vector3.zero, body.transform);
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
        body.transform.rotation = Quaternion.Euler(-15, 40, 0);
        EngineLoop.RunFrames(2);

        Assert.Equal(5f, plain.transform.localEulerAngles.x, 1);
        Assert.Equal(15f, levelled.GetComponent<KinLevelOut>().Amount, 1);
        Assert.Equal(15f, Mathf.Asin(-levelled.transform.right.y) * Mathf.Rad2Deg, 1);
    }

    [Fact]
    public void BillboardsFaceTheCameraWholeOrAboutOneAxis() {
        Engine.Fresh();
        Camera cam = MainCamera(new Vector3(0, 0, -10));
        var full = Part("Full", Vector3.zero).AddComponent<SymetricalBillboard>();
        var yaw = Part("Yaw", Vector3.zero).AddComponent<PivotTrack>();
        yaw.PivotOn = PivotTrack.PivotAxisName.PivotOnY;
        var spin = Part("Sign", Vector3.zero).AddComponent<FaceCamera>();
        spin.Face = FaceCamera.FacingMode.spinonx;
        EngineLoop.RunFrames(1);

        cam.transform.position = new Vector3(10, 10, 0);
        EngineLoop.RunFrames(1);

        Assert.True(Vector3.Angle(full.transform.forward, cam.transform.position) < 0.1f);
        Assert.True(Vector3.Angle(yaw.transform.forward, Vector3.right) < 0.1f);
        Assert.Equal(0f, yaw.transform.forward.y, 4);
        cam.transform.position = new Vector3(10, 0, 0);
        EngineLoop.RunFrames(1);
        Assert.True(Vector3.Angle(spin.transform.forward, Vector3.right) < 0.1f);
    }

    [Fact]
    public void FollowerKeepsItsOffsetAndTurnsWithItsTarget() {
        Engine.Fresh();
        GameObject leader = Part("Shearer", Vector3.zero);
        var follow = Part("Cable", Vector3.zero).AddComponent<FollowPosition>();
        follow.ToFollow = leader.transform; follow.Offset = new Vector3(0, 1, -2);
        follow.Rotation = true; follow.ROffset = new Vector3(0, 90, 0);
        leader.transform.position = new Vector3(5, 0, 5);
        leader.transform.rotation = Quaternion.Euler(0, 30, 0);
        EngineLoop.RunFrames(1);

        Assert.Equal(new Vector3(5, 1, 3), follow.transform.position);
        Assert.Equal(120f, follow.transform.eulerAngles.y, 2);
    }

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
        float before = flow.GetComponent<MeshRenderer>().sharedMaterial.GetTextureOffset("_MainTex").x;
        EngineLoop.RunFrames(3);

        Assert.Equal(before + 3f, flow.GetComponent<MeshRenderer>().sharedMaterial.GetTextureOffset("_MainTex").x, 3);
        Assert.Equal((Time.time / 4f) % 1f, holo.GetComponent<MeshRenderer>().material.GetFloat("_Movement"), 4);
        Assert.Equal(Time.time, spin.GetComponent<MeshRenderer>().material.GetTextureOffset("_NoiseTex").x, 4);
    }

    [Fact]
    public void FbxTakeAnimatesThePartsOverTime() {
        Engine.Fresh(0.05f);
        GameObject root = Part("Machine", Vector3.zero);
        GameObject arm = Part("Arm", Vector3.zero, root.transform);
        var builder = new Lamination.LanimBuilder();
        Lamination.ChannelBuilder turn = builder.AddChannel("Arm/Rotate:Y");
        turn.Keyframes[0] = 0; turn.Keyframes[2] = 90;
        Lamination.ChannelBuilder slide = builder.AddChannel("Translate:X");
        slide.Keyframes[0] = 0; slide.Keyframes[2] = 4;
        Lamination.ChannelBuilder grow = builder.AddChannel("Arm/Scale:X");
        grow.Keyframes[0] = 1; grow.Keyframes[2] = 3;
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
        EngineLoop.RunFrames(40);
        Assert.Equal(90f, arm.transform.localEulerAngles.y, 1);
        Assert.Equal(0f, lam.Speed);
    }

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
        for (int i = 1; i <= 4; i++) { mover.transform.position = new Vector3(0, 0, i); EngineLoop.RunFrames(3); }

        Mesh stretched = pipe.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal("Pipe Stretch", stretched.name);
        Assert.Equal(0f, stretched.bounds.min.z, 3);
        Assert.Equal(8f, stretched.bounds.max.z, 3);
        Assert.Equal(0.5f, stretched.bounds.max.x, 3);
        Assert.Equal(new Vector3(0, 0, 8), pipe.transform.Find("Front").position);
        Assert.Equal(0f, pipe.transform.Find("Front").GetComponent<MeshFilter>().sharedMesh.bounds.max.z, 3);
        Mesh trail = Object.FindObjectsOfType<MeshFilter>().Select(f => f.sharedMesh).First(m => m != null && m.name == "Mover Trail");
        Assert.Equal(-0.5f, trail.bounds.min.z, 3);
        Assert.Equal(4.5f, trail.bounds.max.z, 3);
        Assert.True(trail.triangles.Length > 0);
    }

    [Fact]
    public void SliceOutlineWeldsOnlyWhenSmoothingAndPartsSplitAtTheCut() {
        Mesh cube = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;
        var slice = new Slicing.ModelSlice { mesh = cube, Percentage = 0.75f, Axis = Vector3.up, Smoothing = false };
        Slicing.Outline hard = slice.GetOutline();
        slice.Smoothing = true;
        Slicing.Outline smooth = slice.GetOutline();

        Assert.Equal(0.25f, hard.OffsetLength, 4);
        Assert.Equal(hard.Edges.Length * 2, hard.Vectors.Length);
        Assert.True(smooth.Vectors.Length < hard.Vectors.Length);
        Assert.All(smooth.Vectors, v => Assert.Equal(0f, v.y, 4));
        Assert.All(smooth.Normals, n => Assert.Equal(1f, n.magnitude, 3));
        Assert.Equal(0.25f, slice.GetPartMesh(true).bounds.size.y, 3);
        Assert.Equal(0.75f, slice.GetPartMesh(false).bounds.size.y, 3);
    }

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
        Input.SetKey(KeyCode.LeftShift, false);
        Assert.False(IndicatorVis.IsVisible());
        Assert.False(tag.activeSelf || label.activeSelf);
    }

    [Fact]
    public void VibrationOscillatesAndTextMeshesFollowTheirStrings() {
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
        text.enabled = false;
        Assert.False(text.TM.gameObject.activeSelf);
    }

    // The responses below join the property bus as the scene does: the Virtual Environment with InteractionSystem on DataCore,
    // each asset under the environment's Dynamic Object Base, an Identity with one SharedVariable in the interaction system's list.
    static void BusScene() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        DataCore.GetCore().AddComponent<InteractionSystem>();
        GameObject env = new GameObject("Environment");     // the environment builder, its loading from ARDI left off
        OptimisedEnvBuild.Bob = env.AddComponent<OptimisedEnvBuild>();
        OptimisedEnvBuild.Bob.enabled = false;
        new GameObject("Dynamic Object Base").transform.SetParent(env.transform);
        EngineLoop.RunFrames(1);
    }

    static SharedVariable Variable(string asset, string prop, string value, PrimitiveType shape = PrimitiveType.Cube) {
        var g = GameObject.CreatePrimitive(shape);
        g.name = asset;
        g.transform.SetParent(GameObject.Find("Dynamic Object Base").transform, false);
        g.AddComponent<Identity>().Name = asset;
        var v = g.AddComponent<SharedVariable>();
        v.Name = prop; v.Value = value;
        InteractionSystem.ISys.UpdateList();
        return v;
    }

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
        stroke.PropName = "Stroke"; stroke.Scale = 0.01f;
        stroke.Target = Part("Rod", new Vector3(0, 0, 1), ram.transform);
        EngineLoop.RunFrames(1);

        at.Set("1.5|0|2");
        angles.Set("0,90,0");
        rpm.Set("10");  // 60 degrees a second
        ram.Set("50");
        float before = rpm.transform.eulerAngles.y;
        EngineLoop.RunFrames(5);

        Assert.Equal(new Vector3(1.5f, 0, 2), at.transform.localPosition);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), angles.transform.localRotation) < 0.01f);
        Assert.Equal(30f, Mathf.DeltaAngle(before, rpm.transform.eulerAngles.y), 2);
        Assert.Equal(new Vector3(-0.5f, 0, 1), stroke.Target.transform.position);
        at.Set("");
        EngineLoop.RunFrames(1);
        Assert.True(at == null);  // an emptied position removes the object
    }

    [Fact]
    public void ValuesShowHideTintAndEnableBehaviours() {
        BusScene();
        SharedVariable mode = Variable("Light", "Mode", "off");
        GameObject lamp = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        lamp.transform.SetParent(mode.transform, false);
        var shown = lamp.AddComponent<EnabledResponse>();
        shown.Property = "Mode"; shown.ActiveValues.Add("on"); shown.ActiveValues.Add("flash");
        SharedVariable run = Variable("Motor", "Run", "0");
        run.GetComponent<Renderer>().material.SetColor("_Tint", Color.white);  // the asset shader's tint
        run.gameObject.AddComponent<ChangeColourResponse>().Property = "Run";
        SharedVariable level = Variable("Tank", "Level", "50");
        level.Minimum = 20; level.Maximum = 80;
        var inRange = level.gameObject.AddComponent<BehaviourEnabledInRangeResponse>();
        inRange.Property = "Level"; inRange.ToEnable = level.gameObject.AddComponent<VibrateResponse>();
        EngineLoop.RunFrames(2);
        Assert.True(inRange.ToEnable.enabled);

        mode.Set("flash"); run.Set("1"); level.Set("95");
        EngineLoop.RunFrames(2);
        Assert.True(lamp.activeSelf);
        Assert.Equal(new Color(0, 1, 0, 1), run.GetComponent<Renderer>().material.GetColor("_Tint"));
        Assert.False(inRange.ToEnable.enabled);

        mode.Set("off"); run.Set("0"); level.Set("30");
        EngineLoop.RunFrames(2);
        Assert.False(lamp.activeSelf);
        Assert.Equal(new Color(1, 0, 0, 1), run.GetComponent<Renderer>().material.GetColor("_Tint"));
        Assert.True(inRange.ToEnable.enabled);
    }

    [Fact]
    public void SmootherRampsAVariableAndSetResetLatchesOnItsConditions() {
        BusScene();
        SharedVariable speed = Variable("Conveyor", "Speed", "0");
        SharedVariable start = Variable("Panel", "Start", "0");
        SharedVariable stop = Variable("Panel2", "Stop", "0");
        SharedVariable latch = Variable("Relay", "Latched", "no");
        new GameObject("Smoother").AddComponent<VariableSmoother>();
        var sr = new GameObject("Latch").AddComponent<SetResetResponse>();
        sr.VariableName = "Relay.Latched"; sr.SetValue = "yes"; sr.ResetValue = "no";
        sr.OnSetVariable = "Panel.Start"; sr.OnSetValue = "1";
        sr.OnResetVariable = "Panel2.Stop"; sr.OnResetValue = "1";
        EngineLoop.RunFrames(1);

        VariableSmoother.Smooth("Conveyor.Speed", 10, 5);  // two seconds
        EngineLoop.RunFrames(10);
        float half = speed.AsFloat;
        EngineLoop.RunFrames(15);

        Assert.InRange(half, 3f, 7f);
        Assert.Equal("10", speed.Value);
        Assert.Equal("no", latch.Value);
        start.Set("1");
        EngineLoop.RunFrames(1);
        start.Set("0");
        EngineLoop.RunFrames(1);
        Assert.Equal("yes", latch.Value);
        stop.Set("1");
        EngineLoop.RunFrames(1);
        Assert.Equal("no", latch.Value);
    }

    /// <summary>A one-second legacy clip on an Animation of g.</summary>
    static AnimationClip Clip(GameObject g, string name) {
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
        EngineLoop.RunFrames(1);

        door.Set("1"); pump.Set("2.5");
        EngineLoop.RunFrames(1);
        AnimationState swing = door.GetComponent<Animation>()["Swing"];
        Assert.True(swing.enabled);
        Assert.Equal(1f, swing.speed);
        Assert.True(animator.GetBool("On"));
        Assert.False(animator.GetBool("Unknown"));

        door.Set("0"); pump.Set("0");
        EngineLoop.RunFrames(1);
        Assert.Equal(-2f, swing.speed);
        Assert.True(swing.enabled);
        Assert.False(animator.GetBool("On"));
    }

    [Fact]
    public void BindingsWriteScaledCopiedAndAcceptedValuesIntoComponentMembers() {
        BusScene();
        SharedVariable level = Variable("Tank", "Level", "0");
        level.Minimum = 0; level.Maximum = 200;
        Light lamp = level.gameObject.AddComponent<Light>();
        var range = level.gameObject.AddComponent<BindingResponse>();
        range.IncomingProperty = "Level"; range.Comp = lamp; range.ComponentProperty = "intensity";
        range.Mode = BindingResponse.BindingMode.range; range.Alpha = 1; range.Beta = 3;
        TextMesh readout = new GameObject("Readout").AddComponent<TextMesh>();
        var copy = level.gameObject.AddComponent<BindingResponse>();
        copy.IncomingProperty = "Level"; copy.Comp = readout; copy.ComponentProperty = "text";
        copy.Mode = BindingResponse.BindingMode.copy;
        SharedVariable state = Variable("Motor", "State", "0");
        var shake = state.gameObject.AddComponent<VibrateResponse>();
        var accepted = state.gameObject.AddComponent<BooleanBindingResponse>();
        accepted.IncomingProperty = "State"; accepted.Comp = shake; accepted.ComponentProperty = "amount";
        accepted.AcceptedValues = new[] { 2, 3 };
        EngineLoop.RunFrames(2);
        Assert.Equal(0f, shake.amount);

        level.Set("150"); state.Set("3");
        EngineLoop.RunFrames(1);
        Assert.Equal(2.5f, lamp.intensity, 4);
        Assert.Equal("150", readout.text);
        Assert.Equal(1f, shake.amount);
        state.Set("4");
        Assert.Equal(0f, shake.amount);
    }

    [Fact]
    public void SwitchAndAppearPlayTheirClipThenToggleTheVariableAndLabel() {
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
        appear.VariableName = "Cover"; appear.Target = lid; appear.Anim = Clip(lid, "Lift");
        EngineLoop.RunFrames(1);
        Assert.Equal("Turn On", sw.Name);

        sw.Interact(null); toggle.Interact(null); appear.Interact(null);
        Assert.Equal("1", light.Value);
        Assert.Equal("Turn Off", toggle.Name);
        Assert.True(lid.activeSelf);
        Assert.Same(cover.transform, lid.transform.parent);
        EngineLoop.RunFrames(5);
        Assert.Equal("0", power.Value);
        EngineLoop.RunUntil(() => power.Value == "1" && cover.Value == "1", 100);
        Assert.Equal("Turn Off", sw.Name);
        Assert.Equal("Turn Off", appear.Name);

        appear.Interact(null);
        EngineLoop.RunUntil(() => cover.Value == "0", 100);
        Assert.False(lid.activeSelf);
        Assert.Equal("Turn On", appear.Name);
    }

    [Fact]
    public void AnalogueValueScrubsItsClipAndAToggleSwitchesBehaviours() {
        BusScene();
        SharedVariable stroke = Variable("Press", "Stroke", "0");
        stroke.Minimum = 0; stroke.Maximum = 200;
        var scrub = stroke.gameObject.AddComponent<AnalogAnimateResponse>();
        scrub.VarName = "Stroke"; scrub.Anim = Clip(stroke.gameObject, "Travel");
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

        effects.Interact(null);
        Assert.True(shake.enabled);
        Assert.Equal("Turn Off", effects.Name);
        effects.Interact(null);
        Assert.False(shake.enabled);
        Assert.Equal("Turn On", effects.Name);
    }

    [Fact]
    public void DisplayOptionsHideEachKindTogetherAndRingsWearTheirStateTexture() {
        string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ardi-" + System.IO.Path.GetRandomFileName());
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folder, "digitaltextures"));
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "digitaltextures", "3_1.png"), new Texture2D(2, 2).EncodeToPNG());
        var server = new ArdiServer.ArdiStandIn(folder, ArdiServer.ArdiStandIn.FreePort());
        server.Start();
        try {
            Engine.Fresh(0.1f);
            EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
            GameObject core = DataCore.GetCore();
            var ardi = core.GetComponent<ARDIServer>();   // the site's server, never connected (no licence asked)
            ardi.Passive = true;
            ardi.WebServerURL = "127.0.0.1:" + server.WebPort;
            ardi.WebPortNumber = server.WebPort;
            EngineLoop.RunFrames(1);
            var display = core.GetComponent<PropertyDisplay>();
            display.Digitals.Add(new PropertyDisplay.Digital { ID = 3, RingMode = 1 });   // as the site's configuration gives a STATUS property

            GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
            var running = pump.AddComponent<SharedVariable>();
            running.Name = "Running"; running.Value = "1";
            var rings = pump.AddComponent<RingThing>();
            rings.RingBase = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            rings.RingBase.SetActive(false);
            rings.AddDigital(running, 3, "Stopped", "Running");
            GameObject marker = new GameObject("Marker"), grid = new GameObject("Grid");
            PropertyDisplay.RegisterAs(marker, PropertyDisplay.VisionOption.indicators);
            PropertyDisplay.RegisterAs(grid, PropertyDisplay.VisionOption.decorations);
            Texture ringTexture = null;
            Assert.True(EngineLoop.RunUntil(() => {
                System.Threading.Thread.Sleep(1);
                GameObject ring = GameObject.Find("Running");
                ringTexture = ring == null ? null : ring.GetComponent<MeshRenderer>().material.GetTexture("_MainTex");
                return ringTexture != null;
            }, 5000));
            Assert.Equal(2, ringTexture.width);

            var ringsButton = new GameObject("Rings Button").AddComponent<UIToggleVision>();
            ringsButton.Option = PropertyDisplay.VisionOption.rings;
            ringsButton.StateObjects = new[] { new GameObject("Off"), new GameObject("On") };
            ringsButton.Toggle();
            EngineLoop.RunFrames(1);
            Assert.Null(GameObject.Find("Running"));
            Assert.False(ringsButton.StateObjects[1].activeSelf);
            Assert.Equal(0, display.ToggleVisionOption(PropertyDisplay.VisionOption.indicators));
            Assert.False(marker.activeSelf);
            Assert.True(grid.activeSelf);
            display.DisableVisionOption(PropertyDisplay.VisionOption.decorations);
            Assert.False(grid.activeSelf);
            Assert.Equal(2, display.ToggleVisionOption(PropertyDisplay.VisionOption.alarms));
            Assert.Equal(PointerOverlayUI.AlarmMode.normalonly, display.Overlay.Alarms);
            display.Init();   // the rings' choice is kept for the site
            Assert.False(display.RingsOn);
            Assert.True(display.IndicatorsOn);
        }
        finally { server.Stop(); }
    }
}
