/*
 * Carries no data; a parameter bearing it is flagged as text when its type maps to String.
 */
using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class TextAttribute : Attribute
    {
        public TextAttribute()
        {
            
        }
    }
}
