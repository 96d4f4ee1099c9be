namespace Torritix.Obviria.FrameworkCore.Sens
{
    /// <summary>
    /// The SENS logon events; each name is that of its <see cref="SensEvents"/> event less "Event".
    /// </summary>
    public enum SensEventType
    {
        Logon,
        Logoff,
        SessionDisconnect,
        SessionReconnect,
        PostShell,
    }
}
