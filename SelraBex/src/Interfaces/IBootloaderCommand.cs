/*
 * Pairs a command code with optional payload bytes, and GenerateCommand treats null Data as empty.
 */
using System.Collections.Generic;
using SelraBex.Enums;

namespace SelraBex.Interfaces
{
    /// <summary>
    /// Command interface
    /// </summary>
    public interface IBootloaderCommand
    {
        Command Command { get; set; }
        List<byte>? Data { get; set; }
    }
}
