public abstract class CustomIPCHandler {
    /// <summary>
    /// Handles Any Commands that aren't already covered by the server.
    /// Return true if no other handler is required
    /// </summary>
    /// <param name="Command">Command.</param>
    /// <param name="Client">Client</param>
    public abstract bool HandleOther(string Command,ControlClient Client);

    /// <summary>
    /// Which command character this class handles (from 0-9 and A-Z) - Default O for other.
    /// </summary>
    public char HandleChar = 'O';
}
