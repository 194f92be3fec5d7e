using System;
using System.Globalization;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// A localizable string: the item (base guid) it belongs to, its reference name, its culture and its text.
	/// Without text it serves as a lookup key.
	/// </summary>
	[Serializable]
	public class BrarezaString : IBrarezaStringContent
	{
		public BrarezaString()
		{
		}

		public BrarezaString(Guid baseGuid, string stringRef)
			: this(baseGuid, stringRef, null, null)
		{
		}

		public BrarezaString(Guid baseGuid, string stringRef, CultureInfo culture, string text)
		{
			BaseGuid = baseGuid;
			StringRef = stringRef;
			CultureInfo = culture;
			String = text;
		}

		[ColumnNumber(0)]
		public Guid BaseGuid { get; set; }

		[ColumnNumber(1)]
		public string StringRef { get; set; }

		[ColumnNumber(2)]
		public string Culture
		{
			get { return CultureInfo == null ? null : CultureInfo.Name; }
			set { CultureInfo = value == null ? null : CultureInfo.GetCultureInfo(value); }
		}

		[ColumnNumber(3)]
		public string String { get; set; }

		public CultureInfo CultureInfo { get; set; }

		public string Value
		{
			get { return String; }
		}

		public override string ToString()
		{
			return BaseGuid.ToString("B") + ":" + StringRef + "[" + Culture + "]=" + String;
		}
	}
}
