using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Brareza.Profiling.SQLProfiling
{
    /// <summary>
    /// A rule whose translation is done by code: the translator names a <see cref="SqlCommandTranslationRule"/> type,
    /// built with the rule's id, that is applied when the trigger expression matches the command text.
    /// </summary>
    public class SqlCommandTranslationRuleCode : SqlCommandTranslationRule
    {
        private Regex trigger;
        private SqlCommandTranslationRule translator;

        public SqlCommandTranslationRuleCode(string id, string trigger, string translator)
            : base(id)
        {
            this.trigger = new Regex(trigger);
            this.translator = (SqlCommandTranslationRule)Activator.CreateInstance(Type.GetType(translator, true), new object[] { id });
        }

        public override bool IsTriggered(SqlCommand command)
        {
            return command.CommandText != null && trigger.IsMatch(command.CommandText);
        }

        public override void ApplyTranslation(SqlCommand command)
        {
            translator.ApplyTranslation(command);
        }
    }
}
