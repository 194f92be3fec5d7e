namespace Brareza.Common.Scheduling
{
    public class ModifierNetwork : Modifier
    {
        protected internal override string TypeName
        {
            get { return "Network"; }
        }
    }
}
