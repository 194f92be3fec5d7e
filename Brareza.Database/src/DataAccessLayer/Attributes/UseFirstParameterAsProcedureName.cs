/*
 * Flag attribute for methods; it has no members, so only its presence can be read.
 */
using System;

namespace Brareza.Database.DataAccessLayer.Attributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UseFirstParameterAsProcedureName : Attribute
    {
        public UseFirstParameterAsProcedureName()
        { }
    }
}
