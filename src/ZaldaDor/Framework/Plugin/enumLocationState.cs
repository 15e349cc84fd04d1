namespace ZaldaDor.Framework.Plugin
{
    /// <summary>
    /// The location service's state, as the int that Java's GetServiceState returns.
    /// </summary>
    public enum enumLocationState
    {
        enumLocationStatus_Stopped = 0,
        enumLocationStatus_Running = 1,
    }
}
