using System;
using System.Text;
using System.Web;
using System.Collections;
using System.Collections.Generic;

using ComponentArt.Web.UI;

using Brareza.WebControls;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.UI;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.UI.DataProviders
{
    internal class ComputerSearchSelectEntry
    {
        public string Name;
        public string Domain;
        public string IpAddress;
        public Guid ResourceGuid;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public ComputerSearchSelectEntry()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public ComputerSearchSelectEntry( Guid resourceGuid, string name, string domain, string ip )
        {
            ResourceGuid = resourceGuid;
            Name = name;
            Domain = domain;
            IpAddress = ip;
        }
    }
    internal class ComputerSearchSelectList : List<ComputerSearchSelectEntry>
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public ComputerSearchSelectList()
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public ComputerSearchSelectList( int capacity ) : base( capacity )
        {
        }
    }

	/// <summary>
	/// Queries the computers that the user has rights to view.
	/// </summary>
    [Obsolete( "Use FilteredTaskDeviceSearchSelectProviderEx for TM pickers. QX @ 2016/03/17" )]
	public class ComputerSearchSelectProvider: ISearchSelectProvider, ISearchSelectProviderWithSetings
	{
        private const string LogCategory = "ComputerSearchSelectProvider";

        /// <summary>
        /// A flag determining whether the provider will return a list of computer resources if the
        /// search string is empty. This is useful for pickers that depend on a computer resource being 
        /// selected and the list of computer resources is filteren on another property. It makes sense to 
        /// show the list of computer resources even if no search string is typed because it will 
        /// result in a much larger selection of computer resources
        /// 
        /// This defaults to false
        /// </summary>
        protected bool m_bShowDataOnEmptySearch = false;
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public ComputerSearchSelectProvider()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public ComputerSearchSelectProvider( bool showDataOnEmptySearch )
        {
            m_bShowDataOnEmptySearch = showDataOnEmptySearch;
        }

        /// <summary>
        /// A flag determining whether the provider will return a list of computer resources if the
        /// search string is empty. This is useful for pickers that depend on a computer resource being 
        /// selected and the list of computer resources is filteren on another property. It makes sense to 
        /// show the list of computer resources even if no search string is typed because it will 
        /// result in a much larger selection of computer resources
        /// 
        /// This defaults to false
        /// </summary>
        public bool ShowDataOnEmptySearch
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return m_bShowDataOnEmptySearch; }
            set { m_bShowDataOnEmptySearch = value; }
        }


        internal ComputerSearchSelectList GetResourceList()
        {
            using( var perfToken = Profiling.CodeProfiling.CodeProfiler.StartProfiling( LogCategory, "GetResourceList" ) )
            {
                var resourceList = DatabaseAbilities.ExecuteContainer(
                    System.Data.CommandType.StoredProcedure,
                    "tmSelectAllComputers",
                    new ComputerSearchSelectList( 100 ),
                    ( reader, container ) => {
                        container.Add( new ComputerSearchSelectEntry(
                            reader.GetGuid( 0 ),
                            reader.GetString( 1 ),
                            reader.IsDBNull( 2 ) ? null : reader.GetString( 2 ),
                            reader.IsDBNull( 3 ) ? null : reader.GetString( 3 ) ) );
                    },
                    "@Trustees", SecurityTrusteeManager.GetMembershipList( false ) );

                if( null != perfToken )
                    Profiling.CodeProfiling.CodeProfiler.AttachCountOf( perfToken, "rows", resourceList );

                return resourceList;
            }
        }

		/// <summary>
		/// Gets the matches. From ISearchSelectProvider
		/// </summary>
		/// <param name="searchString">The search string.</param>
		/// <param name="maxResults">The max results.</param>
		/// <param name="itemType">Type of the item.</param>
		/// <returns></returns>
        [CallbackControlPermissible( true )]
		public IList<ISearchSelectItem> GetMatches( ISearchSelectSettings settings, string searchString, int maxResults, string itemType )
		{
            using (var perfToken = Profiling.CodeProfiling.CodeProfiler.StartProfiling(LogCategory, "GetMatches"))
            {
                if (null != perfToken)
                {
                    Profiling.CodeProfiling.CodeProfiler.AttachNotEmpty(perfToken, "searchString", searchString);
                    Profiling.CodeProfiling.CodeProfiler.AttachPositive(perfToken, "maxResults", maxResults);
                    Profiling.CodeProfiling.CodeProfiler.AttachNotEmpty(perfToken, "type", itemType);
                }

                try
                {
                    // With an empty search nothing is queried unless ShowDataOnEmptySearch is set;
                    // the empty list at the end is returned instead.
                    if (!string.IsNullOrEmpty(searchString) || m_bShowDataOnEmptySearch)
                    {
                        var sb = Profiling.Support.StringBuilderOps.Get();
                        // With mid-string matching, "ab" becomes "%AB%", otherwise "AB%"; an empty
                        // search passes DBNull so the procedure is not filtered by name.
                        var nameParam =
                            string.IsNullOrEmpty(searchString) ? (object)DBNull.Value
                            : (null != settings && settings.EnableMidStringMatching ? "%" : null)
                            + (searchString.ToUpper()) + '%';

                        var matches = DatabaseAbilities.ExecuteContainer( 
                            System.Data.CommandType.StoredProcedure,
                            "tmSelectAllComputers",
                            new List<ISearchSelectItem>( maxResults > 0 ? maxResults : 15 ),
                            ( reader, container ) => {
                                var resourceGuid = reader.GetGuid(0);
                                var name = reader.IsDBNull(1) ? null : reader.GetString(1);
                                var domain = reader.IsDBNull(2) ? null : reader.GetString(2);
                                var ip = reader.IsDBNull(3) ? null : reader.GetString(3);

                                // Contruct the name - (Domain, IpAddress) if they are present
                                sb.Length = 0;
                                bool v = false;
                                // Gives "Name (Domain, Ip)", "Name (Domain)", "Name (Ip)" or "Name
                                // ()" when both are empty.
                                sb.Append(name).Append(" (");
                                if (!string.IsNullOrEmpty(domain))
                                {
                                    sb.Append(domain);
                                    v = true;
                                }
                                if (!string.IsNullOrEmpty(ip))
                                {
                                    if (v)
                                    {
                                        sb.Append(", ");
                                    }
                                    sb.Append(ip);
                                }
                                sb.Append(')');

                                container.Add(new SearchSelectItem(sb.ToString(), resourceGuid.ToString()));
                            },
                            "@Trustees", SecurityTrusteeManager.GetMembershipList( false ),
                            "@maxResults", maxResults > 0 ? (object)maxResults : DBNull.Value,
                            "@nameLike", nameParam);

                        Profiling.Support.StringBuilderOps.Return(ref sb);

                        if (null != perfToken)
                            Profiling.CodeProfiling.CodeProfiler.AttachCountOf(perfToken, "rows", matches);
                        
                        return matches;
                    }
                }
                catch (Exception exc)
                {
                    // Errors are logged and an empty list is returned, so a failed query looks
                    // like no matches to the picker.
                    EventLog.ReportException("Failed to load search select results", exc);
                }
            }

            return new List<ISearchSelectItem>();
		}

		/// <summary>
		/// Gets the matches.
		/// </summary>
		/// <param name="searchString">The search string.</param>
		/// <param name="sMaxResults">The max results.</param>
		/// <param name="type">The type.</param>
		/// <returns></returns>
        [CallbackControlPermissible( true )]
		public IList<ISearchSelectItem> GetMatches( string searchString, string sMaxResults, string type )
		{
			int maxResults;
			// An unparsable value leaves maxResults at zero, which means no limit in the call
			// below.
			int.TryParse( sMaxResults, out maxResults );

			return GetMatches( null, searchString, maxResults, type );
		}

		/// <summary>
		/// Gets the match by value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
        [CallbackControlPermissible( true )]
		public ISearchSelectItem GetMatchByValue(string value)
		{
            try
            {
                Guid guidValue;
                // Empty and malformed Guids are both rejected before the database is queried.
                if (!Guid.TryParse(value, out guidValue) || guidValue == Guid.Empty)
                    throw new Exception("Invalid resource guid provided: \"" + value + "\"");

                var name = DatabaseAbilities.ExecuteScalarString(
                    "select [Name] from vComputer where [Guid]=@guid", "@guid", guidValue);

                if (null == name)
                    throw new Exception("Unable to find resource by guid: " + guidValue);

                return new SearchSelectItem(name, value);
            }
            catch (Exception exc)
            {
                // All failures come back as null after being logged.
                EventLog.ReportException("Unable to get resource name from value \"" + value + "\"", exc);
            }

            return null;
		}
	}
}
