/*
 * Computes CRCs: Generate returns bytes built from a command list, and IsValid checks a received
 * byte array.
 */
using System.Collections.Generic;

namespace XdOnePlusComms.Interfaces;

public interface ICrcService
{
    List<byte> Generate(List<byte> command);

    bool IsValid(byte[] command);
}
