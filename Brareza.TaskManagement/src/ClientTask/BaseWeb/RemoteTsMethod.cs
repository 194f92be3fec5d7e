/*
 * Empty marker attribute that can be applied only to methods.
 */
using System;

namespace Brareza.TaskManagement.ClientTask.BaseWeb
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class RemoteTsMethod : Attribute
    {
    }
}
