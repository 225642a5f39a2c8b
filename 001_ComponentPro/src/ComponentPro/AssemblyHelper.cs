using System.Reflection;

internal static class AssemblyHelper
{
    /// <summary>
    /// Loads an assembly by its full name; throws when it cannot be found.
    /// </summary>
    public static Assembly LoadAssembly(string assemblyName)
    {
        return Assembly.Load(assemblyName);
    }
}
