// The stand-in's application and main-thread queue are one per process: tests that run them take turns.
[assembly: Xunit.CollectionBehavior (DisableTestParallelization = true)]
