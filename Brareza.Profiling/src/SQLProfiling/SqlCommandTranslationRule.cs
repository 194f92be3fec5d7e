using System.Data.SqlClient;
using System.Web.Caching;
using System.Web;

namespace Brareza.Profiling.SQLProfiling
{
    /// <summary>
    /// This class defines the blurprint for any object that translates sql commands.  The translator will iterate through one or
    /// more of this class's decendants and use their private definitions to possibley change a sql command.  The possibility that the 
    /// translation does not occur is dependant on if the IsTriggered method returns true.
    /// </summary>
    public abstract class SqlCommandTranslationRule
    {
        /// <summary>
        /// Assigned only in the constructor, so a rule's ID never changes after it is created.
        /// </summary>
        string id;

        /// <summary>
        /// This should be unique between any decendant of this type and will be used to allow users to turn off certain rules.
        /// </summary>
        public string ID
        {
            get { return id; }
        }

        /// <summary>
        /// This constructor must be called by all decendants so that the translator can map modifications made by 
        /// decendant classes back to the decendant itself.
        /// </summary>
        protected SqlCommandTranslationRule(string id)
        {
            // The id is stored exactly as passed, with no check for null, empty or duplicate
            // values, so keeping IDs unique among rules is up to each descendant.
            this.id = id;
        }
        /// <summary>
        /// IsTriggered
        /// Defines the definitions of what makes this rule applicable
        /// </summary>
        public abstract bool IsTriggered(SqlCommand command);

        /// <summary>
        /// ApplyTranslation
        /// Applies this rule's changes to the sql command.
        /// </summary>
        public abstract void ApplyTranslation(SqlCommand command);
    }
}
