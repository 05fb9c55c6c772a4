using Xunit;

// The parts keep device state in statics (current device, credentials, settings): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
