namespace Brareza.DotNetLib.Web
{
	public static class UrlBuilder
	{
		/// <summary>
		/// Joins two URL parts with exactly one slash between them; an empty part yields the other.
		/// </summary>
		public static string Combine(string baseUrl, string relative)
		{
			if (string.IsNullOrEmpty(baseUrl))
			{
				return relative ?? string.Empty;
			}
			if (string.IsNullOrEmpty(relative))
			{
				return baseUrl;
			}
			return baseUrl.TrimEnd('/') + "/" + relative.TrimStart('/');
		}
	}
}
