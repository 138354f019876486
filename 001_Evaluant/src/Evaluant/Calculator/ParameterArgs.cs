namespace Evaluant.Calculator
{
    public delegate void EvaluateParameterHandler(string name, ParameterArgs args);

    /// <summary>
    /// A handler sets Result to the parameter's value; it stays null when no handler does.
    /// </summary>
    public class ParameterArgs
    {
        public object Result { get; set; }
    }
}
