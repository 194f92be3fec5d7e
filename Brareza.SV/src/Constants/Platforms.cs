namespace Brareza.SV.Constants
{
	public enum Platforms
	{
		Windows
	}
}
