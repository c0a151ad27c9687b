namespace DevKit.Alert
{
    public enum AlertStyle
    {
        Info,
        Warning,
        Error,
        ErrorCritical
    }
}
