namespace Torritix.Obviria.FrameworkCore.Utility
{
    /// <summary>
    /// The action that notification arguments ask for.
    /// </summary>
    public enum ActionArgument
    {
        Unknown,
        Create,
        Execute,
        ReCreate,
    }

    public enum NotificationType
    {
        Unknown,
    }

    public enum ToastType
    {
        Unknown,
    }

    public enum NotificationExecuteType
    {
        Unknown,
    }

    /// <summary>
    /// The keys of the key:value arguments that follow "-ext".
    /// </summary>
    public enum ExtendedArguments
    {
        LaunchTime,
    }
}
