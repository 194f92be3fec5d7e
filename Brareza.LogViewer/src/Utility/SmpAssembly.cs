/*
 * Tracks one named assembly found through DBSupport.InGacFolder at SmpAPI.Versions.Snowbird or
 * later and loads it from that file on demand. Exist keeps a positive result for good but checks
 * again after a miss only when the one-minute timeout check is ready.
 */
using System;
using System.Reflection;
using Brareza.LogViewer.Constructs;
using Brareza.Common.Threading;

namespace Brareza.LogViewer.Utility
{
	internal class SmpAssembly
	{
		public readonly string Name;
		public readonly bool RequireElevation;
		private readonly TimeoutCheck _checkTimeout = new TimeoutCheck( TimeSpan.TicksPerMinute, true );
		private string _fileName;
		private Version _version;
		private Assembly _assembly;
		private bool? _found;

		public SmpAssembly( string name, bool requireElevation = true )
		{
			Name = name;
			RequireElevation = requireElevation;
		}

		public bool IsLoaded => _assembly != null;

		public bool Exist
		{
			get
			{
				if ( _assembly != null || ( _found.HasValue && _found.Value ) )
					return true;
				if ( !_checkTimeout.IsReady() )
					return false;
				return Detect();
			}
		}

		private bool Detect()
		{
			_version = DBSupport.InGacFolder( Name, SmpAPI.Versions.Snowbird, out _fileName );
			_found = _version != null && _version >= SmpAPI.Versions.Snowbird;
			return _found.Value;
		}

		public Assembly Load()
		{
			if ( _assembly != null )
				return _assembly;
			// Returns null when the assembly is absent, when elevation is required but missing, or
			// when no file name was found; load errors go to the caller.
			if ( !Exist || ( RequireElevation && !EntryPoint.IsElevatedAdmin ) )
				return null;
			if ( string.IsNullOrEmpty( _fileName ) )
				return null;
			try
			{
				_assembly = Assembly.LoadFile( _fileName );
			}
			catch
			{
				throw;
			}
			return _assembly;
		}
	}
}
