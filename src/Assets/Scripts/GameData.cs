/// <summary>
/// Holds process-wide match settings: whether this side is master, its user id, the game address
/// and the bet being played.
/// </summary>
public static class GameData
{
    public static bool isMaster;
    public static string user_id;
    public static string address;
    public static BetData betData;
}

public class BetData
{
    public int id;
    public string owner;
    public string owner_id;
    public string joiner;
    public string joiner_id;
    public double wager;
}
