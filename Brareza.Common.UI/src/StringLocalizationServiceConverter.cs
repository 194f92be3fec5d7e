/*
 * A design-time reference converter that offers only components implementing
 * IStringLocalizationService, filtered by IsValueAllowed.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace Brareza.Common.UI
{
	public class StringLocalizationServiceConverter : ReferenceConverter
	{
		public StringLocalizationServiceConverter () : base (typeof (IStringLocalizationService))
		{
		}

		protected override bool IsValueAllowed(ITypeDescriptorContext context, object value) 
		{
			return value is IStringLocalizationService;
		}
	}
}
