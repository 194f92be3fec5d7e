using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Brareza.Profiling.SQLProfiling
{
    /// <summary>
    /// A rule that rewrites the parts of the command text its trigger expression matches with a replacement pattern.
    /// </summary>
    public class SqlCommandTranslationRuleRegex : SqlCommandTranslationRule
    {
        private Regex trigger;
        private string commandText;

        public SqlCommandTranslationRuleRegex(string id, string trigger, string commandText)
            : base(id)
        {
            this.trigger = new Regex(trigger);
            this.commandText = commandText;
        }

        public override bool IsTriggered(SqlCommand command)
        {
            return command.CommandText != null && trigger.IsMatch(command.CommandText);
        }

        public override void ApplyTranslation(SqlCommand command)
        {
            command.CommandText = trigger.Replace(command.CommandText, commandText);
        }
    }
}
