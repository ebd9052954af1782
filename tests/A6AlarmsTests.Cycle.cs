using System.Linq;
using UnityEngine;
using Xunit;

// The alarm tests that need AlarmManager, the property bus and the screen pointers: these wait, with SharedProperty,
// InteractionSystem, AlarmManager and PointerOverlayUI (one cycle of types), for the core's cycle to build (A5, A8 and
// the files it reaches), and stay out of the test build until then (tests.csproj). They expect the start to put
// InteractionSystem, AlarmManager and PinSet on DataCore and AlarmPointDisplay and PointerOverlayUI on the main camera.
public partial class A6AlarmsTests {
    static AlarmManager Alarms() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EngineLoop.RunFrames(1);
        return DataCore.GetCore().GetComponent<AlarmManager>();
    }

    /// <summary>An asset with one shared variable, in the interaction system's list as the scene's loading puts it there.</summary>
    static SharedVariable Asset(string name, string prop, string value, Vector3 at) {
        var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.name = name;
        g.transform.position = at;
        g.AddComponent<Identity>().Name = name;
        var v = g.AddComponent<SharedVariable>();
        v.Name = prop; v.Value = value;
        InteractionSystem.ISys.UpdateList();
        return v;
    }

    [Fact]
    public void RaisedErrorsAreListedByPriorityWithATimeLimit() {
        AlarmManager am = Alarms();
        AlarmManager.AddAlert("Shift change");
        AlarmManager.AddError("Pump fault", Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);

        Assert.Equal(new[] { "Pump fault", "Shift change" }, am.CurrentAlarms.Select(a => a.Name));
        Assert.Equal(Color.red, am.CurrentAlarms[0].AlarmColor);
        Assert.True(am.AlarmListChanged);
        Assert.True(VRCameraState.Current.GetComponent<AudioSource>().isPlaying);
        EngineLoop.RunFrames(1);
        Assert.False(am.AlarmListChanged);

        EngineLoop.RunUntil(() => Time.time > 9f);
        Assert.Empty(am.CurrentAlarms);
    }

    [Fact]
    public void PropertyResponsesRaiseAlarmsAndClearThemWhenTheValueReturns() {
        AlarmManager am = Alarms();
        SharedVariable pump = Asset("Pump", "Running", "1", Vector3.zero);
        SharedVariable tank = Asset("Tank", "Level", "50", Vector3.right * 3);
        SharedVariable panel = Asset("Panel", "Fault", "", Vector3.left * 3);
        SharedVariable valve = Asset("Valve", "State", "open", Vector3.forward * 3);
        var digital = pump.gameObject.AddComponent<DigitalAlarmResponse>();
        digital.Property = "Running"; digital.AlarmIf = 0; digital.AlarmName = "Stopped";
        var level = tank.gameObject.AddComponent<LevelAlarmResponse>();
        level.Property = "Level"; level.Comparison = LevelAlarmResponse.ComparisonFunction.Outside;
        level.PointA = 10; level.PointB = 90; level.AlarmName = "Level out of range";
        var text = panel.gameObject.AddComponent<TextualAlarmResponse>();
        text.Property = "Fault";
        var state = valve.gameObject.AddComponent<AlarmResponse>();
        state.Property = "State"; state.AlarmValue = "stuck"; state.AlarmName = "Valve stuck";
        EngineLoop.RunFrames(2);
        Assert.Empty(am.CurrentAlarms);

        pump.Set("0"); tank.Set("95"); panel.Set("Overheat"); valve.Set("stuck");
        EngineLoop.RunFrames(1);
        Assert.Equal(new[] { "Level out of range on Tank", "Overheat on Panel", "Stopped on Pump", "Valve stuck on Valve" },
            am.CurrentAlarms.Select(a => a.Name).OrderBy(n => n));
        Assert.All(am.CurrentAlarms, a => Assert.Equal(AlarmDetail.AlarmPriority.Critical, a.Priority));

        tank.Set("^");  // no data: the level alarm neither throws nor clears
        pump.Set("1"); panel.Set(""); valve.Set("open");
        EngineLoop.RunFrames(1);
        Assert.Equal(new[] { "Level out of range on Tank" }, am.CurrentAlarms.Select(a => a.Name));
        tank.Set("50");
        EngineLoop.RunFrames(1);
        Assert.Empty(am.CurrentAlarms);
    }

    [Fact]
    public void AnAlarmedObjectGetsAScreenPointerThatGoesWhenTheAlarmClears() {
        AlarmManager am = Alarms();
        SharedVariable pump = Asset("Pump", "Running", "1", new Vector3(0, 10, 0));
        var digital = pump.gameObject.AddComponent<DigitalAlarmResponse>();
        digital.Property = "Running"; digital.AlarmIf = 0; digital.AlarmName = "Stopped";
        EngineLoop.RunFrames(2);
        PointerOverlayUI pointers = Camera.main.GetComponent<PointerOverlayUI>();
        int before = pointers.Overlay.childCount;

        pump.Set("0");
        EngineLoop.RunFrames(1);
        Assert.True(PointerOverlayUI.OverlayExists(pump.gameObject));
        RectTransform pointer = pointers.Overlay.GetChild(before).GetComponent<RectTransform>();
        Assert.True(pointer.gameObject.activeSelf);
        Vector2 first = pointer.anchoredPosition;
        pump.transform.position += Vector3.right * 5;
        EngineLoop.RunFrames(1);
        Assert.True(pointer.anchoredPosition.x > first.x);

        pump.Set("1");
        EngineLoop.RunFrames(1);
        Assert.False(PointerOverlayUI.OverlayExists(pump.gameObject));
    }

    [Fact]
    public void ClickingAnAlarmIconFliesTheCameraToItsObject() {
        AlarmManager am = Alarms();
        SharedVariable pump = Asset("Pump", "Running", "1", new Vector3(0, 0, 40));
        var digital = pump.gameObject.AddComponent<DigitalAlarmResponse>();
        digital.Property = "Running"; digital.AlarmIf = 0; digital.AlarmName = "Stopped";
        EngineLoop.RunFrames(2);
        pump.Set("0");
        EngineLoop.RunFrames(1);

        Vector3 icon = Camera.main.WorldToScreenPoint(pump.transform.position);
        Input.mousePosition = new Vector3(icon.x, icon.y - 20, 0);
        Vector3 from = Camera.main.transform.position;
        Input.SetMouseButton(0, true);
        EngineLoop.RunFrames(1);
        Input.SetMouseButton(0, false);
        EngineLoop.RunFrames(300);
        Assert.True((Camera.main.transform.position - pump.transform.position).magnitude
            < (from - pump.transform.position).magnitude - 10);
    }
}
