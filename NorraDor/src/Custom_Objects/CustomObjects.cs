namespace NorraDor.Custom_Objects
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    internal class CustomObjects
    {
    }
}
