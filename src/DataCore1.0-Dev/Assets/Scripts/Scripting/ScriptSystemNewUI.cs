/*
 * Drives the on-screen interface for running scripts: caption panels and a media panel open and
 * close through Animator bools, and a Next flag and cancel callback carry user input back to the
 * script. Hiding is deferred: each Hide call records the current time, and Update clears the
 * matching Animator bool once half a second has passed. Cancelling goes through a confirmation
 * popup, whose yes answer runs CancelAction and then stops ActiveScript. NextPressed stays true
 * from a Next press until ReadyButton re-arms it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScriptSystemNewUI : MonoBehaviour {
    public Text Caption;
    public Text ViewCaption;
    public GameObject UI;
    public GameObject Cancel;
    public GameObject Next;
    public GameObject ViewNext;
    public GameObject ViewCancel;
    public Image FadeTo;
    public ScriptSystem2 RunningScript;
    private bool m_NextPressed=false;
    private bool ForceActive = false;
    public Text BigCaption;
    public GameObject FillScreen;

    /// <summary>
    /// -1 means no hide is pending; any other value is the Time.time at which a hide was requested.
    /// </summary>
    float BigTextTimer = -1;
    float LittleTextTimer = -1;

    public void ShowBigText(string Txt)
    {
        UI.GetComponent<Animator>().SetBool("BigText", true);
        BigCaption.text = Txt;
        // Resetting to -1 cancels a hide requested less than 0.5 s earlier, so the newly shown
        // text stays up.
        BigTextTimer = -1;
    }

    public void HideBigText()
    {
        // Hiding at time 10.0 drops the Animator bool on the first frame after 10.5.
        BigTextTimer = Time.time;
    }

    public void ShowLittleText(string Txt)
    {
        UI.GetComponent<Animator>().SetBool("LittleText", true);
        Caption.text = Txt;
        LittleTextTimer = -1;
    }

    public void HideLittleText()
    {
        LittleTextTimer = Time.time;
    }

    public void CloseAll()
    {
        HideLittleText();
        HideBigText();
        HideMedia();
    }

    public delegate void HandleCancel();
    public HandleCancel CancelAction;

    public bool NextPressed
    {
        get
        {
            return m_NextPressed;
        }
    }
    
    public PopupConfirm POC;

    public void CancelButtonPressed()
    {
        if (Scenario.Instance != null)
        {
            if(Scenario.Instance.Audio.isPlaying)
                Scenario.Instance.Audio.Stop();
        }
        // The popup's answer arrives later in HandlePopupClick, not here.
        POC.PopupAt(0, 0, PopupConfirm.AppearOnSide.left, Cancel.gameObject, "Are you sure you wish to cancel?");
        POC.ClickHandler += HandlePopupClick;
    }
    public void HandlePopupClick(PopupConfirm.Result Res)
    {
        // Any answer other than yes leaves the active script running.
        if (Res == PopupConfirm.Result.yes)
        {
            if (CancelAction != null)
                CancelAction();
            CancelActiveScript();
        }
    }

    void CancelActiveScript()
    {
        if (ActiveScript != null)
            ActiveScript.Stop();
        // Cleared after stopping, so a later cancel finds nothing to stop.
        ActiveScript = null;
    }

    public void NextButtonPressed()
    {
        m_NextPressed = true;
        ScriptSystem2.SkipAll();
        if (Scenario.Instance != null)
        {
            if (Scenario.Instance.Audio.isPlaying)
                Scenario.Instance.Audio.Stop();
        }
    }

    public void ReadyButton(bool state)
    {
        // Re-arming clears an earlier press so it is not read as the answer to this prompt.
        m_NextPressed = false;
        if (state==false)
        {
            Next.SetActive(false);
        }
        else
        {
            Next.SetActive(true);
        }
    }

    public GameObject ScriptImagePanel;
    public ScriptSystem2 ActiveScript;
    float MediaTimer = -1;

    public void ShowMedia()
    {
        ScriptImagePanel.SetActive(true);
        ScriptImagePanel.GetComponent<Animator>().SetBool("Open", true);
        MediaTimer = -1;
    }
    public void HideMedia()
    {
        MediaTimer = Time.time;
    }

    private void Update()
    {
        if(LittleTextTimer != -1 && Time.time-LittleTextTimer > 0.5f)
        {
            UI.GetComponent<Animator>().SetBool("LittleText", false);
            LittleTextTimer = -1;
        }
        if (BigTextTimer != -1 && Time.time - BigTextTimer > 0.5f)
        {
            UI.GetComponent<Animator>().SetBool("BigText", false);
            BigTextTimer = -1;
        }
        if (MediaTimer != -1 && Time.time - MediaTimer > 0.5f)
        {
            // After the delay, the player is stopped before the panel's close animation starts.
            ScriptImagePanel.GetComponentInChildren<UniversalMediaPlayer>().Stop();
            ScriptImagePanel.GetComponent<Animator>().SetBool("Open", false);
            MediaTimer = -1;
        }
    }
}
