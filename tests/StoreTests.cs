using System;
using System.IO;
using System.ComponentModel.Composition;
using System.Linq;
using Sp.Agent.Local.Core.Stores;
using Xunit;

namespace Sp.Agent.Local.Tests
{
    /// <summary>
    /// The jobs of the stores, each started from a store composed as a host does, on a folder that
    /// the test makes.
    /// </summary>
    public sealed class StoreTests : IDisposable
    {
        public static readonly TheoryData<string> Stores = new TheoryData<string> { "A", "B", "C", "D", "E" };

        private static readonly Action<DirectoryInfo> CreateFolder = folder => folder.Create();

        private readonly string root = Directory.CreateTempSubdirectory().FullName;
        private readonly ProductId product = new ProductId("Product", "1.0");

        private string ProductFolder => Path.Combine(root, "Product", "1.0");

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private StoreCalls Open(string store, object initialize = null, object access = null)
        {
            return StoreCalls.For(StoreCalls.Compose(store, root, initialize, access));
        }

        [Fact]
        public void EachFlavourComposesItsStoresUnderTheirPermutationIds()
        {
            Assert.IsType<LocalProductStore>(StoreCalls.Compose("A", root));
            Assert.IsType<Stores.LocalFileStore>(StoreCalls.Compose("B", root));
            Assert.IsType<cf.LocalFileStore>(StoreCalls.Compose("C", root));
            Assert.IsType<StoreByCB>(StoreCalls.Compose("D", root));
            Assert.IsType<lr2072_fensadex>(StoreCalls.Compose("E", root));
        }

        [Theory, MemberData(nameof(Stores))]
        public void AWronglyTypedActionFailsWithInvalidCastException(string store)
        {
            var error = Record.Exception(() => StoreCalls.Compose(store, root, access: CreateFolder));
            // System.ComponentModel.Composition wraps what the constructor throws.
            Assert.IsType<InvalidCastException>((error is CompositionException composition ? composition.RootCauses.Single() : error).GetBaseException());
        }
    }
}
