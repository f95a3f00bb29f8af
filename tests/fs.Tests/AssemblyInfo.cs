using Xunit;

// The engine's stand-in keeps one world of objects: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
