using Xunit;

// The batch PDF command keeps the running verb's options in a static (BaseOptions.CurrentOptions)
// and reports through static events, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
