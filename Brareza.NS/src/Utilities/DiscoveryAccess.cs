/*
 * Holds a user name and password and, through Enter, returns a disposable scope from the
 * Impersonate helper built from them; Create yields null instead of an instance when no user is
 * given.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Brareza.NS.Utilities;

internal sealed class DiscoveryAccess : IDisposable
{
	/// <summary>
	/// Set when the raw user passed in was non-empty; IsEmpty and Enter both read it.
	/// </summary>
	private readonly bool _admin;
	private readonly string _user;
	private readonly string _password;

	public bool IsEmpty
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		get { return !_admin; }
	}

	public string User
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		get { return _user; }
	}

	public string Password
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		get { return _password; }
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[TargetedPatchingOptOut("Performance critical")]
	public static DiscoveryAccess Create(string user, string password)
	{
		// A null or empty user gives null, so callers must check the result before calling Enter.
		if (!string.IsNullOrEmpty(user))
		{
			return new DiscoveryAccess(user, password);
		}
		return null;
	}

	private DiscoveryAccess(string user, string password)
	{
		_password = password;
		_user = (user ?? string.Empty).Trim();
		// Tested on the untrimmed value, so a user of "  " still counts as set while User becomes
		// empty.
		_admin = !string.IsNullOrEmpty(user);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[TargetedPatchingOptOut("Performance critical")]
	public IDisposable Enter()
	{
		if (!_admin)
		{
			// A null scope is allowed in a using statement; disposal is then skipped.
			return null;
		}
		return Impersonate.ImpersonateNewCredentialsUser(_user, _password);
	}

	public override string ToString()
	{
		return _user;
	}

	/// <summary>
	/// Holds no resources of its own, so there is nothing to release here.
	/// </summary>
	void IDisposable.Dispose()
	{
	}
}
