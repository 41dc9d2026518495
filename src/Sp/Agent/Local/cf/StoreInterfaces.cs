using System;
using System.Collections.Generic;

namespace Sp.Agent.Local.cf
{
    /// <summary>
    /// A store that the host composes under the contract "ICustomStore".
    /// </summary>
    public interface ICustomStore
    {
        /// <summary>
        /// Returns a description of the store.
        /// </summary>
        string wr();
    }

    /// <summary>
    /// A store that reads and writes the licences of products.
    /// </summary>
    public interface ICustomLicenseStore
    {
        /// <summary>
        /// Gets the activation key and contents of every licence of a product.
        /// </summary>
        IEnumerable<Tuple<string, byte[]>> ce(ProductId productId);

        /// <summary>
        /// Returns true, if a licence for the activation key is present for the product.
        /// </summary>
        bool wd(string activationKey, ProductId productId);

        /// <summary>
        /// Writes a licence under its activation key.
        /// </summary>
        void ws(byte[] licenseData, string activationKey, ProductId productId);

        /// <summary>
        /// Returns true, if the product has licence data in the store.
        /// </summary>
        bool viv(ProductId productId);
    }

    /// <summary>
    /// A store of licence files that can verify that it can be written and read back.
    /// </summary>
    public interface ILicenseStore
    {
        /// <summary>
        /// Verifies the store for a product.
        /// </summary>
        void Verify(ProductId productId);
    }

    /// <summary>
    /// A store that tells where it is.
    /// </summary>
    public interface ILicenseStoreLocation
    {
        /// <summary>
        /// Returns the licence path en clair.
        /// </summary>
        string ic();
    }

    /// <summary>
    /// A store that is initialized and uninitialized for each product.
    /// </summary>
    public interface IStoreInitializer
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
    /// A store that provides folders for a product.
    /// </summary>
    public interface IStoreFolderProvider
    {
        /// <summary>
        /// Returns the folder of the name in the store of a product.
        /// </summary>
        string GetFolder(ProductId productId, string name);
    }
}
