/*
 * Forces the current thread's culture and UI culture to en-US while a feature whose localization
 * is turned off runs, then puts both back. Enter returns either null, when the feature is
 * multilanguage or the current culture already counts as the fallback, or a
 * FallbackLocalizationContext whose constructor switches both cultures and whose Dispose restores
 * them. EnterPsNames and EnterPolicyCache read boolean configuration settings, both defaulting to
 * true, to choose between these two results. The context saves and restores Thread.CurrentThread
 * values, so it must be disposed on the thread that created it, and nested contexts must be
 * disposed in reverse order to end on the right culture.
 */
using System;
using System.Globalization;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading;
using Brareza.Common.Singletons;
using Brareza.NS.Configuration.Constructs;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.WebHandlers
{
	/// <summary>
	/// Switches the thread culture to en-US for features whose localization is turned off.
	/// </summary>
	internal static class LocalizableRequests
	{
		public static CultureInfo FallbackCulture
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return EnUs; }
		}

		internal static readonly CultureInfo EnUs = CultureInfo.GetCultureInfo("en-US");

		/// <summary>
		/// The delegate uses the process-wide default thread culture when one has been set, and
		/// otherwise the installed UI culture.
		/// </summary>
		private static readonly Singleton<CultureInfo> DefaultSystemCultureValue = new Singleton<CultureInfo>(
			true, () => CultureInfo.DefaultThreadCurrentCulture ?? CultureInfo.InstalledUICulture);

		public static CultureInfo DefaultSystemCulture
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return DefaultSystemCultureValue.Value; }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		internal static bool IsFallback(CultureInfo ci)
		{
			// For example, en-GB matches neither en-US nor its parent en, so a request in en-GB is
			// still switched to en-US.
			CultureInfo fb = FallbackCulture;
			// Both en-US and its neutral parent "en" count as the fallback, so either one skips
			// the culture switch.
			return fb.LCID == ci.LCID || fb.Parent.LCID == ci.LCID;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static string CurrentCulture(bool multilanguage, bool allowNullReturn = true)
		{
			// Only the multilanguage path consults CultureChain. Otherwise CurrentCulture(false)
			// gives null and CurrentCulture(false, false) gives "en".
			return multilanguage
				? CultureChain.GetFirst(CultureInfo.CurrentCulture,
					ECultureChain.Localization, null)
				: allowNullReturn
					? null
					: "en";
		}

		private sealed class FallbackLocalizationContext : IDisposable
		{
			private readonly CultureInfo _ci;
			private readonly CultureInfo _uiCi;
			public FallbackLocalizationContext()
			{
				// Both cultures are saved, so on dispose each is restored to its own earlier value.
				_ci = Thread.CurrentThread.CurrentCulture;
				_uiCi = Thread.CurrentThread.CurrentUICulture;
				CultureInfo fb = FallbackCulture;
				Thread.CurrentThread.CurrentCulture = fb;
				Thread.CurrentThread.CurrentUICulture = fb;
			}

			public void Dispose()
			{
				Thread.CurrentThread.CurrentCulture = _ci;
				Thread.CurrentThread.CurrentUICulture = _uiCi;
			}

			public override string ToString()
			{
				// While the context is active this reads like "de-DE => en-US": the saved culture,
				// then the culture now on the thread.
				return _ci + " => " + Thread.CurrentThread.CurrentCulture;
			}
		}

		private static IDisposable Enter(bool multilanguage, CultureInfo current)
		{
			// A null result means no switch; a using block over null is valid and does nothing.
			return multilanguage ? null : IsFallback(current) ? null : new FallbackLocalizationContext();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static IDisposable Enter(bool multilanguage)
		{
			// Every non-multilanguage call reaches the private overload with false, so only the
			// IsFallback test decides whether a context is created.
			return multilanguage ? null : Enter(false, CultureInfo.CurrentCulture);
		}

		private static readonly BoolConfigurationSetting PsPackageNamesLocalizableValue = new BoolConfigurationSetting(
			"PsPackageNamesLocalizable", true);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static IDisposable EnterPsNames()
		{
			// With the setting at its default of true, package names stay localized and null is
			// returned, so no context is created.
			return PsPackageNamesLocalizable ? null : Enter(false);
		}

		public static bool PsPackageNamesLocalizable
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return PsPackageNamesLocalizableValue.Value; }
		}

		public static string PsPackageNameCulture
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return CurrentCulture(PsPackageNamesLocalizable); }
		}

		private static readonly BoolConfigurationSetting PolicyCacheLocalizableValue = new BoolConfigurationSetting(
			"PolicyCacheLocalizable", true);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public static IDisposable EnterPolicyCache()
		{
			return PolicyCacheLocalizable ? null : Enter(false);
		}

		public static bool PolicyCacheLocalizable
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return PolicyCacheLocalizableValue.Value; }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		internal static void AttachLocalizationContext(this CodeProfiler cp, IDisposable pctx)
		{
			// A null context means no switch happened, so the current culture is recorded under
			// "locale" instead.
			if (cp != null)
				CodeProfiler.Attach(cp, "locale", (object) pctx ?? CultureInfo.CurrentCulture);
		}
	}
}
