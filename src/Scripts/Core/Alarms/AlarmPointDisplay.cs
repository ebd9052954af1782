/*
 * Draws a 20-pixel icon over the origin of every Alarm-state alarm while DisplayModeBase's mode is
 * empty or "None". Hovering shows each alarm's name in a fading-in box, with boxes stacked when
 * several icons are under the cursor. Clicking can move the view to a distant origin.
 */
using UnityEngine;

public class AlarmPointDisplay : MonoBehaviour {
    public Texture2D Icon;

    AlarmManager Alm;
    Camera cm;
    DisplayModeBase DMB;

    float SmoothTransition = -1;

    void OnGUI() {
        if (Alm==null) {
            Alm = DataCore.GetCore().GetComponent<AlarmManager>();
        }
        if (DMB==null) {
            DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        }
        if (DMB.ModeName!="" && DMB.ModeName != "None") {
            return;
        }

        int MouseOver = 0;
        if (cm==null) {
            cm = Camera.main;
        }
        bool MouseDown = Input.GetMouseButtonDown(0);
        bool FoundOne = false;

        foreach (AlarmDetail AD in Alm.CurrentAlarms) {
            if (AD.State==AlarmDetail.AlarmState.Alarm && AD.Origin!=null) {
                if (cm==null) return;
                // Screen y grows upward while GUI y grows downward, hence the Screen.height flips
                // here and for the mouse; z <= 0 means the point is behind the camera.
                Vector3 ScrPos = cm.WorldToScreenPoint(AD.Origin.transform.position + AD.Offset);
                if (ScrPos.z > 0) { 
                    Rect Ra = new Rect(ScrPos.x - 10, Screen.height - (ScrPos.y - 10), 20, 20);
                    GUI.DrawTexture(Ra, Icon as Texture);

                    if (Ra.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y))) {
                        FoundOne = true;
                        try {
                            Vector2 Spec;

                            // SmoothTransition holds the time hovering began, or -1 when nothing
                            // is hovered. Alpha rises over half a second: 0.25 s in gives Mo 0.5
                            // and alpha 0.5, and once Mo passes 1 the colour stays at full
                            // opacity.
                            if (SmoothTransition==-1) { 
                                SmoothTransition = Time.time;
                            }

                            if (SmoothTransition>=0) {
                                float Mo = (Time.time - SmoothTransition) * 2;
                                if (Mo > 1) {
                                    Mo = -2;
                                } else { 
                                    GUI.color = new Color(1f, 1f, 1f, Mathf.SmoothStep(0, 1, Mo));
                                }
                            }

                            Spec = GUI.skin.box.CalcSize(new GUIContent(AD.Name));
                            // Each further hovered alarm's box sits 30 pixels lower.
                            Ra = new Rect(ScrPos.x + 25, Screen.height - (ScrPos.y - 10) + 30 * MouseOver, Spec.x + 20, 28);
                            GUI.Box(Ra, AD.Name);
                            if (MouseDown) {
                                // Only the first hovered alarm reacts to a click, and only when
                                // the camera is more than 15 units from its origin.
                                if ((cm.transform.position - AD.Origin.transform.position).magnitude >15 && MouseOver==0) { 
                                    scriptperspective.Standalone(AD.Origin, "auto");
                                }
                            }

                            MouseOver += 1;
                            GUI.color = new Color(1f, 1f, 1f, 1);
                        } catch (System.Exception E) { 
                            Debug.LogWarning(E.Message);
                        }
                    }
                }
            }
        }


        if (!FoundOne) {
            SmoothTransition = -1;
        }
    }
}
