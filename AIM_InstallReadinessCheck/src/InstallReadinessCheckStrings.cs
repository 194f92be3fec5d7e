namespace AIM_InstallReadinessCheck
{
using System;

    /// <summary>
    /// Stores the strings used to report required and recommended items.
    /// </summary>
    [System.CLSCompliant(true)]
    public class InstallReadinessCheckStrings
    {
        /// <summary>
        /// Stores the string value for requirement field.
        /// </summary>
        private string _requirement = string.Empty;

        /// <summary>
        /// Stores the string value for recommended field.
        /// </summary>
        private string _recommended = string.Empty;

        /// <summary>
        /// Stores the string value for requirement not met field.
        /// </summary>
        private string _requirementNotMet = string.Empty;

        /// <summary>
        /// Stores the string value for recommended not met field.
        /// </summary>
        private string _recommendedNotMet = string.Empty;

        /// <summary>
        /// Stores the display name of the help button.
        /// </summary>
        private string _helpLinkText = string.Empty;

        /// <summary>
        /// Stores the display name of the fix button.
        /// </summary>
        private string _fixLinkText = string.Empty;

        /// <summary>
        /// Stores the result of an aggregated summary report.
        /// </summary>
        private string _result = string.Empty;

        /// <summary>
        /// Initializes a new instance of the InstallReadinessCheckStrings class.
        /// </summary>
        public InstallReadinessCheckStrings()
        {
        }

        /// <summary>
        /// Gets strings the empty.
        /// </summary>
        public static InstallReadinessCheckStrings Empty
        {
            // Each call returns a new instance, so changing the result never affects other
            // callers.
            get { return new InstallReadinessCheckStrings(); }
        }

        /// <summary>
        /// Indicates whether or not this object has stored
        /// remarks that are not empty.
        /// </summary>
        /// <returns>True if we have empty remarks. False otherwise.</returns>
        public bool IsEmpty()
        {
            // Reference-free string comparison: a property set to null counts as not empty here.
            return _requirement == string.Empty
                && _recommended == string.Empty
                && _requirementNotMet == string.Empty
                && _recommendedNotMet == string.Empty
                && _helpLinkText == string.Empty
                && _fixLinkText == string.Empty
                && _result == string.Empty;
        }

        /// <summary>
        /// Gets or sets the string format used when a Requirement is met.
        /// </summary>
        public string Requirement
        {
            // May return null if a caller assigned null; the initial value is string.Empty.
            get { return _requirement; }
            // No validation: null or any format string is stored as given.
            set { _requirement = value; }
        }

        /// <summary>
        /// Gets or sets the string format when a Recommendation is met.
        /// </summary>
        public string Recommended
        {
            get { return _recommended; }
            set { _recommended = value; }
        }

        /// <summary>
        /// Gets or sets the string format used when a Requirement is NOT met.
        /// </summary>
        public string RequirementNotMet
        {
            get { return _requirementNotMet; }
            set { _requirementNotMet = value; }
        }

        /// <summary>
        /// Gets or sets the string format used when a Recommendation is NOT met.
        /// </summary>
        public string RecommendedNotMet
        {
            get { return _recommendedNotMet; }
            set { _recommendedNotMet = value; }
        }

        /// <summary>
        /// Gets or sets the string format to use to provide fix links.
        /// </summary>
        public string FixLinkText
        {
            get { return _fixLinkText; }
            set { _fixLinkText = value; }
        }

        /// <summary>
        /// Gets or sets the string format to use to provide help links.
        /// </summary>
        public string HelpLinkText
        {
            get { return _helpLinkText; }
            set { _helpLinkText = value; }
        }

        /// <summary>
        /// Gets or sets the string format to use to present results.
        /// </summary>
        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }
    }
}
