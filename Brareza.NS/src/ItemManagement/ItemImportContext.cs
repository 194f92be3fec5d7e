/*
 * Per-thread import state: ThreadStatic keeps each thread's flag and result separate.
 */
using System;

namespace Brareza.NS.ItemManagement
{
	internal static class ItemImportContext
	{
		[ThreadStatic()]
		internal static bool NeedImportResult;

		[ThreadStatic()]
		internal static ImportResult ImportResult;
	}
}
