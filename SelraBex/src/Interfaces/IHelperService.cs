namespace SelraBex.Interfaces
{
    /// <summary>
    /// Interface Service (abstract class) of all the methods and properties
    /// that are supported and can be used on the HelperService
    /// </summary>
    public interface IHelperService
    {
        /// <summary>
        /// Returns every line of the file; the first line is the metadata header, the rest are
        /// Intel HEX records.
        /// </summary>
        string[] ReadFile(string filename);
        /// <summary>
        /// True only for a name ending in ".tdfu", matched case-sensitively.
        /// </summary>
        bool CheckForTdfuFileExtension(string filename);
    }
}
