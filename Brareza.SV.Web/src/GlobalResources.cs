/*
 * Declares an empty GlobalResources class with only a parameterless constructor.
 */
namespace Brareza.SV.Web
{
	public class GlobalResources
	{
		public GlobalResources()
		{
		}
	}
}
