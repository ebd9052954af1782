/*
 * Asset share that, on accept, queues two scripts: one adding a cube named by the payload at
 * position 0,10,0, then one selecting an asset of that same name. The sent payload is always
 * TestCube123.
 */
using UnityEngine;

public class ShareCreateCube : MonoBehaviour, IShareHandler
{
    #region IShareHandler implementation
    public string ShareCommand
    {
        get
        {
            return("CreateCube");
        }
    }

    public void HandleShare(string Payload)
    {
        // TrimEnd with an empty array strips trailing white space, so "TestCube123 " and
        // "TestCube123" give the same name.
        Payload = Payload.TrimEnd(new char[]{});
        string[] paramList = new string[3];
        string[] paramVals = new string[3];
        paramList[0] = "Shape";
        paramVals[0] = "Cube";
        paramList[1] = "Name";
        paramVals[1] = Payload;
        paramList[2] = "Position";
        paramVals[2] = "0,10,0";
        ScriptQueue.AssembleScript("addshape", paramList, paramVals);
        paramList = new string[1];
        paramVals = new string[1];
        paramList[0] = "Target";
        paramVals[0] = Payload;
        // Queued after addshape so the selection targets the name of the cube just requested.
        ScriptQueue.AssembleScript("selectasset", paramList, paramVals);
    }

    public string ActionName(string User, string Payload)
    {
        return(User + " would like to show you a specific asset");
    }

    public string ShareName()
    {
        return("Create a Cube");
    }

    public string GetPayload()
    {
        return("TestCube123");
    }

    public IShareType GetShareType()
    {
        return(IShareType.Asset);
    }

    public bool RemoveOnAccept()
    {
        return(false);
    }

    public bool CloseOnAccept()
    {
        return(false);
    }
    #endregion
}
