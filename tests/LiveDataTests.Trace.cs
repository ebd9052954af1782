using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ArdiServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public partial class LiveDataTests {
    // The site's FollowARelationship behaviour gives the Forklift a path from the pump to the tank along the
    // pipe; a summary ("Summarise" under the Map Bars scene's clock, then GO on the range panel) sets the historian's cursor at the range's first
    // split, which fetches the Forklift's temperature over that split: the path draws it as a movement trace between
    // the two, with its beacon running.
    [Fact]
    public void SummarisingADayDrawsTheForkliftsPathAsAMovementTrace() {
        Engine.Fresh(0.1f);
        ArdiStandIn server = Engine.SampleSite(site => {
            File.AppendAllText(Path.Combine(site, "behaviours.csv"), "4,FollowARelationship,relationship=Pipe;startingasset=3;basedonproperty=Temperature\n");
            File.AppendAllText(Path.Combine(site, "values.csv"), "4,3,measurement,C,0,100\n");
            // The Forklift's temperature over the last day: 0 and 100 in turn every ten minutes.
            string rows = "code,time,value\n";
            // Starting 25 hours back and taking 156 ten-minute steps (26 × 6) puts the last row
            // about an hour after now, so the rows cover the whole last day whenever the test
            // runs.
            DateTime first = DateTime.UtcNow.AddHours(-25);
            for (int i = 0; i <= 26 * 6; i++)
                rows += "4:3:measurement," + first.AddMinutes(10 * i).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "," + (i % 2 * 100) + "\n";
            File.WriteAllText(Path.Combine(site, "history.csv"), rows);
        });
        try {
            Program.HandOnServer("127.0.0.1:" + server.WebPort);
            EngineLoop.LoadSceneNow(Scenes.MapBars);
            DynamicPath path = null;
            // Waits for the path to have its Var as well as to exist, so the later lookups on the
            // path do not run before it is bound.
            Assert.True(Until(() => (path = Object.FindObjectOfType<DynamicPath>()) != null && path.Var != null));
            GameObject core = DataCore.GetCore();
            var range = core.GetComponent<DateRangeUI>();
            UITests.GuiClick(250 - 96 + 12, 12);   // the map bar's clock, then its "Summarise"
            EngineLoop.RunFrames(22);
            UITests.GuiClick(100, 52);
            // The panel fetches its day as soon as it opens; GO fetches it again. A user reads the panel first: the first fetch
            // is replayed before GO (two answers in one frame race in HistoryPlayback.ProcessHistory and lose the data).
            Assert.True(Until(() => core.GetComponent<HistoryPlayback>().Mode == HistoryPlayback.HistorianMode.playback));
            Input.mousePosition = new Vector3(250, Screen.height - 345, 0);   // the panel's GO
            // Up to five press-and-release pairs, a frame each, stopping as soon as the panel
            // closes; the assertion after it fails if no click landed.
            for (int i = 0; i < 5 && range.ShowRangeControl; i++) { Input.SetMouseButton(0, true); EngineLoop.RunFrames(1); Input.SetMouseButton(0, false); EngineLoop.RunFrames(1); }
            Assert.False(range.ShowRangeControl);
            Assert.True(Until(() => path.transform.Find("Tracker") != null));
            var trace = path.transform.Find("Tracker").GetComponent<MovementTraceFromHistory>();
            // The historian's own reload sets the cursor again within the drawn split: the trace stays.
            core.GetComponent<HistoryPlayback>().SetCursor(core.GetComponent<HistoryPlayback>().CurrentViewTime);
            EngineLoop.RunFrames(20);
            Assert.Same(trace.transform, path.transform.Find("Tracker"));
            Vector3 pump = path.Points[0].RelativeTo.transform.position + trace.Offset, tank = path.Points[1].RelativeTo.transform.position + trace.Offset;
            Assert.True(trace.Points.Count >= 6);
            // values.csv gives the property the range 0 to 100, and the history holds only those
            // two ends, so each point is expected at the pump or the tank.
            Assert.All(trace.Points, p => Assert.True(Vector3.Distance(p.Position, pump) < 0.1f || p.Position == tank));   // the first is the value at the split's start, interpolated
            Assert.Contains(trace.Points, p => p.Position == tank);
            Assert.True(trace.GetComponent<Tracing3D>().Running);
        }
        finally { server.Stop(); }
    }
}
