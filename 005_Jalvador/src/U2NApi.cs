using System;

/// <summary>
/// What the native U2N API of a version offers.
/// </summary>
internal static class U2NApi
{
    /// <summary>
    /// First native API version that refreshes one cached image (U2N_UpdateCachedImage); API 1.0
    /// only drops the whole cache.
    /// </summary>
    private static readonly Version UpdateCachedImageApiVersion = new Version(1, 1);

    /// <summary>
    /// Whether the native API of that version can update a single cached image.
    /// </summary>
    internal static bool SupportsUpdateCachedImage(Version apiVersion)
    {
        return apiVersion != null && apiVersion >= UpdateCachedImageApiVersion;
    }
}
