using Xunit;

// The I/O tests block test threads on socket connects whose completions need the thread pool too;
// run one test at a time so Mono's slowly growing pool is never starved.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
