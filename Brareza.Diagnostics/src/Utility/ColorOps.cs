/*
 * Maps numbers to display colors and converts between color forms. A percentage picks a dark or
 * light shade in 25-point bands, colors pack to and from 24-bit RGB integers and hex text with
 * alpha dropped, and HSL values turn into RGB for the random strong and muted color helpers.
 */
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Brareza.Diagnostics.Utility
{
	public static class ColorOps
	{
		/// <summary>
		/// Five entries for four bands because 100 / 25 = 4, so exactly 100 percent gets the last
		/// color.
		/// </summary>
		private static readonly Color[] PctColors =
			{
				Color.DarkGreen,
				Color.DarkGreen,
				Color.Navy,
				Color.OrangeRed,
				Color.DarkRed
			};

		private static readonly Color[] PctColorsLight =
			{
				Color.LightGreen,
				Color.GreenYellow,
				Color.LightSkyBlue,
				Color.Bisque,
				Color.LightPink
			};

		public static Color PctColor( int pct )
		{
			if ( pct < 0 || pct > 100 )
				return Color.DarkRed;
			return PctColors[ pct / 25 ];
		}

		public static Color PctLightColor( int pct )
		{
			if ( pct < 0 || pct > 100 )
				return Color.LightPink;
			return PctColorsLight[ pct / 25 ];
		}

		public static Color PctColor( int v, int max )
		{
			// A max of zero or less divides by v instead, so any nonzero v counts as 100 percent:
			// v = 3, max = 0 gives 300 / 3 = 100, while v = 0 divides by 1 and gives 0.
			int pct = v * 100 / ( max > 0 ? max : ( v != 0 ? v : 1 ) );
			return PctColor( pct );
		}

		public static Color PctLightColor( int v, int max )
		{
			int pct = v * 100 / ( max > 0 ? max : ( v != 0 ? v : 1 ) );
			return PctLightColor( pct );
		}

		public static int ToInt( this Color co )
		{
			return ( co.R << 16 ) | ( co.G << 8 ) | ( co.B );
		}

		public static Color ToColor( this int co )
		{
			int B = ( ( co ) & 0x000000ff ); // B
			int G = ( ( co >> 8 ) & 0x000000ff ); // G
			int R = ( ( co >> 16 ) & 0x000000ff ); // R
			return Color.FromArgb( R, G, B );
		}

		public static string ToHexString( this Color co )
		{
			// Pads only to four hex digits, so pure green 0x00FF00 prints as FF00, which
			// ToColor(string) still reads back as the same color.
			return co.ToInt().ToString( "X4" );
		}

		public static Color ToColor( this string co, Color def )
		{
			int i;
			if ( !int.TryParse( co, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out i ) )
				return def;
			return ToColor( i );
		}

		// H,S,L values in [0..1]
		// return Color with RGB values in [0..255]
		public static Color HSL2RGB( double h, double sl, double l )
		{
			double v;
			double rt = l;
			double gt = l;
			double bt = l;
			v = l <= .5 ? l * ( 1.0 + sl ) : l + sl - l * sl;
			// When v is 0, as it is for l = 0, the switch is skipped and all three channels stay
			// at l.
			if ( v > 0 )
			{
				double mn = l + l - v;
				double sv = ( v - mn ) / v;
				h *= 6.0;
				int sextant = ( int ) h;
				double fract = h - sextant;
				double vsf = v * sv * fract;
				double mid1 = mn + vsf;
				double mid2 = v - vsf;

				switch ( sextant )
				{

					case 0:

						rt = v;
						gt = mid1;
						bt = mn;
						break;

					case 1:

						rt = mid2;
						gt = v;
						bt = mn;
						break;

					case 2:

						rt = mn;
						gt = v;
						bt = mid1;
						break;

					case 3:

						rt = mn;
						gt = mid2;
						bt = v;
						break;

					case 4:

						rt = mid1;
						gt = mn;
						bt = v;
						break;

					case 5:

						rt = v;
						gt = mn;
						bt = mid2;
						break;
				}
			}
			return Color.FromArgb( ( int ) ( rt * 255.0f ), ( int ) ( gt * 255.0f ), ( int ) ( bt * 255.0f ) );
		}

		public static Color RandomHighSaturationColor()
		{
			// Saturation and lightness are both scaled into 200 to 255 out of 255, which gives
			// vivid, light colors.
			return HSL2RGB( RandomOps.NextDouble() * 255 / 255, ( ( RandomOps.NextDouble() * 55 ) + 200 ) / 255, ( ( RandomOps.NextDouble() * 55 ) + 200 ) / 255 );
		}

		public static Color RandomLowSaturationColor()
		{
			// Saturation spans 30 to 50 and lightness 130 to 150 out of 255, which gives muted mid
			// tones.
			return HSL2RGB( RandomOps.NextDouble() * 255 / 255, ( ( RandomOps.NextDouble() * 20 ) + 30 ) / 255, ( ( RandomOps.NextDouble() * 20 ) + 130 ) / 255 );
		}
	}
}
