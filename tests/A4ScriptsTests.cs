using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class A4ScriptsTests {
    /// <summary>The caption panel of the scene, on DataCore, where the steps find it.</summary>
    static ScriptSystemNewUI ScriptPanel() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        ScriptSystemNewUI ui = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();   // the scene's caption panel, configured here
        ui.UI = new GameObject("ScriptUI");
        ui.UI.AddComponent<Animator>();
        ui.UI.AddComponent<Image>();
        ui.Caption = new GameObject("Caption").AddComponent<Text>();
        ui.BigCaption = new GameObject("BigCaption").AddComponent<Text>();
        ui.Next = new GameObject("Next");
        ui.Next.AddComponent<Image>();
        ui.Cancel = new GameObject("Cancel");
        ui.Cancel.AddComponent<RectTransform>();
        ui.ScriptImagePanel = new GameObject("ScriptImagePanel");
        ui.ScriptImagePanel.AddComponent<Animator>();
        new GameObject("Player").AddComponent<UniversalMediaPlayer>().transform.SetParent(ui.ScriptImagePanel.transform);
        ui.FadeTo = new GameObject("FadeTo").AddComponent<Image>();
        ui.FadeTo.transform.SetParent(new GameObject("FadeCanvas").transform);
        ui.UI.SetActive(false);
        GameObject env = GameObject.Find("Environment");     // the scene's environment builder, its loading from ARDI left off
        OptimisedEnvBuild.Bob = env.GetComponent<OptimisedEnvBuild>();
        OptimisedEnvBuild.Bob.enabled = false;
        new GameObject("Dynamic Object Base").transform.SetParent(env.transform);
        EngineLoop.RunFrames(1);
        return ui;
    }

    /// <summary>A part named name under parent, carrying T, as the popup prefabs hold them.</summary>
    static T Part<T>(string name, GameObject parent) where T : Component {
        GameObject g = new GameObject(name);
        g.AddComponent<RectTransform>();
        g.transform.SetParent(parent.transform, false);
        return g.AddComponent<T>();
    }

    /// <summary>The choice popup: headings, image, panel, and a scrolling list with its button template.</summary>
    static PopupChoice ChoicePopup() {
        PopupChoice popup = new GameObject("Popup").AddComponent<PopupChoice>();
        Part<Text>("Heading", popup.gameObject);
        Part<Text>("Image Heading", popup.gameObject);
        popup.Image = Part<Image>("Image", popup.gameObject).gameObject;
        popup.Canvas = Part<RectTransform>("Canvas", popup.gameObject).gameObject;
        popup.Panel = Part<RectTransform>("Panel", popup.Canvas).gameObject;
        ScrollRect list = Part<ScrollRect>("List", popup.Panel);
        popup.ListItem = Part<Button>("StyleButton", list.gameObject).gameObject;
        popup.ListItem.AddComponent<PopupChoiceButton>();
        Part<Text>("Name", popup.ListItem);
        popup.ScrollBar = Part<Scrollbar>("ScrollBar", popup.Panel).gameObject;
        return popup;
    }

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
        ScriptSystem2 script = ScriptSystem2.Run(null, "<script><comment text='Hi'/><hideobject target='Pump 1'/><nosuchstep/><delay duration='1'/></script>");
        EngineLoop.RunFrames(5);
        Assert.True(script.Playing);
        Assert.Equal("Hi", ui.Caption.text);
        Assert.True(ui.UI.activeSelf);
        Assert.False(pump.GetComponent<Renderer>().enabled);
        Assert.Equal(4, script.NumSteps());     // comment, hideobject, delay and the closing block; the unknown tag is skipped

        EngineLoop.RunFrames(70);
        Assert.True(script == null);
        Assert.True(pump.GetComponent<Renderer>().enabled);
        Assert.False(ui.UI.activeSelf);
    }

    [Fact]
    public void LoopsExpandIfsFollowThePropertyAndWaitForClickHoldsUntilNext() {
        ScriptSystemNewUI ui = ScriptPanel();
        GameObject[] valves = { Asset("Valve 1"), Asset("Valve 2"), Asset("Valve 3") };
        ScriptSystem2 script = ScriptSystem2.Run(null, "<script><option name='lockcamera'/><marker name='top'/>" +
            "<for start='1' end='3'><hideobject target='Valve %INDEX%'/></for><pause time='0.5'/>" +
            "<if property='mode' value='a|b'><showobject target='Valve 2'/></if><if property='mode' value='c'><showobject target='Valve 3'/></if>" +
            "<waitforclick caption='Continue?'/><cancel/><repeat/><showobject target='Valve 1'/></script>");
        script.Properties["mode"] = "B";
        Assert.Equal(13, script.NumSteps());
        EngineLoop.RunFrames(60);
        Assert.Equal(new[] { false, true, false }, System.Array.ConvertAll(valves, v => v.GetComponent<Renderer>().enabled));
        Assert.Equal("Continue?", ui.Caption.text);
        Assert.True(ui.Next.activeSelf);

        ui.NextButtonPressed();
        EngineLoop.RunFrames(2);
        Assert.True(valves[0].GetComponent<Renderer>().enabled);
        Assert.False(ui.Next.activeSelf);
    }

    [Fact]
    public void QueuedTextFromAnotherThreadAnInputFieldOrAStandaloneStepRunsOnTheMainThread() {
        ScriptPanel();
        DataCore.GetCore().AddComponent<ScriptQueue>();
        GameObject pump = Asset("Pump 1"), tank = Asset("Tank 1");
        EngineLoop.RunFrames(1);
        var sender = new System.Threading.Thread(() => { ScriptQueue.AddScript("<hideobject target='Pump 1'/>"); ScriptQueue.AddScript("<hideobject target='Tank 1'/>"); });
        sender.Start();
        sender.Join();
        EngineLoop.RunFrames(1);
        Assert.Empty(ScriptQueue.Instance.Queue);
        Assert.Single(DataCore.GetCore().GetComponents<ScriptSystem2>());
        Assert.False(pump.GetComponent<Renderer>().enabled || tank.GetComponent<Renderer>().enabled);

        PlayScriptButton button = new GameObject("Play").AddComponent<PlayScriptButton>();
        button.Fld = new GameObject("Field").AddComponent<InputField>();
        button.Fld.text = "<comment text='typed'/>";
        button.RunScript();
        EngineLoop.RunFrames(1);
        Assert.Equal("typed", DataCore.GetCore().GetComponent<ScriptSystemNewUI>().Caption.text);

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
        EngineLoop.RealTime = true;
        ScriptSystem2 outer = ScriptSystem2.Run(null, "<script><runscript scriptfile='inner.xml'/><comment text='after'/></script>", "file://" + folder);
        Assert.True(EngineLoop.RunUntil(() => !pump.GetComponent<Renderer>().enabled, 600));
        Assert.NotEqual("after", DataCore.GetCore().GetComponent<ScriptSystemNewUI>().Caption.text);
        Assert.True(EngineLoop.RunUntil(() => outer == null, 600));
        Assert.True(pump.GetComponent<Renderer>().enabled);
        Assert.Equal("after", DataCore.GetCore().GetComponent<ScriptSystemNewUI>().Caption.text);
    }

    [Fact]
    public void AQuizAsksEachQuestionScoresAndKeepsTheAnswersInTheScript() {
        ScriptPanel();
        Questionnaire quiz = new GameObject("Questionnaire").AddComponent<Questionnaire>();
        quiz.Questions = new System.Collections.Generic.List<Questionnaire.Question>();
        quiz.Popup = ChoicePopup();
        quiz.Canvas = Part<RectTransform>("Canvas", new GameObject("UI")).gameObject;
        EngineLoop.RunFrames(1);
        ScriptSystem2 script = ScriptSystem2.Run(null, "<script><clearquestions/><addquestion question='Pump?' answers='on,off' correctanswer='1' index='q1'/>" +
            "<addquestion question='Valve?' answers='open,shut' correctanswer='0' index='q2'/><startquestionnaire showscore='true'/><comment text='done'/></script>");
        EngineLoop.RunFrames(2);
        Assert.Equal(new[] { "on", "off" }, quiz.Popup.Items);
        quiz.Popup.ClickHandler(1, "");
        Assert.Equal(new[] { "open", "shut" }, quiz.Popup.Items);
        quiz.Popup.ClickHandler(1, "");
        Assert.Equal(1, quiz.CorrectAnswers);
        Assert.Equal("off", script.Properties["q1"]);
        Assert.Equal("shut", script.Properties["q2"]);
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
        ScriptSystem2.Run(null, "<script><duplicateobject target='Pump 1' name='Pump 2' position='5,0,0'/>" +
            "<moveobject target='Pump 2' to='Tank 1' offset='0,2,0' timing='0.5'/><deactivate target='Tank 1'/><pause time='1'/>" +
            "<remove target='Pump 1'/><waitforclick caption='look'/><remove target='Pump 2'/></script>");
        EngineLoop.RunFrames(70);
        GameObject clone = GameObject.Find("Pump 2");
        Assert.Equal(new Vector3(10, 2, 0), clone.transform.position);
        Assert.False(tank.activeSelf);
        Assert.True(pump != null);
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
        ScriptSystem2.Run(null, "<script><updatecamera position='0,5,-10' qrotation='0,0,0,1' duration='0.5'/><rotatecamera target='Pump 1' duration='0.5'/><waitforclick/></script>");
        EngineLoop.RunFrames(60);
        Assert.Equal(new Vector3(0, 5, -10), rig.transform.position);
        Vector3 toPump = (pump.transform.position - Camera.main.transform.position).normalized;
        Assert.True(Vector3.Dot(Camera.main.transform.forward, toPump) > 0.999f);
    }

    [Fact]
    public void PresentationStepsFadeShowABeaconAndACaptionThenTakeThemAway() {
        ScriptSystemNewUI ui = ScriptPanel();
        GameObject shafts = new GameObject("LShaft");
        GameObject prefab = new GameObject("Shaft");
        prefab.transform.SetParent(shafts.transform);
        prefab.AddComponent<LightShaft>();
        GameObject beam = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        beam.transform.SetParent(prefab.transform);
        beam.AddComponent<Light>();
        prefab.SetActive(false);
        GameObject pump = Asset("Pump 1");
        ScriptSystem2 script = ScriptSystem2.Run(null, "<script><fadeto/><addbeacon target='Pump 1' color='1,0,0'/><voiceover name='missing'/>" +
            "<showimagemedia caption='Look'/><removebeacon target='Pump 1'/><waitforclick caption='end'/></script>", "file://" + Application.RootFolder);
        EngineLoop.RunFrames(70);
        Assert.True(EngineLoop.RunUntil(() => script.GetStep(2).State == ScriptStep.StepStyle.stopped));    // the missing voice-over gives up
        Assert.True(ui.FadeTo.color.a >= 1 && ui.FadeTo.color.r == 0);     // faded to black
        LightShaft shaft = Object.FindObjectOfType<LightShaft>();
        Assert.Same(pump, shaft.TargetObject);
        Assert.Equal(new Color(1, 0, 0, 0.1f), shaft.GetComponentInChildren<Light>().color);
        Assert.Equal("Look", ui.Caption.text);
        ui.NextButtonPressed();
        EngineLoop.RunFrames(2);
        Assert.True(shaft == null);
        ui.NextButtonPressed();
        EngineLoop.RunFrames(3);
        Assert.False(ui.FadeTo.gameObject.activeSelf);
    }

    [Fact]
    public void SetValueSetsAMemberByNameAndTheScriptEndRestoresIt() {
        ScriptPanel();
        GameObject pump = Asset("Pump 1");
        ScriptSystem2 script = ScriptSystem2.Run(null, "<script><setvalue target='Pump 1' property='tag' value='Selected'/><pause time='0.5'/></script>");
        EngineLoop.RunFrames(5);
        Assert.Equal("Selected", pump.tag);
        EngineLoop.RunFrames(60);
        Assert.True(script == null);
        Assert.Equal("Untagged", pump.tag);
    }

    [Fact]
    public void TheCaptionPanelShowsBigTextAndItsCancelStopsTheScript() {
        ScriptSystemNewUI ui = ScriptPanel();
        ui.POC = new GameObject("Confirm").AddComponent<PopupConfirm>();
        Part<Text>("Heading", ui.POC.gameObject);
        ui.POC.Panel = Part<RectTransform>("Panel", ui.POC.gameObject).gameObject;
        GameObject pump = Asset("Pump 1");
        bool cancelled = false;
        ui.CancelAction = () => cancelled = true;
        ScriptSystem2.Run(null, "<script><hideobject target='Pump 1'/><waitforclick caption='Read this' big='true'/></script>");
        EngineLoop.RunFrames(2);
        Assert.Equal("Read this", ui.BigCaption.text);
        Assert.True(ui.UI.GetComponent<Animator>().GetBool("BigText"));
        ui.CancelButtonPressed();
        ui.HandlePopupClick(PopupConfirm.Result.yes);
        EngineLoop.RunFrames(40);
        Assert.True(cancelled);
        Assert.True(pump.GetComponent<Renderer>().enabled);
        Assert.False(ui.UI.GetComponent<Animator>().GetBool("BigText"));
    }

    [Fact]
    public void TrixFliesToAPointAndSaysWrappedText() {
        ScriptPanel();
        GameObject drone = new GameObject("Trix");
        drone.SetActive(false);
        GameObject body = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        body.transform.SetParent(drone.transform);
        body.AddComponent<Animator>();
        body.AddComponent<AudioSource>();
        TrixBehaviour trix = drone.AddComponent<TrixBehaviour>();
        trix.ForceEnabled = true;
        trix.Speech = drone.AddComponent<AudioSource>();
        trix.TextBackground = new GameObject("TextBackground");
        trix.Text = new GameObject("Text");
        trix.Text.AddComponent<TextMesh>();
        trix.Text.AddComponent<MeshRenderer>();
        trix.Text.AddComponent<WrapTextMesh>();
        trix.TextProjectionPlane = new GameObject("Plane");
        trix.TextProjectionPlane.transform.SetParent(drone.transform);
        drone.SetActive(true);
        trix.Say("Hello operator, this pump needs a check before the next shift", null);
        trix.FlyTo(new Vector3(0, 2, 10));
        EngineLoop.RunFrames(2);
        string said = trix.Text.GetComponent<TextMesh>().text;
        Assert.Equal("Hello operator, this pump\nneeds a check before the next\nshift", said);
        EngineLoop.RunFrames(600);
        Assert.Equal(new Vector3(0, 2, 10), drone.transform.position);
    }

    [Fact]
    public void AttributesFillFieldsByTypeAnyCaseAndAFalseIfOrCleanupRuleHoldsItsSteps() {
        ScriptSystemNewUI ui = ScriptPanel();
        Asset("Pump 1");
        ScriptSystem2 script = ScriptSystem2.Run(null, "<script><pause TIME='0.2'/><cameralookat target='Pump 1' timing='soon'/>" +
            "<moveobject target='Pump 1' to='Pump 1' offset='0,0,0' timing='0.25'/><if property='Mode' value='X'><pause time='9'/></if>" +
            "<comment text='kept'/><cleanup cleanpersistent='no'/><pause time='1'/><cleanup/><pause time='1'/></script>");
        Assert.Equal("0.2", ((pause)script.GetStep(0)).time);
        Assert.Equal(2f, ((cameralookat)script.GetStep(1)).Timing);
        Assert.Equal(0.25f, ((moveobject)script.GetStep(2)).Timing);
        EngineLoop.RunFrames(40);
        Assert.True(ui.UI.activeSelf);      // a persistent caption outlives a cleanup that spares persistent steps
        EngineLoop.RunFrames(60);
        Assert.False(ui.UI.activeSelf);
        EngineLoop.RunFrames(70);
        Assert.True(script == null);        // the false if skipped its 9 s pause
    }
}
