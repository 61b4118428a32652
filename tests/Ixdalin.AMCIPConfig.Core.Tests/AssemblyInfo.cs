using Xunit;

// The tests set environment variables (devices file, data folder), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
