using System.Data.SqlClient;
using Brareza.NS.Exceptions;
using Brareza.NS.Installation;
using Microsoft.Win32;
using Xunit;

namespace Brareza.Tests
{
    public class ReflectionProxyTests
    {
        // The product's DSN (Mono's registry) names a port on this machine that no server answers:
        // the SQL import reaches the server's database context and ends in its own error.
        [Fact]
        public void SqlImportEndsInDatabaseNotReadyWithoutServer()
        {
            Registry.SetValue(DbConfiguration.RegistryKey, DbConfiguration.DsnValueName, "Server=127.0.0.1,1;Database=Brareza;Connect Timeout=1");

            var ex = Assert.Throws<DatabaseNotReadyException>(() => new global::ReflectionProxy.ReflectionProxy().InstallSqlClassNodes("install.xml", true));
            Assert.IsType<SqlException>(ex.InnerException);
        }
    }
}
