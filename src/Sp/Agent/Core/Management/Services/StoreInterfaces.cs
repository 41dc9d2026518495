using System;
using System.Collections.Generic;

namespace Sp.Agent.Core.Management.Services
{
    /// <summary>
    /// A store that reads and writes the licences of products.
    /// </summary>
    public interface IStore
    {
        /// <summary>
        /// Gets the activation key and contents of every licence of a product.
        /// </summary>
        IEnumerable<Tuple<string, byte[]>> ReadFiles(IProductIdentifier productId);

        /// <summary>
        /// Returns true, if a licence for the activation key is present for the product.
        /// </summary>
        bool WriteActivationContext(string activationKey, IProductIdentifier productId);

        /// <summary>
        /// Writes a licence under its activation key.
        /// </summary>
        void WriteFile(byte[] licenseData, string activationKey, IProductIdentifier productId);
    }

    /// <summary>
    /// A store that tells where it is and what it holds.
    /// </summary>
    public interface IAdvancedStore
    {
        /// <summary>
        /// Returns true, if the product has licence data in the store.
        /// </summary>
        bool HasLicense(IProductIdentifier productId);

        /// <summary>
        /// Returns a description of the store.
        /// </summary>
        string Identifier();

        /// <summary>
        /// Returns the root path of the licences.
        /// </summary>
        string GetLicensesRootPath();
    }

    /// <summary>
    /// A store that can verify that it can be written and read back.
    /// </summary>
    public interface IExtendedStore
    {
        /// <summary>
        /// Verifies the store for a product.
        /// </summary>
        void Verify(IProductIdentifier productId);
    }
}
