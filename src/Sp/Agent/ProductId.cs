using Sp.Agent.Core;

namespace Sp.Agent
{
    /// <summary>
    /// Identifies a product by its name and version; one instance serves every store.
    /// </summary>
    public class ProductId : IProductIdentifier, Iq2072_fensadex
    {
        /// <summary>
        /// Creates the identifier of a product.
        /// </summary>
        /// <param name="name">The product's name.</param>
        /// <param name="version">The product's version.</param>
        public ProductId(string name, string version)
        {
            Name = name;
            Version = version;
        }

        /// <summary>
        /// Gets the product's name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the product's version.
        /// </summary>
        public string Version { get; }
    }
}
