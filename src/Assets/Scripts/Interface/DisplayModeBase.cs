/*
 * Shows "Highest" and "Lowest" ring labels in the pointer overlay for the active mode's extreme
 * items. DisplayFormat is either a composite format string applied to the numeric value, or, when
 * it starts with '|', a pipe-separated table of integer=text pairs that UpdateLookups parses into
 * IndicatorValueLookup. RefreshIndicators registers a ring only when the tracked item has changed
 * or no Text reference is cached. It then keeps the ring's child Text named "Value" in
 * HighIndicator or LowIndicator.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;

public partial class DisplayModeBase : MonoBehaviour, EscapableAction
{
    void UpdateLookups()
    {
        // Reset first so that a plain format string leaves no table from an earlier lookup format.
        IndicatorValueLookup = null;
        if (DisplayFormat[0] == '|')
        {
            IndicatorValueLookup = new Dictionary<int, string>();
            // Example: "|0=Off|1=On|" splits into "", "0=Off", "1=On" and ""; the empty pieces are
            // skipped, so the table maps 0 to Off and 1 to On.
            var Spl = DisplayFormat.Split('|');
            for (int i = 0; i < Spl.Length; i++)
            {
                if (Spl[i] == "")
                    continue;

                var S = Spl[i].Split('=');
                // A key that appears twice keeps the text of its last pair.
                IndicatorValueLookup[int.Parse(S[0])] = S[1];
                
            }
        }
    }

    public void ClickScale(BaseEventData BED)
    {
    }

    /// <summary>
    /// Gets highest/lowest item from the active mode and registers them for the pointer UI to display with it's number
    /// </summary>
    public void RefreshIndicators()
    {
        //Clear existing
        if (ActiveMode == null)
        {
            PointerOverlayUI.UnregisterBoth();
            return;
        }

        // When the mode changes, both old value rings are removed so the branch below can register
        // them again.
        if (PrevMinMaxMode != MinMaxMode)
        {
            PointerOverlayUI.UnRegister(HighValueItem, PointerOverlayUI.PointerDetail.PointerStyle.value);
            PointerOverlayUI.UnRegister(LowValueItem, PointerOverlayUI.PointerDetail.PointerStyle.value);

            PrevMinMaxMode = MinMaxMode;
        }

        // The default format rounds to a whole number, so 3.6 shows as "4".
        if (DisplayFormat == null)
        {
            DisplayFormat = "{0:0}";
            UpdateLookups();
        }

        if (MinMaxMode == ValueMode.Indicators)
        {

            if (HighValueItem != null)
            {
                // Registering again only on a change of item or a missing Text avoids rebuilding
                // the ring on every refresh.
                if (HighIndicator == null || LastHighest != HighValueItem)
                {
                    LastHighest = HighValueItem;
                    GameObject Obj = null;

                    if (DisplayFormat[0] == '|')
                    {
                        string HighText;
                        // The value is cast to int before the lookup, so 1.9 looks up key 1; a
                        // missing key leaves Obj null.
                        if (IndicatorValueLookup.TryGetValue((int)HighValue, out HighText))
                            Obj = PointerOverlayUI.RegisterRingData(HighValueItem, "Highest: ", HighText, true, true);
                    }
                    else
                    {
                        Obj = PointerOverlayUI.RegisterRingData(HighValueItem, "Highest: ", string.Format(DisplayFormat, HighValue), true, true);
                    }
                    // Covers a value with no table entry, which still gets a ring, labelled
                    // "Unknown".
                    if (Obj == null)
                    {
                        Obj = PointerOverlayUI.RegisterRingData(HighValueItem, "Highest: ", "Unknown", true, true);
                    }
                    if (Obj != null)
                    {
                        // Keeps the first child Text named "Value" as the label for this ring.
                        foreach (Text T in Obj.GetComponentsInChildren<Text>())
                        {
                            if (T.gameObject.name == "Value")
                            {
                                HighIndicator = T;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                PointerOverlayUI.UnregisterHighLow(true);
            }

            // When the lowest and highest are the same item, only the "Highest" ring stays and the
            // "Lowest" ring is removed.
            if (LowValueItem != null && LowValueItem != HighValueItem)
            {
                if (LowIndicator == null || LastLowest != LowValueItem)
                {
                    LastLowest = LowValueItem;
                    GameObject Obj = null;
                    if (DisplayFormat[0] == '|')
                    {
                        string LowText;
                        if (IndicatorValueLookup.TryGetValue((int)LowValue, out LowText))
                            Obj = PointerOverlayUI.RegisterRingData(LowValueItem, "Lowest: ", LowText, false, true);
                    }
                    else
                    {
                        Obj = PointerOverlayUI.RegisterRingData(LowValueItem, "Lowest: ", string.Format(DisplayFormat, LowValue), false, true);
                    }
                    if (Obj == null)
                    {
                        Obj = PointerOverlayUI.RegisterRingData(LowValueItem, "Lowest: ", "Unknown", false, true);
                    }
                    if (Obj != null)
                    {
                        foreach (Text T in Obj.GetComponentsInChildren<Text>())
                        {
                            if (T.gameObject.name == "Value")
                            {
                                LowIndicator = T;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                PointerOverlayUI.UnregisterHighLow(false);
                return;
            }
        }

    }
}
