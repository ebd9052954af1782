/// <summary>Whom a CollabConnection share is meant for (Broadcast shares are not offered in the share menu).</summary>
public enum IShareType
{
    All,
    Asset,
    Broadcast,
    URL,
    User
}

/// <summary>
/// A CollabConnection share: a component found by its ShareCommand. The sender posts "SHARE^" + GetPayload()
/// (or "BROADCAST^..."); the receiver shows ActionName and, when accepted, calls HandleShare with the payload.
/// </summary>
public interface IShareHandler
{
    string ShareCommand { get; }
    string ActionName(string User, string Payload);
    bool RemoveOnAccept();
    bool CloseOnAccept();
    string GetPayload();
    IShareType GetShareType();
    void HandleShare(string Payload);
    string ShareName();
}
