/// <summary>
/// One ARCC share module (pins, location, selected object, room, viewpoint): ARCCCollaboration keeps them in
/// Modules; ARCCServerUI lists the active ones by GetShareName and sends "SHARE|user|GetShareCode()|OutgoingShare()";
/// an incoming "{code}|settings" line goes to IncomingShare.
/// </summary>
public interface Sharable
{
    string GetShareName();
    string GetIncomingShareName();
    string GetShareCode();
    void IncomingShare(string Settings);
    string OutgoingShare();
    bool Active();
    void Initialise();
}
