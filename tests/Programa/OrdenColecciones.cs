using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("PAServidor.Tests.OrdenColecciones", "PAServidor.Tests")]

namespace PAServidor.Tests
{
    /// <summary>Runs the test collections by name, so that every run, here or in CI, takes them in the same order.</summary>
    public class OrdenColecciones : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> colecciones) =>
            colecciones.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
    }
}
