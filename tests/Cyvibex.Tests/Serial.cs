// The engine stand-in and the app keep their state in statics, as one app process does: the tests run one after another,
// in a fixed order, the lesson test (the one run with the content server and real-time frames) first.
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Cyvibex.Tests.FixedOrder", "Cyvibex.Tests")]

namespace Cyvibex.Tests
{
	public class FixedOrder : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
		{
			// LessonTests' collection runs first, then the rest by ordinal name, so the order
			// never depends on culture. The leading dot keeps a name that only ends in
			// "LessonTests" out of first place.
			return testCollections.OrderBy(c => c.DisplayName.EndsWith("." + nameof(LessonTests)) ? 0 : 1).ThenBy(c => c.DisplayName, System.StringComparer.Ordinal);
		}
	}
}
