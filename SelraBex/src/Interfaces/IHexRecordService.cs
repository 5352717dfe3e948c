using System.Collections.Generic;
using SelraBex.Models;

namespace SelraBex.Interfaces
{
    /// <summary>
    /// Interface Service (abstract class) of all the methods and properties
    /// that are supported and can be used on the HexRecordService
    /// </summary>
    public interface IHexRecordService
    {
        /// <summary>
        /// Returns data records with their upper address word; the header line is skipped.
        /// </summary>
        List<HexRecord> ProcessTdfuFile(string filename);
    }
}
