/// <summary>
/// Pairs a variable name with a replacement value that is either text or an integer; the
/// constructor used sets VariableType, which tells whether Replacer or IntVariable holds the value.
/// </summary>
public class VariableReplacer
{
    public string Variable;
    public int IntVariable;
    public string Replacer;
    public VariableTypes VariableType;
    public enum VariableTypes
    {
        STRING,
        INT
    }
    public VariableReplacer(string variable,string replacer)
    {
        Variable = variable; Replacer = replacer;
        VariableType = VariableTypes.STRING;
    }
    public VariableReplacer(string variable, int replacer)
    {
        Variable = variable; IntVariable = replacer;
        VariableType = VariableTypes.INT;
    }
}
