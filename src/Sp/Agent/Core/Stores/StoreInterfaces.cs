namespace Sp.Agent.Core.Stores
{
    /// <summary>
    /// A store that keeps licences as named files; exposes its internal members.
    /// </summary>
    public interface INamedFilesStore
    {
        /// <summary>
        /// Returns the licence path for reading.
        /// </summary>
        string GetStorePath(ProductId productId);

        /// <summary>
        /// Returns true, if the store is initialized lazily.
        /// </summary>
        bool IsLazyInitialized();

        /// <summary>
        /// Returns the licence path for writing.
        /// </summary>
        string GetWritableStorePath(ProductId productId);

        /// <summary>
        /// Mounts the store at the path.
        /// </summary>
        void InitializeStoreAccess(string path);
    }

    /// <summary>
    /// A store that is initialized and uninitialized for each product.
    /// </summary>
    public interface IInitializableStore
    {
        /// <summary>
        /// Initializes the store of a product.
        /// </summary>
        void Initialize(ProductId productId);

        /// <summary>
        /// Uninitializes the store of a product; true, if no part of it is left.
        /// </summary>
        bool Uninitialize(ProductId productId);
    }

    /// <summary>
    /// A store that can be uninitialized.
    /// </summary>
    public interface IUninitializableStore
    {
    }

    /// <summary>
    /// A store in the local file system.
    /// </summary>
    public interface ILocalFileStore
    {
        /// <summary>
        /// Returns the folder of the name in the store of a product.
        /// </summary>
        string GetFolder(ProductId productId, string name);
    }
}
