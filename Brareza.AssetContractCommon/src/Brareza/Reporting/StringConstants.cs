namespace Brareza.Reporting
{
	public static class StringConstants
	{
		public const string AccessDeniedUrl = "/Brareza/NS/access_denied.aspx";
	}
}
