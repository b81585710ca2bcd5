namespace NorraDor.Utilities.EWS_FTSParser
{
    /// <summary>
    /// Parser of the fast-transfer stream of an EWS ExportItems response; its one caller only
    /// creates it before logging the parse.
    /// </summary>
    public class EWSFTParser
    {
    }
}
