/// <summary>
/// Version data for the local store.
/// </summary>
internal static class LocalStoreConstants
{
    /// <summary>
    /// Equals the version in StoreByCB's PermutationId metadata. Change both together.
    /// </summary>
    public const string StoreVersion = "4.1.2076.4";
}
