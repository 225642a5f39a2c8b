using System;
using System.Reflection;

// ***********************************************************
// External library general definitions
// ***********************************************************

/// <summary>
/// The Requester Extension Library defines class file
/// </summary>
/// <source>
/// @(Demand classes="Front_Defines")
/// </source>
internal class ReqExtDefines
{
    /// <summary>
    /// External library general definitions
    /// </summary>
    // Level 1-5 delimiters
    public const char DELIM_L1 = '§';

    /* Used for between input fields. */
    public const char DELIM_L2 = '¶';
    /// <summary>
    /// Sits between the level 2 and level 4 delimiters. Each level must stay a distinct character
    /// so that nested lists can be split one level at a time.
    /// </summary>
    public const char DELIM_L3 = 'µ';

    /* Used for inner list delimiter. */
    public const char DELIM_L4 = '÷';

    /* Used for additional layers of delimiter. */
    public const char DELIM_L5 = '«';

    /// <summary>
    /// Get the External Library version
    /// </summary>
    /// <returns>version</returns>
    public static string GetExtLibVersion()
    {
        // The version comes from the assembly that holds ReqExtDefines, not from the calling
        // assembly. A derived library in another assembly still reports this library's version.
        Assembly assembly = typeof(ReqExtDefines).Assembly;
        System.Version version = assembly.GetName().Version;
        // Falls back to "Unknown" when no version can be read, so callers never get null.
        string outVer = version != null ? version.ToString() : "Unknown";
        return (outVer);
    }

    /// <summary>
    /// Get the Product Stamp by merging the Assembly name and version.
    /// </summary>
    public static string GetProductStamp()
    {
        Assembly assembly = typeof(ReqExtDefines).Assembly;
        AssemblyName asmname = assembly.GetName();
        System.Version version = asmname.Version;
        string outStr = (version != null) ?
            asmname.Name + " " + version.ToString() : "Unknown";
        return (outStr);
    }

    /// <summary>
    /// Get the Product Suite assembly attribute from this assembly, and if None or Empty, return the DefaultValue instead.
    /// </summary>
    /// <param name="DefaultValue">The default value string to return if the ProductSuite is None or Empty.</param>
    /// <returns>The defined product suite assembly attribute, else the provided default value.</returns>
    public static string GetProductSuite(string DefaultValue)
    {
        // A null or empty suite counts as missing. Both cases return the caller's default.
        string prodsuite = ReqExtDefines.GetProductSuite();
        return (string.IsNullOrEmpty(prodsuite) ? DefaultValue : prodsuite);
    }

    /// <summary>
    /// Get the Product Suite assembly attribute from this assembly.
    /// </summary>
    /// <returns>The defined product suite assembly attribute, else String.Empty.</returns>
    public static string GetProductSuite()
    {
        try
        {
            // With no AssemblyProductSuite on the assembly, indexing [0] throws. The catch below
            // turns that into an empty string, so no suite and a failed read look the same.
            AssemblyProductSuite assemblyAttribute = (AssemblyProductSuite)typeof(ReqExtDefines).Assembly.GetCustomAttributes(typeof(AssemblyProductSuite), false)[0];
            return (assemblyAttribute.ProductSuite != null) ? assemblyAttribute.ProductSuite : string.Empty;
        }
        catch
        {
            // Every failure gives an empty string. This method never throws and never returns
            // null.
            return (string.Empty);
        }
    }// GetProductSuite

}// ReqExtDefines

/// <summary>
/// Declares and Annotates a simple Assembly Attribute called Product Suite, used to create a category of product.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class AssemblyProductSuite : Attribute
{
    /// <summary>
    /// Can hold null when it is built with a null argument. GetProductSuite maps that to an empty
    /// string.
    /// </summary>
    private string _ProductSuite;

    /// <summary>
    /// Initializes a new instance of the AssemblyProductSuite class, defaulting to no product suite information.
    /// </summary>
    public AssemblyProductSuite() : this(string.Empty) { }

    /// <summary>
    /// Initializes a new instance of the AssemblyProductSuite class.
    /// </summary>
    /// <param name="NewProductSuiteInfo">The Project Suite details to be stored in this assembly.</param>
    public AssemblyProductSuite(string NewProductSuiteInfo)
    {
        _ProductSuite = NewProductSuiteInfo;
    }// AssemblyProductSuite

    /// <summary>
    /// Gets the stored product suite for this assembly.
    /// </summary>
    public string ProductSuite
    {
        get { return _ProductSuite; }
    }// ProductSuite
}// AssemblyProductSuite
