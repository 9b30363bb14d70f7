/// <summary>
/// Holds one outcome, success or over the weight limit, fixed when constructed.
/// </summary>
public class Result
{

    Result.ResultTypes resultType;
    public enum ResultTypes
    {
        SUCCESS,
        OVERWEIGHTLIMIT
    }

    public Result(Result.ResultTypes resultTypes)
    {
        resultType = resultTypes;
    }
}
