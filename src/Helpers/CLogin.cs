namespace lanreTor
{
    /// <summary>
    /// Login helper created by the start-up; the login itself runs on LoginPage.
    /// </summary>
    public class CLogin
    {
    }
}
