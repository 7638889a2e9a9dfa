/// <summary>
/// Client connection stages, implicitly numbered 0 to 4 in declared order.
/// </summary>
public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}
