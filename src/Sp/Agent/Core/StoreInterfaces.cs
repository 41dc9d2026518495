namespace Sp.Agent.Core
{
    /// <summary>
    /// Identifies a product by its name and version.
    /// </summary>
    public interface IProductIdentifier
    {
        /// <summary>
        /// Gets the product's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the product's version.
        /// </summary>
        string Version { get; }
    }

    /// <summary>
    /// A store that holds a folder for each product.
    /// </summary>
    public interface IContainerStore
    {
        /// <summary>
        /// Initializes the store of a product.
        /// </summary>
        void Initialize(IProductIdentifier productId);

        /// <summary>
        /// Uninitializes the store of a product; true, if no part of it is left.
        /// </summary>
        bool Uninitialize(IProductIdentifier productId);
    }

    /// <summary>
    /// A store that provides folders for a product.
    /// </summary>
    public interface ICommonStore
    {
        /// <summary>
        /// Returns the folder of the name in the store of a product.
        /// </summary>
        string GetFolder(IProductIdentifier productId, string name);
    }
}
