// The camera parts of "Virtual Environment" that the code reaches by the objects they sit on: the map camera rig.
using UnityEngine;

public static partial class Scenes {
    /// <summary>The map camera rig: its own orbit off (MappingCamera stays off while the rig's orbit is on), an
    /// orthographic lens looking down in a corner of the screen, panned with the keys and zoomed with the wheel unless
    /// the main camera's orbit locks the controls.</summary>
    static void MapCamera() {
        GameObject map = Prepare("Map Camera");
        map.transform.position = new Vector3(0, 100, 0);
        map.transform.rotation = Quaternion.Euler(90, 0, 0);
        map.AddComponent<OrbitalCamera>().enabled = false;
        map.AddComponent<MappingCamera>();
        Camera lens = new GameObject("Map Lens").AddComponent<Camera>();
        lens.transform.SetParent(map.transform, false);
        lens.orthographic = true;
        lens.orthographicSize = 50;
        lens.rect = new Rect(0.75f, 0.75f, 0.25f, 0.25f);
        map.SetActive(true);
    }
}
