// The job tests each start the backend stand-in and a phone process: one at a time on CI's 2 cores.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
