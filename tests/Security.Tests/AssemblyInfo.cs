// Mono on arm64 has been seen to crash when several test classes load the library's types at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
