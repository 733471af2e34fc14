namespace lanreTor
{
    /// <summary>
    /// Mail sender created next to the JSON export in App.regenerate.
    /// </summary>
    public class SendMail
    {
    }
}
