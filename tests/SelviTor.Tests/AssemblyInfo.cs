using Xunit;

// The parts keep their state in statics (logger factories, the engine stand-in's scene, singletons).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
