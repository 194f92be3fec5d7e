/*
 * Exposes five logging severities as boolean flags stored as bits of the single integer setting
 * "EventLoggingSeverity" in the core configuration settings. The constructor builds one bit mask
 * per severity. Each property getter reads the current setting into a BitVector32 and tests its
 * bit. Each setter rewrites only its own bit and stores the whole integer back, so the five
 * properties share one setting.
 */
using System;
using System.Collections.Specialized;
using Brareza.NS;


namespace Brareza.NS.UI
{
	/// <summary>
	/// Exposes the platform logging settings.
	/// </summary>
	[Obsolete( "This class will be made internal to the platform." )]
	public class LoggingConfiguration
	{
		public LoggingConfiguration()
		{
			cfgSettings = Brareza.NS.Configuration.Core.Settings;

			// CreateMask() returns 1, and each chained call returns the next higher bit, giving
			// errors 1, warnings 2, information 4, trace 8 and profiling 16; reordering these
			// lines changes which bit each property uses.
			errorMask = System.Collections.Specialized.BitVector32.CreateMask();
			warningMask = System.Collections.Specialized.BitVector32.CreateMask( errorMask );
			infoMask = System.Collections.Specialized.BitVector32.CreateMask( warningMask );
			traceMask = System.Collections.Specialized.BitVector32.CreateMask( infoMask );
			profileMask = System.Collections.Specialized.BitVector32.CreateMask( traceMask );
		}

		public bool LogErrors
		{
			get
			{
				// The setting is read again on every access, so changes made elsewhere show up;
				// for a stored value of 5, LogErrors and LogInformation are true.
				severities = new BitVector32( ( Int32 )this.cfgSettings[ "EventLoggingSeverity" ] );
				return severities[ errorMask ];
			}
			set
			{
				// Read-modify-write keeps the other severities' bits, e.g. setting LogWarnings on
				// a stored 5 writes back 7.
				severities = new BitVector32( ( Int32 )this.cfgSettings[ "EventLoggingSeverity" ] );
				severities[ errorMask ] = value;
				this.cfgSettings[ "EventLoggingSeverity" ] = severities.Data;
			}
		}

		public bool LogWarnings
		{
			get
			{
				severities = new BitVector32( ( Int32 )this.cfgSettings[ "EventLoggingSeverity" ] );
				return severities[ warningMask ];
			}
			set
			{
				severities = new BitVector32( ( Int32 )this.cfgSettings[ "EventLoggingSeverity" ] );
				severities[ warningMask ] = value;
				this.cfgSettings[ "EventLoggingSeverity" ] = severities.Data;
			}
		}
		
		public bool LogInformation
		{
			get
			{
				severities = new BitVector32( ( Int32 )this.cfgSettings[ "EventLoggingSeverity" ] );
				return severities[ infoMask ];
			}
			set
			{
				severities = new BitVector32( ( Int32 )this.cfgSettings[ "EventLoggingSeverity" ] );
				severities[ infoMask ] = value;
				this.cfgSettings[ "EventLoggingSeverity" ] = severities.Data;
			}
		}

		public bool LogTrace
		{
			get
			{
				severities = new BitVector32( ( Int32 )this.cfgSettings[ "EventLoggingSeverity" ] );
				return severities[ traceMask ];
			}
			set
			{
				severities = new BitVector32( ( Int32 )this.cfgSettings[ "EventLoggingSeverity" ] );
				severities[ traceMask ] = value;
				this.cfgSettings[ "EventLoggingSeverity" ] = severities.Data;
			}
		}

		public bool LogProfiling
		{
			get
			{
				severities = new BitVector32( ( Int32 )this.cfgSettings[ "EventLoggingSeverity" ] );
				return severities[ profileMask ];
			}
			set
			{
				severities = new BitVector32( ( Int32 )this.cfgSettings[ "EventLoggingSeverity" ] );
				severities[ profileMask ] = value;
				this.cfgSettings[ "EventLoggingSeverity" ] = severities.Data;
			}
		}

		private Configuration.ConfigurationSettings cfgSettings;
		/// <summary>
		/// Scratch value that each accessor overwrites; it keeps nothing between calls.
		/// </summary>
		private BitVector32 severities;
		private int errorMask;
		private int warningMask;
		private int infoMask;
		private int traceMask;
		private int profileMask;
	}
}
