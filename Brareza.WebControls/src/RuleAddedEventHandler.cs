/*
 * Delegate taking a SimpleQueryBuilderControl and its SimpleQueryBuilderEventArgs.
 */
namespace Brareza.WebControls
{
    public delegate void RuleAddedEventHandler(SimpleQueryBuilderControl theSimpleQueryBuilderControl, SimpleQueryBuilderEventArgs e);


}
