using System;
using System.Threading;
using Brareza.Profiling.CodeProfiling;
using Xunit;

namespace Brareza.Tests
{
    public class CodeProfilerTests
    {
        [Fact]
        public void ProfilesNestedCallsWithNoProfilerServiceToSendTo()
        {
            // No interprocess transport here: discovery finds no service, and the stream it failed to open
            // must not bring the process down when finalized.
            Assert.Null(CodeProfilerServiceRemote.Discover());
            GC.Collect();
            GC.WaitForPendingFinalizers();

            CodeProfiler.ProfilingEnabled = true;
            try
            {
                CodeProfiler outer;
                using (outer = CodeProfiler.StartProfiling("Test", "Outer", new FunctionParameter("id", 7)))
                {
                    Assert.NotNull(outer);
                    Assert.Same(outer, CodeProfiler.GetEnclosing());

                    CodeProfiler inner = CodeProfiler.StartProfiling("Test", "Inner");
                    Assert.Equal(outer.ProfilerID, inner.ParentProfilerID);
                    using (CodeProfiler sub = CodeProfiler.StartProfilingNamedSubOperation("Test", "Sub"))
                    {
                        Assert.True(sub.IsSubOperation);
                        Assert.Same(inner, CodeProfiler.GetEnclosingOperation());
                    }
                    Assert.NotNull(CodeProfiler.AttachFunctionParameter("rows", 3));
                    CodeProfiler.StopProfiling(inner);
                    Assert.Same(outer, CodeProfiler.GetEnclosing());
                    Thread.Sleep(30);
                }

                Assert.Null(CodeProfiler.GetEnclosing());
                Assert.InRange(outer.Timer.TotalMilliseconds, 25.0, 10000.0);
                // No step failed: a failure switches profiling off.
                Assert.True(CodeProfiler.ProfilingEnabled);
            }
            finally
            {
                CodeProfiler.ProfilingEnabled = false;
            }
        }

        [Fact]
        public void FiltersMissingParentsAndTheSwitchKeepCallsUnprofiled()
        {
            CodeProfiler.ProfilingEnabled = true;
            try
            {
                Assert.Null(CodeProfiler.StartProfilingNamedSubOperation("Test", "NoParent"));

                CodeProfiler.AddFilter(false, "Hidden");
                Assert.Null(CodeProfiler.StartProfiling("Hidden", "Call"));
                CodeProfiler shown = CodeProfiler.StartProfiling("Shown", "Call");
                Assert.NotNull(shown);
                CodeProfiler.StopProfiling(shown);

                CodeProfiler.FilterImplicit = true;
                CodeProfiler.AddFilter(true, "Test", "Allowed");
                Assert.Null(CodeProfiler.StartProfiling("Test", "Other"));
                CodeProfiler allowed = CodeProfiler.StartProfiling("Test", "Allowed");
                Assert.NotNull(allowed);
                CodeProfiler.StopProfiling(allowed);
                Assert.Null(CodeProfiler.GetEnclosing());

                CodeProfiler.ProfilingEnabled = false;
                CodeProfiler.ClearFilters();
                CodeProfiler.FilterImplicit = false;
                Assert.Null(CodeProfiler.StartProfiling("Test", "Off"));
            }
            finally
            {
                CodeProfiler.ClearFilters();
                CodeProfiler.FilterImplicit = false;
                CodeProfiler.ProfilingEnabled = false;
            }
        }

        // An operation that succeeded, with no error condition, is written and read back.
        [Fact]
        public void EndOperationWithoutAnErrorIsWrittenAndReadBack()
        {
            var stream = new System.IO.MemoryStream();
            var ended = new Brareza.Profiling.SQLProfiling.EndOperationEvent(Guid.NewGuid(), 12.5, null);
            Brareza.Profiling.SQLProfiling.EndOperationEvent.Write(ended, new System.IO.BinaryWriter(stream));
            Assert.False(ended.ContainsSubstring("timeout"));
            stream.Position = 0;
            var read = Brareza.Profiling.SQLProfiling.EndOperationEvent.Read(new System.IO.BinaryReader(stream));
            Assert.Equal(ended.OperationID, read.OperationID);
            Assert.Equal(12.5, read.Duration);
        }
    }
}
