// c_HB is ProductInfo under its other name.
global using c_HB = ProductInfo;
using System;

/// <summary>
/// Facts about the product and the runtime it runs on.
/// </summary>
internal static class ProductInfo
{
    /// <summary>
    /// The drive separator of a local Windows path ("C:").
    /// </summary>
    public const char c_BD = ':';

    /// <summary>
    /// True when running on Mono, where the DSA provider is managed and the Diffie-Hellman
    /// provider is missing.
    /// </summary>
    public static readonly bool c_CD = Type.GetType("Mono.Runtime") != null;

    /// <summary>
    /// Called when a component is set up; there is nothing to prepare.
    /// </summary>
    public static void Initialize()
    {
    }

    /// <summary>
    /// The version shown in the trace for a component type; every component has the build's
    /// version.
    /// </summary>
    public static string GetVersion(Type type)
    {
        return BuildInfo.Version;
    }

    public static string c_OB(Type type) { return GetVersion(type); }
}
