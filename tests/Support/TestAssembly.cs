using Xunit;

// The program keeps its state in static classes (Globals, the command-line options, the registry):
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
