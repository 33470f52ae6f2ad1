// The test classes share process-wide state: the host stand-ins' static error list, the plug-in's
// statics, and Mono's Windows Forms, whose first use from two threads at once can deadlock (one
// thread in XplatUI's static constructor waiting for DataFormats' lock, the other holding that lock
// in DataFormats.GetFormat, reached from CKT_Compressor's constructor, and waiting for XplatUI).
// So the test classes run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
