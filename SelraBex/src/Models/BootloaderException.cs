/*
 * Exception subclass that only passes a message string to the base Exception and adds no fields or
 * behavior.
 */
#nullable enable

using System;
using System.Diagnostics.CodeAnalysis;

namespace SelraBex.Models
{
	[SuppressMessage("Style", "IDE0290:Use primary constructor", Justification = "<Pending>")]
	public class BootloaderException : Exception
	{
		public BootloaderException(string msg) : base(msg) { }
	}
}
