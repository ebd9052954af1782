// A popping alarm switches the side panels to the scene's alarm list.
using System.Linq;
using UnityEngine.UI;
using Xunit;

public partial class AlarmsTests {
    // An error raised with its popup opens the "Alarms" side panel, which lists it.
    [Fact]
    public void PoppingErrorOpensTheAlarmListShowingIt() {
        // Add the error only after this setup runs, since AlarmUI.Instance is read right after it.
        Alarms();
        AlarmManager.AddError("Pump fault", UnityEngine.Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
        AlarmUI list = AlarmUI.Instance;
        Assert.True(list.IsOpen);
        // The panel must list exactly one row, so the error appears once.
        Assert.Equal(new[] { "Pump fault" }, list.GetComponentsInChildren<UIAlarmButton>().Select(b => b.GetComponentInChildren<Text>().text));
    }
}
