using Xunit;

// The engine stand-in has global state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
