// DataObjectBase's reflection cache is not thread safe, and the upgrade tests share /Infinity/db.dat.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
