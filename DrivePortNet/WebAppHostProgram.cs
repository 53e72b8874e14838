namespace DrivePortNet
{
    /// <summary>
    /// An empty class with no members; nothing in it runs.
    /// </summary>
    public class WebAppHostProgram
    {
    }
}
