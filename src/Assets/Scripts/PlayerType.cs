/// <summary>
/// Lists three kinds of player: master, slave and client.
/// </summary>
public enum PlayerType
{
    master,
    slave,
    Client
}
