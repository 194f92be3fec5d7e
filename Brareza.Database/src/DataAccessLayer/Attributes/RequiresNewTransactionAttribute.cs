using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
    /// <summary>
    /// Summary description for RequiresNewTransaction.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RequiresNewTransactionAttribute : Attribute
    {
    }
}
