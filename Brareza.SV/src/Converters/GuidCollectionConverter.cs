/*
 * Turns a comma- or semicolon-separated string into a GuidCollection and drops any piece that does
 * not parse.
 */
using System;

using Brareza.Common;
using Brareza.NS.UI.Controls.Utilities.Converters;

namespace Brareza.SV.Converters
{
	public class GuidCollectionConverter: IConverter
	{
		public static readonly char[] Seperators = new char[] { ',', ';' };

		public GuidCollectionConverter()
		{
		}

		public object Convert(string str, Type typeDest)
		{
			if (typeDest != typeof (GuidCollection))
			{
				throw new InvalidCastException ("GuidCollectionConverter can convert strings only to GuidCollections");
			}

			GuidCollection resultCollection = new GuidCollection ();

			string[] splitedStrings = str.Split (Seperators);
			Guid tempGuid;

			// Each piece is parsed on its own; a failed parse leaves tempGuid at Guid.Empty and
			// the check below skips it, so "g1;bad,g2" yields g1 and g2.
			foreach (string guidString in splitedStrings)
			{
				tempGuid = Guid.Empty;
				try
				{
					tempGuid = new Guid(guidString);
				}
				catch
				{
				}

				if (!tempGuid.Equals (Guid.Empty))
				{
					resultCollection.Add (tempGuid);
				}
			}

			return resultCollection;
		}
	}
}
