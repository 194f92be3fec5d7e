using Xunit;

// The product keeps its logging, settings and caches in static state: test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
