/*
 * Records named actions with their parameter text. The static Action call goes through the
 * Instance set in Awake, so it needs an awakened Actioneer. That instance logs each pair and
 * appends it to its list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Actioneer : MonoBehaviour
{
    public static Actioneer Instance;
    public class ActionData {
        public string Action;
        public string Parameters;

        public ActionData(string A, string B)
        {
            Action = A;
            Parameters = B;
        }
    }

    List<ActionData> Actions = new List<ActionData>();

    void Awake()
    {
        Instance = this;
    }

    public static void Action(string Action, string Parameters)
    {
        Instance.Acted(Action, Parameters);
    }

    void Acted(string Action, string Parameters)
    {

        Debug.Log("ACTION: <" + Action + " " + Parameters + ">");

        Actions.Add(new ActionData(Action, Parameters));
    }
}
