/*
 * Holds a command code and its payload. The parameterless and one-argument constructors set Data
 * to an empty list, while the optional-data constructor keeps whatever is passed, including null.
 */
using System.Collections.Generic;
using SelraBex.Enums;
using SelraBex.Interfaces;

namespace SelraBex.Models
{
    /// <summary>
    /// Command object
    /// </summary>
    public class BootloaderCommand : IBootloaderCommand
    {
        public BootloaderCommand()
        {
            Data = [];
        }

        public BootloaderCommand(Command command)
        {
            Command = command;
            Data = [];
        }

        /// <summary>
        /// A call with only a command picks the one-argument constructor instead, because C#
        /// prefers the overload that needs no default parameters.
        /// </summary>
        public BootloaderCommand(Command command, List<byte>? data = null)
        {
            Command = command;
            Data = data;
        }

        public Command Command { get; set; }
        public List<byte>? Data { get; set; }
    }
}
