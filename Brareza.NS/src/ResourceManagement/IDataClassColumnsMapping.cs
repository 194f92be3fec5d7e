/*
 * Handles the column passed as missingColumn: IsSupported checks that column against a data class,
 * and GetMapping returns a string for a given row. IDataClassColumnsMapping2 adds an overload that
 * reports a mapping error through an out string.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.NS.ResourceManagement;

namespace Brareza.NS.ResourceManagement
{
	[Guid("F2DB0DCA-AD4B-4222-BCB1-BD2FC27A6E58")]
	public interface IDataClassColumnsMapping
	{
	    bool IsSupported(DataClassAttribute missingColumn, DataClass dc);
		string GetMapping(DataClassAttribute missingColumn, DataClass dc, DataClassRow dataRow, bool shortNames);
	}

	[Guid("EC853536-2B5B-40EF-B8A5-40E331CEC0E0")]
	public interface IDataClassColumnsMapping2 : IDataClassColumnsMapping
	{
		string GetMapping(DataClassAttribute missingColumn, DataClass dc, DataClassRow dataRow, bool shortNames, out string mappingError);
	}

}
