using System;
using System.Collections;
using System.Data.SqlClient;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Batching;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.Installation;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.DAL;
using Microsoft.Win32;
using Xunit;

namespace Brareza.Tests
{
    public class DataAccessLayerGeneratorTests
    {
        // The first layer touched generates and compiles every layer of Brareza.dll at once; no SQL
        // Server is needed for that, and the call then ends at the database's absence.
        [Fact]
        public void EveryLayerBuildsAndACallEndsInTheConnectionFault()
        {
            Registry.SetValue(DbConfiguration.RegistryKey, DbConfiguration.DsnValueName, "Server=127.0.0.1,1;Database=Brareza;Connect Timeout=1");
            var items = new Hashtable { { Guid.NewGuid(), "name" } };

            var ex = Assert.Throws<DatabaseNotReadyException>(() => ItemHelper.GetLocalisedItemNames(ref items));
            Assert.IsType<SqlException>(ex.InnerException);
            Assert.NotNull(DataAccessLayer<TaskManagementDal>.Instance);
        }

        [Fact]
        public void CsvCombinerFoldedFromItsInitialValueHasNoLeadingComma()
        {
            var combiner = new CsvStringBatchCombiner();
            object csv = combiner.GetInitialValue();
            foreach (string batch in new[] { "a", "b" }) csv = combiner.Combine(csv, batch);
            Assert.Equal("a,b", csv);
        }

        [Fact]
        public void GeneratedProcDeclaresStringParametersWithALength()
        {
            string proc = ProcGenerator.Generate("select @name", "p", ProcGenerator.GetParams("select @name"));
            Assert.Contains("@name nvarchar(max)", proc);
        }

        [Fact]
        public void GeneratedProcDeclaresDoubleParametersAsFloat()
        {
            string proc = ProcGenerator.Generate("select @ratio", "p", new ParameterList { new Parameter("ratio", typeof(double)) });
            Assert.Contains("@ratio float", proc);
        }
    }
}
