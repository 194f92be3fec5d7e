using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Utilities;
using Brareza.Resource.AccountManagement;

namespace Brareza.NS.Security {
	using Brareza.Diagnostics.Utility;


	/// <summary>
	/// Summary description for Trustee.
	/// </summary>
	[Serializable]
	public class Trustee {
		#region Properties

		public string Identity {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return this._identity; }
		}


		public TrusteeType Type {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return this._type; }
		}

		public DelayLoadIItem<TrusteeResource> Resource {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return this._resource; }
		}
		

		#endregion Properties

		#region Members

		private readonly string _identity;
		private readonly DelayLoadIItem<TrusteeResource> _resource;
		private readonly TrusteeType _type;
		private readonly int _hash;

		#endregion Members

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="identity">The trustee identity</param>
		/// <param name="type">The type of trustee.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public Trustee(string identity, TrusteeType type) {
			// An identity that parses as a Guid is normalised to the braced upper-case form and
			// the type argument is ignored, so the same Guid in any accepted form gives one
			// identity, type and hash.
			Guid trusteeId = default(Guid);
			if (GuidOps.TryParse(identity, out trusteeId)) {
				this._identity = trusteeId.ToString("B").ToUpperInvariant();
				this._type = TrusteeType.Unknown;
				// Only Guid identities get a resource; for other identities Resource stays null,
				// which the "L" and "T" formats check.
				this._resource = new DelayLoadIItem<TrusteeResource>(trusteeId); }
			else {
				this._identity = identity;
				this._type = type; }

			// A null identity is allowed here and hashes as an empty string, so the hash is
			// computed once and stays fixed because the fields are readonly.
			this._hash = (this._identity ?? String.Empty).GetHashCode().Combine(this._type.GetHashCode());
		}


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="identity">The trustee identity (default to trustee type windows).</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public Trustee(string identity)
			: this(identity, TrusteeType.Windows) { }


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="resource">The trustee resource.</param>
		public Trustee(TrusteeResource resource) {
			// A null resource is refused because its Guid is needed to build the identity.
			if (resource == null) {
				throw new ArgumentException("Invalid TrusteeResource specified"); }

			this._identity = resource.Guid.ToString("B").ToUpperInvariant();
			this._type = TrusteeType.Unknown;
			this._resource = new DelayLoadIItem<TrusteeResource>(resource.Guid);
			this._hash = this._identity.GetHashCode().Combine(this._type.GetHashCode());
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Creates a copy of this object.
		/// </summary>
		/// <returns>A copy of this object.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public Trustee Copy() {
			// Rebuilding from the stored identity gives an equal trustee, because a Guid identity
			// parses again to the same form and type Unknown.
			return new Trustee(this._identity, this._type); }


		/// <summary>
		/// Determines whether two fields are equal.
		/// </summary>
		/// <returns>indicates whether the objects are equal.</returns>
		public override bool Equals(object obj) {
			Trustee that = obj as Trustee;
			// The cached hash is compared first as a cheap way to reject most unequal trustees
			// before the string comparison.
			if ((that == null) || (that._hash != this._hash)) {
				return false; }

			return ((this._identity == that._identity) && (this._type == that._type)); }


		/// <summary>
		/// Used to get a hash code for this object.
		/// </summary>
		/// <returns>The hash code value.</returns>
		public override int GetHashCode() {
			return this._hash; }


		/// <summary>
		/// Used to return a string representation of the object.
		/// </summary>
		/// <returns>The string representation of this object</returns>
		public override string ToString() {
			return "'" + this._type + "' (" + this._identity + ")"; }


		/// <summary>
		/// The builder comes from StringBuilderOps and is handed back through Exit, which also
		/// produces the returned string.
		/// </summary>
		internal string ToString(string format) {
			StringBuilder sb = this.ToString(Profiling.Support.StringBuilderOps.Get(), format);
			return Profiling.Support.StringBuilderOps.Exit(ref sb); }


		/// <summary>
		/// "L" shows the resolved name together with type and identity, "T" shows only the name
		/// when it can be found, and any other format falls back to the type and identity form.
		/// </summary>
		internal StringBuilder ToString(StringBuilder sb, string format) {
			switch (format) {
				case "L": {
					if (this._resource != null) {
						// The marker Guid is shown as "App Identity" and not looked up by item
						// name.
						string name = (this._resource.Guid == AppIdentity.MarkerGuid) ? ("App Identity") : (Item.GetName(this._resource.Guid, false));
						return sb.Append('\'').Append(name).Append("' (").Append(this._type).Append(',').Append(this._identity).Append(")"); }

					return sb.Append('\'').Append(this._type).Append("' (").Append(this._identity).Append(")"); }


				case "T": {
					if (this._resource != null) {
						string name = (this._resource.Guid == AppIdentity.MarkerGuid) ? ("App Identity") : (Item.GetName(this._resource.Guid, false));
						if (!String.IsNullOrEmpty(name)) {
							return sb.Append('\'').Append(name).Append('\''); }

						// When no name resolves, the identity is written without quotes or type.
						return sb.Append(this._identity); }

					return sb.Append('\'').Append(this._type).Append("' (").Append(this._identity).Append(")"); }
			}


			return sb.Append('\'').Append(this._type).Append("' (").Append(this._identity).Append(")"); }

		#endregion Methods
	}
}
