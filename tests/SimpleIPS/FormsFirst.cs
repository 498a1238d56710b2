using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Tests.SimpleIPS.FormsFirst", "Tests")]

namespace Tests.SimpleIPS
{
    /// <summary>
    /// Runs the form tests first. Mono's WinForms posts a form's completions (BackgroundWorker) to the
    /// thread that made the first control, so that thread has to be the form tests' own.
    /// </summary>
    public class FormsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName.EndsWith("SimpleIPS") ? 0 : 1);
        }
    }
}
