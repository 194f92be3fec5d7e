/*
 * Adapts a database context object, created by reflection from an external assembly, to
 * IDatabaseContext. GetContext returns it only when the version check passes, the assembly loads
 * and its static GetContext yields an IDisposable; otherwise it returns null. Commands and
 * exception handling are forwarded to that object by member name, and disposing the wrapper
 * disposes it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Brareza.LogViewer.UI.Forms;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.Utility
{
    internal class SmpDatabaseContext : IDatabaseContext
    {
        private Type _type;
        private IDisposable _ctx;

        private SmpDatabaseContext(Type type, IDisposable ctx)
        {
            _type = type;
            _ctx = ctx;
        }

        void IDisposable.Dispose()
        {
            _type = null;
            SafeOps.SafeDispose(ref _ctx);
        }

        SqlCommand IDatabaseContext.CreateCommand(string sql, CommandType type)
        {
            // The wrapped object supplies the connection; text and type are set afterwards, and a
            // result that is not a SqlCommand comes back as null.
            SqlCommand cmd = Invocator.InvokeObjectMethod(_ctx, false, "CreateCommand") as SqlCommand;
            if(cmd != null)
            {
                cmd.CommandText = sql;
                cmd.CommandType = type;
            }
            return cmd;
        }

        public void ProcessException(Exception ex)
        {
            Invocator.InvokeTypeMethod(_type, _ctx, false, "ProcessException", ex);
        }

        public static IDatabaseContext GetContext()
        {
            if(!SmpAPI.IsNs7)
                return null;
            var asm = SmpAPI.Ns.Load();
            if(asm == null)
                return null;

            try
            {
                var type = asm.GetType("Brareza.NS.ContextManagement.AdminDatabaseContext", false);
                if(type == null)
                    return null;
                var ctx = Invocator.InvokeTypeMethod(type, null, false, "GetContext") as IDisposable;
                return ctx != null ? new SmpDatabaseContext(type, ctx) : null;
            }
            catch (Exception x)
            {
                DialogBase.ShowExternal(x);
            }
            return null;
        }
    }
}
