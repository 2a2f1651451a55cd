/// <summary>
/// Action ids of the messages sent to the other player; gameController.messageRecieved reads them.
/// </summary>
public static class oMsg
{
    public const uint attack = 3;
}
