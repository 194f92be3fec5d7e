using System.Data.SqlClient;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Installation;
using Microsoft.Win32;
using Xunit;

namespace Brareza.Tests
{
    public class AdminDatabaseContextTests
    {
        // The product's DSN (Mono's registry) names a port on this machine that no server answers.
        [Fact]
        public void UnreachableServerEndsInDatabaseNotReady()
        {
            Registry.SetValue(DbConfiguration.RegistryKey, DbConfiguration.DsnValueName, "Server=127.0.0.1,1;Database=Brareza;Connect Timeout=1");
            Assert.Equal("Brareza", DbConfiguration.Catalog);

            var ex = Assert.Throws<DatabaseNotReadyException>(() =>
            {
                using (AdminDatabaseContext.GetContext())
                {
                }
            });
            Assert.IsType<SqlException>(ex.InnerException);
            Assert.False(AdminDatabaseContext.ContextExists);
        }
    }
}
