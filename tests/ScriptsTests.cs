/*
 * Exercises the XML scripting system end to end inside loaded scenes. Each test resets the engine
 * and loads a scene, then builds or finds named objects. It drives a script through
 * ScriptSystem2.Run, the thread-safe queue, the tutorial, the objective list or the editor's
 * trees. It then advances EngineLoop by frames and asserts on renderers, captions, camera poses
 * and properties. ScriptPanel has to run before Asset, because Asset parents its cubes under the
 * "Dynamic Object Base" that ScriptPanel creates, and script steps find their targets by these
 * names. Most waits are frame counts sized to outlast the scripted durations, so lengthening a
 * step's time may need more frames here.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public partial class ScriptsTests {
    /// <summary>The caption panel of the scene, on DataCore, where the steps find it.</summary>
    static ScriptSystemNewUI ScriptPanel(System.Action beforeLoading = null) {
        // The reset comes first so that nothing from an earlier test survives into this scene.
        Engine.Fresh();
        // The hook runs after the reset but before the scene loads, so files it writes, such as
        // the tutorial test's translations, are on disk when the scene's components start; null
        // skips it.
        beforeLoading?.Invoke();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        ScriptSystemNewUI ui = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();   // the scene's caption panel
        GameObject env = GameObject.Find("Environment");     // the scene's environment builder, its loading from ARDI left off
        // The static OptimisedEnvBuild.Bob is pointed at this scene's builder before it is
        // disabled, so the static refers to the scene's instance rather than whatever it held
        // before.
        OptimisedEnvBuild.Bob = env.GetComponent<OptimisedEnvBuild>();
        OptimisedEnvBuild.Bob.enabled = false;
        // Asset looks this object up by name, so any test that calls Asset without ScriptPanel
        // gets a null reference from GameObject.Find.
        new GameObject("Dynamic Object Base").transform.SetParent(env.transform);
        // One frame lets the freshly loaded scene and the new parent settle before the test starts
        // a script.
        EngineLoop.RunFrames(1);
        return ui;
    }

    /// <summary>
    /// A cube primitive comes with a Renderer, and the show and hide assertions read its enabled
    /// flag; the name is what script targets such as 'Pump 1' match.
    /// </summary>
    static GameObject Asset(string name) {
        GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.name = name;
        g.transform.SetParent(GameObject.Find("Dynamic Object Base").transform);
        return g;
    }

    [Fact]
    public void AnXmlScriptRunsOneStepPerTagAndCleansUpAtTheEnd() {
        ScriptSystemNewUI ui = ScriptPanel();
        GameObject pump = Asset("Pump 1");
        Identity id = pump.AddComponent<Identity>();
        id.Name = "Pump 1";
        id.ARDIID = 3;
        // The script mixes five known steps with one unknown tag, so the step count below shows
        // which tags become steps.
        ScriptSystem2 script = ScriptSystem2.Run(null, "<script><comment text='Hi'/><hideobject target='Pump 1'/><nosuchstep/><focus target='none'/>" +
            "<setdata asset='Pump 1' property='Running' value='1'/><delay duration='1'/></script>");
        // Five frames are well inside the one-unit delay, so the script is still playing while the
        // comment and the hide have already taken effect.
        EngineLoop.RunFrames(5);
        Assert.True(script.Playing);
        Assert.Equal("Hi", ui.Caption.text);
        Assert.True(ui.UI.activeSelf);
        Assert.False(pump.GetComponent<Renderer>().enabled);
        Assert.Equal(6, script.NumSteps());     // comment, hideobject, focus, setdata, delay and the closing block; the unknown tag is skipped

        // Seventy frames run past the delay; the script ends and destroys its component, and
        // Unity's overloaded == reports a destroyed object as null, which is why the check is
        // script == null rather than Assert.Null.
        EngineLoop.RunFrames(70);
        Assert.True(script == null);
        // The end of the script undoes its hide and closes the caption panel.
        Assert.True(pump.GetComponent<Renderer>().enabled);
        Assert.False(ui.UI.activeSelf);
    }

    [Fact]
    public void LoopsExpandIfsFollowThePropertyAndWaitForClickHoldsUntilNext() {
        ScriptSystemNewUI ui = ScriptPanel();
        GameObject[] valves = { Asset("Valve 1"), Asset("Valve 2"), Asset("Valve 3") };
        // The for loop substitutes 1 to 3 for %INDEX%, so it hides Valve 1, Valve 2 and Valve 3 in
        // turn.
        ScriptSystem2 script = ScriptSystem2.Run(null, "<script><option name='lockcamera'/><marker name='top'/>" +
            "<for start='1' end='3'><hideobject target='Valve %INDEX%'/></for><pause time='0.5'/>" +
            "<if property='mode' value='a|b'><showobject target='Valve 2'/></if><if property='mode' value='c'><showobject target='Valve 3'/></if>" +
            "<waitforclick caption='Continue?'/><cancel/><repeat/><showobject target='Valve 1'/></script>");
        // Properties is set after Run returns but before any frame runs, so the if steps see mode
        // = "B" when they execute.
        script.Properties["mode"] = "B";
        Assert.Equal(13, script.NumSteps());
        EngineLoop.RunFrames(60);
        // All three valves were hidden by the loop; only Valve 2 is shown again, because "B"
        // matches the 'a|b' if while the 'c' if does not fire, and Valve 1's showobject sits
        // behind the waitforclick.
        Assert.Equal(new[] { false, true, false }, System.Array.ConvertAll(valves, v => v.GetComponent<Renderer>().enabled));
        Assert.Equal("Continue?", ui.Caption.text);
        Assert.True(ui.Next.activeSelf);

        // Invoking the Next button's onClick releases the waitforclick; within two frames the
        // remaining steps reach the final showobject, and Next is hidden again.
        ui.Next.GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        Assert.True(valves[0].GetComponent<Renderer>().enabled);
        Assert.False(ui.Next.activeSelf);
    }

    [Fact]
    public void QueuedTextFromAnotherThreadAnInputFieldOrAStandaloneStepRunsOnTheMainThread() {
        ScriptPanel();
        GameObject pump = Asset("Pump 1"), tank = Asset("Tank 1");
        EngineLoop.RunFrames(1);
        // AddScript is called from a background thread; Join makes sure both snippets are queued
        // before the next frame runs.
        var sender = new System.Threading.Thread(() => { ScriptQueue.AddScript("<hideobject target='Pump 1'/>"); ScriptQueue.AddScript("<hideobject target='Tank 1'/>"); });
        sender.Start();
        sender.Join();
        // One main-thread frame drains the queue, and both snippets end up in a single
        // ScriptSystem2 on DataCore, which hides both objects.
        EngineLoop.RunFrames(1);
        Assert.Empty(ScriptQueue.Instance.Queue);
        Assert.Single(DataCore.GetCore().GetComponents<ScriptSystem2>());
        Assert.False(pump.GetComponent<Renderer>().enabled || tank.GetComponent<Renderer>().enabled);

        // RunScriptStep runs a lone step object outside any script and returns a GameObject that
        // is destroyed when the 0.1 pause ends, so after ten frames it compares equal to null.
        GameObject point = StandaloneScriptPoint.RunScriptStep(new pause { time = "0.1" });
        EngineLoop.RunFrames(10);
        Assert.True(point == null);
    }

    [Fact]
    public void RunScriptStartsAnotherScriptFileAndWaitsForItsEnd() {
        ScriptPanel();
        GameObject pump = Asset("Pump 1");
        string folder = System.IO.Path.Combine(Application.RootFolder, "scripts");
        System.IO.Directory.CreateDirectory(folder);
        System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "inner.xml"), "<script><hideobject target='Pump 1'/><pause time='0.5'/></script>");
        // EngineLoop is switched to real time for this test, and each RunUntil below is given a
        // limit of 600.
        EngineLoop.RealTime = true;
        ScriptSystem2 outer = ScriptSystem2.Run(null, "<script><runscript scriptfile='inner.xml'/><comment text='after'/></script>", "file://" + folder);
        // While the inner script's pause is running, the outer script's next caption has not
        // appeared, so runscript holds the outer script until the inner one ends.
        Assert.True(EngineLoop.RunUntil(() => !pump.GetComponent<Renderer>().enabled, 600));
        Assert.NotEqual("after", DataCore.GetCore().GetComponent<ScriptSystemNewUI>().Caption.text);
        // The outer script ends only after the inner one; the pump is visible again after both
        // end, and the caption shows "after".
        Assert.True(EngineLoop.RunUntil(() => outer == null, 600));
        Assert.True(pump.GetComponent<Renderer>().enabled);
        Assert.Equal("after", DataCore.GetCore().GetComponent<ScriptSystemNewUI>().Caption.text);
    }

    [Fact]
    public void AQuizAsksEachQuestionScoresAndKeepsTheAnswersInTheScript() {
        ScriptPanel();
        Questionnaire quiz = Questionnaire.Instance;   // the scene's, with its choice popup
        EngineLoop.RunFrames(1);
        // Each question stores the index of its correct answer and an index name under which the
        // chosen answer is kept; 'on,off' becomes the popup's two items.
        ScriptSystem2 script = ScriptSystem2.Run(null, "<script><clearquestions/><addquestion question='Pump?' answers='on,off' correctanswer='1' index='q1'/>" +
            "<addquestion question='Valve?' answers='open,shut' correctanswer='0' index='q2'/><startquestionnaire showscore='true'/><comment text='done'/></script>");
        EngineLoop.RunFrames(2);
        Assert.Equal(new[] { "on", "off" }, quiz.Popup.Items);
        // Choosing item 1 answers "off" to the first question, which matches its correctanswer 1,
        // and moves the popup on to the second question's items.
        quiz.Popup.ClickHandler(1, "");
        Assert.Equal(new[] { "open", "shut" }, quiz.Popup.Items);
        // Item 1 on the second question is "shut" while its correct answer is 0, so one of the two
        // answers is correct.
        quiz.Popup.ClickHandler(1, "");
        Assert.Equal(1, quiz.CorrectAnswers);
        // The chosen answer texts, not their indexes, are stored in the script's Properties under
        // 'q1' and 'q2'.
        Assert.Equal("off", script.Properties["q1"]);
        Assert.Equal("shut", script.Properties["q2"]);
        // With showscore set, the script is still held at the questionnaire after both answers;
        // only a further popup click lets the comment step run.
        EngineLoop.RunFrames(2);
        Assert.NotEqual("done", DataCore.GetCore().GetComponent<ScriptSystemNewUI>().Caption.text);
        quiz.Popup.ClickHandler(0, "");
        EngineLoop.RunFrames(2);
        Assert.Equal("done", DataCore.GetCore().GetComponent<ScriptSystemNewUI>().Caption.text);
    }

    [Fact]
    public void ObjectStepsCloneMoveDeactivateAndRemoveOnlyScriptMadeObjects() {
        ScriptPanel();
        GameObject pump = Asset("Pump 1"), tank = Asset("Tank 1");
        tank.transform.position = new Vector3(10, 0, 0);
        // The clone Pump 2 starts at (5, 0, 0), and moveobject sends it to Tank 1 at (10, 0, 0)
        // plus the offset (0, 2, 0), so it should end at (10, 2, 0).
        ScriptSystem2.Run(null, "<script><duplicateobject target='Pump 1' name='Pump 2' position='5,0,0'/>" +
            "<moveobject target='Pump 2' to='Tank 1' offset='0,2,0' timing='0.5'/><deactivate target='Tank 1'/><pause time='1'/>" +
            "<remove target='Pump 1'/><waitforclick caption='look'/><remove target='Pump 2'/></script>");
        // Seventy frames cover the move and the one-unit pause, so the script has reached the
        // waitforclick after trying to remove Pump 1.
        EngineLoop.RunFrames(70);
        GameObject clone = GameObject.Find("Pump 2");
        Assert.Equal(new Vector3(10, 2, 0), clone.transform.position);
        Assert.False(tank.activeSelf);
        // Pump 1 was placed by the test rather than made by the script, and the remove step leaves
        // it in place.
        Assert.True(pump != null);
        // Next releases the waitforclick, and the second remove destroys the clone that the script
        // made.
        DataCore.GetCore().GetComponent<ScriptSystemNewUI>().NextButtonPressed();
        EngineLoop.RunFrames(2);
        Assert.True(clone == null);
    }

    [Fact]
    public void CameraStepsFlyTheRigAndTurnTheCameraToATarget() {
        ScriptPanel();
        GameObject rig = GameObject.Find("Camera Rig");     // the scene's rig, carrying the main camera
        GameObject pump = Asset("Pump 1");
        pump.transform.position = new Vector3(0, 0, 10);
        // updatecamera places the rig at (0, 5, -10) with the identity rotation, and rotatecamera
        // then turns the camera toward the pump at (0, 0, 10); the trailing waitforclick keeps the
        // script, and the pose, alive while the assertions run.
        ScriptSystem2.Run(null, "<script><updatecamera position='0,5,-10' qrotation='0,0,0,1' duration='0.5'/><rotatecamera target='Pump 1' duration='0.5'/><waitforclick/></script>");
        EngineLoop.RunFrames(60);
        Assert.Equal(new Vector3(0, 5, -10), rig.transform.position);
        Vector3 toPump = (pump.transform.position - Camera.main.transform.position).normalized;
        // A dot product above 0.999 between unit vectors means the camera faces within about 2.6
        // degrees of the pump.
        Assert.True(Vector3.Dot(Camera.main.transform.forward, toPump) > 0.999f);

        // movecamera flies the rig to the offset from the target's centre and turns it to face the target; with no input it stays there.
        ScriptSystem2.Run(null, "<script><movecamera target='Pump 1' offset='0,2,-6' duration='0.5'/></script>");
        EngineLoop.RunFrames(60);
        // The pump's centre (0, 0, 10) plus the offset (0, 2, -6) gives the expected rig position
        // (0, 2, 4).
        Assert.Equal(new Vector3(0, 2, 4), rig.transform.position);
        Assert.True(rig.GetComponent<OrbitalCamera>().FlightMode);
        EngineLoop.RunFrames(300);   // within the attract mode's idle time (10 s), which flies the camera on its own
        Assert.Equal(new Vector3(0, 2, 4), rig.transform.position);
        // After the 300 idle frames the rig still faces the pump to the same tolerance.
        Assert.True(Vector3.Dot(rig.transform.forward, (pump.transform.position - rig.transform.position).normalized) > 0.999f);
    }

    [Fact]
    public void PresentationStepsFadeShowABeaconAndACaptionThenTakeThemAway() {
        ScriptSystemNewUI ui = ScriptPanel();   // the scene holds the beacon ("LShaft")
        GameObject pump = Asset("Pump 1");
        // The script is given Application.RootFolder as its base, where no voice-over file named
        // 'missing' exists.
        ScriptSystem2 script = ScriptSystem2.Run(null, "<script><fadeto/><addbeacon target='Pump 1' color='1,0,0'/><voiceover name='missing'/>" +
            "<showimagemedia caption='Look'/><removebeacon target='Pump 1'/><waitforclick caption='end'/></script>", "file://" + Application.RootFolder);
        EngineLoop.RunFrames(70);
        // Step 2 is the voiceover, counting fadeto as 0 and addbeacon as 1; the wait relies on it
        // reaching the stopped state without its file.
        Assert.True(EngineLoop.RunUntil(() => script.GetStep(2).State == ScriptStep.StepStyle.stopped));    // the missing voice-over gives up
        Assert.True(ui.FadeTo.color.a >= 1 && ui.FadeTo.color.r == 0);     // faded to black
        LightShaft shaft = Object.FindObjectOfType<LightShaft>();
        Assert.Same(pump, shaft.TargetObject);
        // The beacon colour (1, 0, 0) comes out on the shaft's light with an alpha of 0.1.
        Assert.Equal(new Color(1, 0, 0, 0.1f), shaft.GetComponentInChildren<Light>().color);
        Assert.Equal("Look", ui.Caption.text);
        // The first Next releases the image caption, and the following removebeacon destroys the
        // shaft.
        ui.NextButtonPressed();
        EngineLoop.RunFrames(2);
        Assert.True(shaft == null);
        // The second Next releases the last waitforclick; the script ends and its cleanup
        // deactivates the fade overlay.
        ui.NextButtonPressed();
        EngineLoop.RunFrames(3);
        Assert.False(ui.FadeTo.gameObject.activeSelf);
    }

    [Fact]
    public void SetValueSetsAMemberByNameAndTheScriptEndRestoresIt() {
        ScriptPanel();
        GameObject pump = Asset("Pump 1");
        // setvalue writes the GameObject member named by 'property' by its name, here the tag, and
        // the pause keeps the script alive long enough to observe it.
        ScriptSystem2 script = ScriptSystem2.Run(null, "<script><setvalue target='Pump 1' property='tag' value='Selected'/><pause time='0.5'/></script>");
        EngineLoop.RunFrames(5);
        Assert.Equal("Selected", pump.tag);
        EngineLoop.RunFrames(60);
        Assert.True(script == null);
        // Once the script has ended, the tag is back to the "Untagged" it had before.
        Assert.Equal("Untagged", pump.tag);
    }

    [Fact]
    public void TheCaptionPanelShowsBigTextAndItsCancelStopsTheScript() {
        ScriptSystemNewUI ui = ScriptPanel();
        GameObject pump = Asset("Pump 1");
        bool cancelled = false;
        // The panel's cancel action is replaced with a flag, so the test can see that the
        // confirmed cancel reached it.
        ui.CancelAction = () => cancelled = true;
        ScriptSystem2.Run(null, "<script><hideobject target='Pump 1'/><waitforclick caption='Read this' big='true'/></script>");
        EngineLoop.RunFrames(2);
        Assert.Equal("Read this", ui.BigCaption.text);
        Assert.True(ui.UI.GetComponent<Animator>().GetBool("BigText"));
        // Cancel opens a confirmation panel, and its Yes button confirms the cancel.
        ui.Cancel.GetComponent<Button>().onClick.Invoke();
        ui.POC.Panel.transform.Find("Yes").GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(40);
        Assert.True(cancelled);
        // After the cancel, the hide is undone and the big-text animator flag is cleared, just as
        // at a normal end.
        Assert.True(pump.GetComponent<Renderer>().enabled);
        Assert.False(ui.UI.GetComponent<Animator>().GetBool("BigText"));
    }

    [Fact]
    public void TrixFliesToAPointAndSaysWrappedText() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.Training);   // the training scene's assistant, on without VR
        EngineLoop.RunFrames(1);
        TrixBehaviour trix = TrixBehaviour.Instance;
        GameObject drone = GameObject.Find("Trix");
        Assert.Same(drone.GetComponent<TrixBehaviour>(), trix);
        // The expected text breaks only at spaces between words, giving three lines.
        trix.Say("Hello operator, this pump needs a check before the next shift", null);
        trix.FlyTo(new Vector3(0, 2, 10));
        EngineLoop.RunFrames(2);
        string said = trix.Text.GetComponent<TextMesh>().text;
        Assert.Equal("Hello operator, this pump\nneeds a check before the next\nshift", said);
        // 600 frames give the flight to (0, 2, 10) time to finish.
        EngineLoop.RunFrames(600);
        Assert.Equal(new Vector3(0, 2, 10), drone.transform.position);
        trix.Say("Arrived", null);   // a say after the move shows its text again
        EngineLoop.RunFrames(2);
        Assert.True(trix.Text.activeSelf);
        Assert.Equal("Arrived", trix.Text.GetComponent<TextMesh>().text);
        // Activator is asked for a VideoClip through its parameterless constructor, with the true
        // argument allowing a non-public one.
        var clip = (UnityEngine.Video.VideoClip)System.Activator.CreateInstance(typeof(UnityEngine.Video.VideoClip), true);
        // The clip is registered under "Trix/Videos/" plus the name that ShowVideo is given.
        Resources.RegisterAsset("Trix/Videos/Pump Check", clip);   // a video it shows plays on its image plane
        trix.ShowVideo("Pump Check");
        EngineLoop.RunFrames(2);
        Assert.True(trix.ImagePlane.activeSelf);
        Assert.Same(clip, trix.ImagePlane.GetComponent<UnityEngine.Video.VideoPlayer>().clip);

        // Pointing the laser at the valve fits a laser on the nearer arm and points that arm at the valve, then at the pump.
        GameObject valve = GameObject.Find("Valve 1");
        trix.PointLaserAt(valve);
        // A laser counts as fitted when the first child of its LaserTool is active; there is one
        // tool per arm.
        System.Func<LaserTool> fitted = () => System.Array.Find(drone.GetComponentsInChildren<LaserTool>(), l => l.transform.GetChild(0).gameObject.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => fitted() != null, 600));
        DynamicPoint arms = drone.GetComponent<DynamicPoint>();
        Assert.True(arms.IsPointing);
        Assert.Same(valve, arms.Target);
        // The pointing arm must match the fitted laser: "LLaser" means the left arm, any other
        // name the right.
        Assert.Equal(fitted().Name == "LLaser" ? DynamicPoint.Arm.Left : DynamicPoint.Arm.Right, arms.PointingArm);
        GameObject pump = GameObject.Find("Pump 1");
        trix.PointLaserAt(pump);
        // A second PointLaserAt retargets the arms to the pump.
        Assert.True(EngineLoop.RunUntil(() => arms.Target == pump, 600));
    }

    [Fact]
    public void AttributesFillFieldsByTypeAnyCaseAndAFalseIfOrCleanupRuleHoldsItsSteps() {
        ScriptSystemNewUI ui = ScriptPanel();
        Asset("Pump 1");
        // The attribute is written 'TIME' in capitals, and cameralookat's timing 'soon' is not a
        // number; the assertions below show how each is read into its field.
        ScriptSystem2 script = ScriptSystem2.Run(null, "<script><pause TIME='0.2'/><cameralookat target='Pump 1' timing='soon'/>" +
            "<moveobject target='Pump 1' to='Pump 1' offset='0,0,0' timing='0.25'/><if property='Mode' value='X'><pause time='9'/></if>" +
            "<comment text='kept'/><cleanup cleanpersistent='no'/><pause time='1'/><cleanup/><pause time='1'/></script>");
        Assert.Equal("0.2", ((pause)script.GetStep(0)).time);
        // The unparsable 'soon' leaves Timing at 2.
        Assert.Equal(2f, ((cameralookat)script.GetStep(1)).Timing);
        Assert.Equal(0.25f, ((moveobject)script.GetStep(2)).Timing);
        // After forty frames the first cleanup, with cleanpersistent='no', has run while the
        // comment caption still shows.
        EngineLoop.RunFrames(40);
        Assert.True(ui.UI.activeSelf);      // a persistent caption outlives a cleanup that spares persistent steps
        // Sixty more frames reach the plain cleanup, which closes the caption as well.
        EngineLoop.RunFrames(60);
        Assert.False(ui.UI.activeSelf);
        EngineLoop.RunFrames(70);
        // The whole run totals 170 frames, far too few for the 9-unit pause, so the false if must
        // have held its child.
        Assert.True(script == null);        // the false if skipped its 9 s pause
    }

    [Fact]
    public void ATutorialAdvancesOnEachCompletedActionWithItsTranslatedTextHighlightAndVoice() {
        // The translation file holds, for each step, a colon-prefixed step name, a title line and
        // a caption line; "Welcome" also gets a 64-byte .wav file for its voice-over.
        ScriptSystemNewUI ui = ScriptPanel(() => {   // the captions in the default language, with the first step's voice-over
            string ardi = System.IO.Path.Combine(Application.streamingAssetsPath, "ARDI", "en");
            System.IO.Directory.CreateDirectory(ardi);
            System.IO.File.WriteAllText(System.IO.Path.Combine(ardi, "translation.txt"), string.Join(System.Environment.NewLine, ":Welcome", "Hello", "Press Next to begin.", "", ":Move", "Move", "Press W."));
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(ardi, "Welcome.wav"), new byte[64]);
        });
        // With the camera's parent controller off, only the test's own rotations move the view.
        Camera.main.transform.parent.GetComponent<OrbitalCamera>().enabled = false;     // the test turns the camera itself
        Camera.main.transform.rotation = Quaternion.identity;
        GameObject pump = Asset("Pump 1");
        // The pump sits 10 units along +x from the camera, while the identity rotation faces +z.
        pump.transform.position = Camera.main.transform.position + new Vector3(10, 0, 0);
        Scenario tut = GameObject.Find("Tutorial").GetComponent<Scenario>();   // the scene's tutorial and its captions
        // The translations are loaded on a worker thread, so the test waits on LoadingComplete
        // with a large limit.
        Assert.True(EngineLoop.RunUntil(() => tut.TranslationManager.LoadingComplete, 20000));     // files come in on a worker thread

        // The scene's own steps are replaced by five steps, one of each style, ending with
        // EndOfTutorial.
        tut.Steps.Clear();   // this tutorial's steps
        tut.Steps.Add(new Scenario.Step { StepName = "Welcome", Style = Scenario.Step.StepType.description, Action = "NextPressed" });
        tut.Steps.Add(new Scenario.Step { StepName = "Move", Style = Scenario.Step.StepType.KeyPress, Action = "Moved", WaitForKey = new System.Collections.Generic.List<KeyCode> { KeyCode.W } });
        tut.Steps.Add(new Scenario.Step { StepName = "Look", Style = Scenario.Step.StepType.Rotation, Action = "Looked", value = 30 });
        tut.Steps.Add(new Scenario.Step { StepName = "Find", Style = Scenario.Step.StepType.interaction, Action = "Spotted", Target = pump });
        tut.Steps.Add(new Scenario.Step { StepName = "End", Style = Scenario.Step.StepType.EndOfTutorial });
        GameObject.Find("Begin Tutorial").GetComponent<Button>().onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => tut.Audio.clip != null && ui.Caption.text != "", 20000));
        Assert.Equal("Welcome.wav", tut.Audio.clip.name);
        Assert.Equal("Press Next to begin.", ui.Caption.text);
        Assert.Equal("Hello", tut.CaptionTitle.text);

        // Pressing Next completes the description step, whose Action is "NextPressed".
        TutorialStepsTo(1, () => ui.NextButtonPressed(), tut);
        Assert.Equal("Move", tut.CaptionTitle.text);
        Assert.True(EngineLoop.RunUntil(() => ui.Caption.text == "Press W.", 60));     // the queue runs a batch at most every 0.2 s
        // Holding W completes the key-press step; the key is released afterwards so that it is not
        // held for later steps.
        TutorialStepsTo(2, () => Input.SetKey(KeyCode.W, true), tut);
        Input.SetKey(KeyCode.W, false);
        EngineLoop.RunFrames(2);
        // A 90-degree turn to the left is the rotation that completes the step with value 30.
        TutorialStepsTo(3, () => Camera.main.transform.rotation = Quaternion.Euler(0, -90, 0), tut);
        EngineLoop.RunFrames(2);
        Assert.NotNull(pump.GetComponent<InteractionBeacon>());     // the step's target is highlighted
        // The raycast check fires "Spotted", the Find step's Action, using the camera as its
        // origin.
        pump.AddComponent<CheckRaycast>().ActionComplete = "Spotted";
        pump.GetComponent<CheckRaycast>().Origin = Camera.main.gameObject;
        // At the current -90 yaw the camera faces -x, where this cube is placed, so a hit on
        // another object on the same layer must not complete the step.
        GameObject other = GameObject.CreatePrimitive(PrimitiveType.Cube);   // another object on the pump's layer, in view: not the target
        other.layer = pump.layer;
        other.transform.position = Camera.main.transform.position - new Vector3(10, 0, 0);
        // Turning to +90 faces +x, where the pump is, which completes the Find step.
        TutorialStepsTo(4, () => Camera.main.transform.rotation = Quaternion.Euler(0, 90, 0), tut);
        EngineLoop.RunFrames(3);
        // On reaching the end, the tutorial removes the highlight, disables itself and closes the
        // caption panel.
        Assert.True(pump.GetComponent<InteractionBeacon>() == null);
        Assert.False(tut.enabled);
        Assert.False(ui.UI.activeSelf);
    }

    /// <summary>Does the action and runs the tutorial until it reaches the step.</summary>
    static void TutorialStepsTo(int step, System.Action act, Scenario tut) {
        // Two frames first, so the assertion that the tutorial has not yet reached the step shows
        // that the action is what moves it on.
        EngineLoop.RunFrames(2);
        Assert.NotEqual(step, tut.CurrentStep);
        act();
        // The tutorial has up to 30 to reach the step after the action.
        Assert.True(EngineLoop.RunUntil(() => tut.CurrentStep == step, 30));
    }

    // The training plant's checklist, its valve opened by the step a user writes (an `@/` path into the plant,
    // the site's assets built beside it).
    [Fact]
    public void ObjectivesTickInSequenceAsTheirPropertiesReachTheValueAndTheNextTargetLightsUp() {
        Engine.Fresh();
        // The site's server is stopped in finally, so a failed assertion does not leave it
        // running.
        ArdiServer.ArdiStandIn server = Engine.SampleSite();
        try {
            Program.HandOnServer("127.0.0.1:" + server.WebPort);
            EngineLoop.LoadSceneNow(Scenes.Training);
            GameObject valve = GameObject.Find("Valve 1"), pump = GameObject.Find("Pump 1");
            SharedVariable run = pump.GetComponent<SharedVariable>();
            Objective list = GameObject.Find("Objectives").GetComponent<Objective>();
            Engine.SampleAssetIds();
            // Only the first objective's target, the valve, is highlighted at the start.
            Assert.Equal("Highlight", valve.GetComponent<Renderer>().material.shader.name);
            Assert.Equal("Standard", pump.GetComponent<Renderer>().material.shader.name);

            // The '@/' path names the valve's Open property inside the plant, and setting it to 1
            // meets the first objective.
            ScriptSystem2.Run(null, "<script><setproperty target=\"@/Valve 1/Open\" amount=\"1\"/></script>");
            InteractionSystem data = DataCore.GetCore().GetComponent<InteractionSystem>();
            Assert.True(EngineLoop.RunUntil(() => data.Recording, 10));
            // Recording switches on and then off again while the change is replayed.
            Assert.True(EngineLoop.RunUntil(() => !data.Recording, 1000));     // the valve's activity tour replays the change
            Assert.False(list.Objectives[0].State);     // ticked
            Assert.Equal("Standard", valve.GetComponent<Renderer>().material.shader.name);
            // With the valve's objective ticked, the highlight moves from the valve to the pump,
            // the next target.
            Assert.Equal("Highlight", pump.GetComponent<Renderer>().material.shader.name);
            // Setting the pump's variable to "1" completes the last objective, which empties the
            // heading and removes the pump's highlight.
            run.Set("1");
            EngineLoop.RunFrames(2);
            Assert.Equal("", list.Heading);             // all done: the checklist closes
            Assert.Equal("Standard", pump.GetComponent<Renderer>().material.shader.name);
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void AnActivityPointTakesTheCameraToItWhenItsConditionFiresReplayingTheChangeThenBack() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.Training);   // the valve's activity point: opened (Open = 1) at (30, 0, 0), viewed from (0, 2, -6)
        InteractionSystem data = DataCore.GetCore().GetComponent<InteractionSystem>();
        GameObject valve = GameObject.Find("Valve 1");
        SharedVariable open = valve.GetComponent<SharedVariable>();
        EngineLoop.RunFrames(2);
        Vector3 home = Camera.main.transform.position;

        // Opening the valve fires its activity point's condition at once, in the same call.
        open.Set("1");
        Assert.True(data.Recording);        // the change is replayed from just before it ...
        Assert.Equal(0f, data.PlaySpeed);   // ... held while the camera flies there
        EngineLoop.RunFrames(70);
        // The point at (30, 0, 0) plus the view offset (0, 2, -6) gives the camera position (30,
        // 2, -6).
        Assert.Equal(new Vector3(30, 2, -6), Camera.main.transform.position);
        Assert.True(Vector3.Angle(Camera.main.transform.forward, valve.transform.position - Camera.main.transform.position) < 0.1f);
        // Once the camera has arrived, the replay runs at speed 1.
        Assert.Equal(1f, data.PlaySpeed);
        Assert.True(EngineLoop.RunUntil(() => open.Value == "1", 100));   // the replay reaches the change
        EngineLoop.RunFrames(200);
        // After the replay, the camera is back at its starting position and recording has stopped.
        Assert.Equal(home, Camera.main.transform.position);
        Assert.False(data.Recording);
    }

    static string[] Titles(GameObject content) {
        // The texts of every Text under content, in hierarchy order, so the assertions also check
        // how the tree is ordered.
        return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(content.GetComponentsInChildren<Text>(), t => t.text));
    }

    static GameObject Row(GameObject content, string title) {
        // Returns the parent of the first Text whose text equals title, which is the row to click;
        // if no text matches, Find returns null and this throws.
        return System.Array.Find(content.GetComponentsInChildren<Text>(), t => t.text == title).transform.parent.gameObject;
    }

    // The script editor scene's command tree (from resources/Scripting/ScriptLanguage.xml) and object tree
    // (the site's built assets) build a step for the chosen object and the value typed, its Play button runs it on that
    // asset; a preset button runs its preset step.
    [Fact]
    public void TheAuthoringTreesBuildARunnableStepFromTheChosenCommandObjectAndValue() {
        Engine.Fresh();
        ArdiServer.ArdiStandIn server = Engine.SampleSite();
        try {
            Program.HandOnServer("127.0.0.1:" + server.WebPort);
            EngineLoop.LoadSceneNow(Scenes.ScriptEditor);
            GameObject editor = GameObject.Find("Script Editor");
            StepParameters form = editor.GetComponentInChildren<StepParameters>();
            GameObject commands = GameObject.Find("Commands"), objects = GameObject.Find("Objects");
            Engine.SampleAssetIds();
            EngineLoop.RunFrames(2);
            GameObject pump = GameObject.Find("Pump 1"), tank = GameObject.Find("Tank 1");
            SharedVariable temperature = System.Array.Find(pump.GetComponents<SharedVariable>(), v => v.Name == "Temperature");
            // The command tree starts with the Presentation group followed by its two entries.
            Assert.Equal(new[] { "Presentation", "Show Caption", "Pause" }, Titles(commands));
            // Clicking the group's icon folds it, leaving only the group's own title.
            Click(Row(commands, "Presentation").transform.Find("Icon").gameObject);
            Assert.Equal(new[] { "Presentation" }, Titles(commands));
            Assert.Equal(new[] { "Dynamic Object Base", "Tank 1", "Pump 1", "Forklift" }, Titles(objects));

            Click(Row(objects, "Tank 1"));
            EngineLoop.RunFrames(1);
            Click(Row(commands, "Hide Object"));
            // Choosing Tank 1 and then Hide Object writes the step's XML into the Result field.
            Assert.Equal("<hideobject Target=\"Tank 1\"/>", form.Result.GetComponent<InputField>().text);
            Click(GameObject.Find("Play Script"));
            EngineLoop.RunFrames(2);
            Assert.False(tank.GetComponent<Renderer>().enabled);

            Click(Row(objects, "Pump 1"));
            EngineLoop.RunFrames(1);
            Assert.NotNull(pump.GetComponent<InteractionBeacon>());
            // Once Pump 1 is chosen it is highlighted, and the command tree is rebuilt for it,
            // with one Set Property entry per shared variable, its name in bold.
            Assert.Equal(new[] { "Objects", "Hide Object", "Show Object", "Camera", "Look At", "Data", "<b>Running</b> - Set Property", "<b>Temperature</b> - Set Property" }, Titles(commands));
            Click(Row(commands, "<b>Temperature</b> - Set Property"));
            Assert.True(editor.GetComponent<Animator>().GetBool("ShowDetail"));
            form.Content.GetComponentInChildren<InputField>().text = "55";
            // Typing into the form's field updates the XML at once, with the property written as
            // an '@/' path.
            Assert.Equal("<setproperty Target=\"@/Pump 1/Temperature\" Amount=\"55\"/>", form.Result.GetComponent<InputField>().text);
            Click(GameObject.Find("Play Script"));
            EngineLoop.RunFrames(2);
            Assert.Equal("55", temperature.Value);

            // The preset button runs its own step, which shows the pump check caption.
            Click(GameObject.Find("Run Preset"));
            EngineLoop.RunFrames(2);
            Assert.Equal("Check the pump before starting.", DataCore.GetCore().GetComponent<ScriptSystemNewUI>().Caption.text);
        }
        finally { server.Stop(); }
    }

    static void Click(GameObject button) {
        // UnityEvent.Invoke calls the listeners directly, without pointer events or any check of
        // whether the button is interactable.
        button.GetComponent<Button>().onClick.Invoke();
    }
}
