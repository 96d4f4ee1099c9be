namespace Interop.Sens
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// SENSGUID_EVENTCLASS_LOGON2 GUID-Based Event Class C# Managed Interface.
    /// </summary>
    /// <remarks>
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/cc762195(v=vs.85).aspx
    /// </remarks>
    [ComImport, TypeIdentifier,
    Guid("D597BAB4-5B9F-11D1-8DD2-00AA004ABD5E")]
    public interface ISensLogon2
    {
        /// <summary>
        /// User logs on.
        /// </summary>
        /// <param name="bstrUserName">The user name (DOMAIN\User or MSFT\email or light.bulb).</param>
        /// <param name="dwSessionId">0 use by services/daemons, 1 for console, + 1 for every unique session that successfully logs in.</param>
        /// <exception cref="COMException">May be thrown to COM+</exception>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void Logon(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrUserName,
            [In] uint dwSessionId);

        /// <summary>
        /// User logs off and destroys session.
        /// </summary>
        /// <param name="bstrUserName">The user name (DOMAIN\User or MSFT\email or light.bulb).</param>
        /// <param name="dwSessionId">0 use by services/daemons, 1 for console, + 1 for every unique session that successfully logs in.</param>
        /// <exception cref="COMException">May be thrown to COM+</exception>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void Logoff(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrUserName,
            [In] uint dwSessionId);

        /// <summary>
        /// User session in the foreground was terminated (secondary logon).
        /// </summary>
        /// <param name="bstrUserName">The user name (DOMAIN\User or MSFT\email or light.bulb).</param>
        /// <param name="dwSessionId">0 use by services/daemons, 1 for console, + 1 for every unique session that successfully logs in.</param>
        /// <exception cref="COMException">May be thrown to COM+</exception>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void SessionDisconnect(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrUserName,
            [In] uint dwSessionId);

        /// <summary>
        /// User session in the foreground is restored (secondary logon terminated).
        /// </summary>
        /// <param name="bstrUserName">The user name (DOMAIN\User or MSFT\email or light.bulb).</param>
        /// <param name="dwSessionId">0 use by services/daemons, 1 for console, + 1 for every unique session that successfully logs in.</param>
        /// <exception cref="COMException">May be thrown to COM+</exception>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        void SessionReconnect(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrUserName,
            [In] uint dwSessionId);

        /// <summary>
        /// User logged on, desktop is now interactive.
        /// </summary>
        /// <param name="bstrUserName">The user name (DOMAIN\User or MSFT\email or light.bulb).</param>
        /// <param name="dwSessionId">0 use by services/daemons, 1 for console, + 1 for every unique session that successfully logs in.</param>
        /// <exception cref="COMException">May be thrown to COM+</exception>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        void PostShell(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrUserName,
            [In] uint dwSessionId);
    }
}
