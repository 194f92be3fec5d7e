using System;

namespace Brareza.Database.DataAccessLayer.Batching
{
	// Names the processor that turns result rows into the declared return type (Read, FullRead,
	// Add of RowType rows), or a parameter collection into its batched text (EnclosedFieldNames,
	// FullParameterGlue, Append).
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.ReturnValue | AttributeTargets.Parameter)]
	public sealed class DataProcessorAttribute : Attribute
	{
		// The type whose static methods process the data.
		public Type StaticProcessor { get; set; }

		// The type each result row is read into.
		public Type RowType { get; set; }

		// Each row is read by the processor's Read(result, reader).
		public bool Read { get; set; }

		// The processor's Read(result, reader) adds each row to the result itself.
		public bool FullRead { get; set; }

		// Each RowType row is added to the result through its Add method.
		public bool Add { get; set; }

		// Rows of all batches are added to one result.
		public bool CombinedAdd { get; set; }

		// Comma-separated fields of the parameter items sent as enclosed lists.
		public string EnclosedFieldNames { get; set; }

		public bool FullParameterGlue { get; set; }

		public bool Append { get; set; }
	}
}
