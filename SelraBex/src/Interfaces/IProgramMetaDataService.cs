/*
 * Reads program metadata from a tdfu file and returns null when none is found.
 */
using SelraBex.Models;

namespace SelraBex.Interfaces
{
    public interface IProgramMetaDataService
    {
        ProgramMetaData? ProcessTdfuFile(string filename);
    }
}
