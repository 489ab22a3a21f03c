// The engine stand-in and the app keep their state in statics, as one app process does: the tests run one after another,
// and the start test, which needs a process that has not booted the app yet, runs first.
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Cyvibex.Tests.StartFirst", "Cyvibex.Tests")]

namespace Cyvibex.Tests
{
	public class StartFirst : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
		{
			return testCollections.OrderBy(c => c.DisplayName.Contains(nameof(StartTests)) ? 0 : 1);
		}
	}
}
