/// <summary>
/// Version data for the local store.
/// </summary>
internal static class LocalStoreConstants
{
    /// <summary>
    /// The version in StoreByCB's PermutationId metadata.
    /// </summary>
    public const string StoreVersion = "4.1.2076.4";
}
