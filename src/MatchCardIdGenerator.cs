/// <summary>
/// Returns sequential ids starting at 1, separately for each instance.
/// </summary>
public class MatchCardIdGenerator
{
    private int id;

    public int GenerateId()
    {
        id++;
        return id;
    }
}
