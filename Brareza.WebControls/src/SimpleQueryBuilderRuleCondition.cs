/*
 * Rule conditions AND, OR and NOT for the simple query builder.
 */
namespace Brareza.WebControls
{
    public enum SimpleQueryBuilderRuleCondition
    {
        AND,
        OR,
        NOT
    }


}
