using Sp.Agent;

namespace Sp.Shared.Core.System
{
    /// <summary>
    /// A local store that is initialized and uninitialized for each product.
    /// </summary>
    public interface ILocalProductStore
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
    /// A store that may be initialized lazily; exposes its internal members.
    /// </summary>
    public interface ILazyProductStore
    {
        /// <summary>
        /// Returns the licence path for reading.
        /// </summary>
        string ResolveLicensePath(ProductId productId);

        /// <summary>
        /// Returns true, if the store is initialized lazily.
        /// </summary>
        bool IsLazy();

        /// <summary>
        /// Returns the licence path for writing.
        /// </summary>
        string ResolveWritableLicensePath(ProductId productId);

        /// <summary>
        /// Mounts the store at the path.
        /// </summary>
        void Mount(string path);
    }

    /// <summary>
    /// A local store that provides folders for a product.
    /// </summary>
    public interface ILocalLazyProductStore
    {
        /// <summary>
        /// Returns the folder of the name in the store of a product.
        /// </summary>
        string GetFolder(ProductId productId, string name);
    }
}
