using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The program's registrations (UserSdb.Current, the database factory, TranslationContext) are process-wide,
// as in the program itself: test classes run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// ProductBaseTests loads every plug-in file plugins.xml lists; under Mono, once their UI references are
// loaded, XamlServices fails on a duplicate System.Windows.Markup namespace: that class runs last.
[assembly: TestCollectionOrderer("Alvovio.Tests.PluginLoaderLast", "Alvovio.Tests")]

namespace Alvovio.Tests
{
    public class PluginLoaderLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName.Contains("ProductBaseTests") ? 1 : 0).ThenBy(c => c.DisplayName);
        }
    }
}
