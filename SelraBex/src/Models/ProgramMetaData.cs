/*
 * Immutable record grouping three strings, compared by value like any record.
 */
#nullable enable

using System;

namespace SelraBex.Models
{
	public record ProgramMetaData(
		string Version,
		string ProductTx,
		string ProductString);
}
