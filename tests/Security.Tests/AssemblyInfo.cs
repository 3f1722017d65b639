using Xunit;

// The program's parts share singletons, the registry and one data file: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
