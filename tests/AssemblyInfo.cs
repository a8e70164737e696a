// The jobs under test share process-wide state: the dongle stand-in, the cloud and relay
// settings, the relay port 1007. The test classes therefore run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
