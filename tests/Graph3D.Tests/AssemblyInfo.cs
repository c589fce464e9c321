using Xunit;

// One app and one game window at a time: the tests share the static game and the device.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
