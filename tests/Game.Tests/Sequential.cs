using Xunit;

// The game runs on one thread (the engine's main thread): its singletons and caches
// (ProjectSingleton, ProtoDatabase, GameStateManager.inst, …) are not made for parallel tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
