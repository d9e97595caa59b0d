using Xunit;

// The Unity stand-in is one static world: tests run one at a time, each from StandIn.Engine.Reset()
[assembly: CollectionBehavior(DisableTestParallelization = true)]
