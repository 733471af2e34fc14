namespace lanreTor
{
    /// <summary>
    /// An action the app exposes; App keeps them in AppActions.
    /// </summary>
    public class CAction
    {
    }
}
