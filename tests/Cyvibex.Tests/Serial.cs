// The engine stand-in and the app keep their state in statics: the tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
