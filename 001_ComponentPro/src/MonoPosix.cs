/*
 * Reaches Mono's POSIX library through reflection, with no compile-time reference to it. The
 * assembly is loaded by its full name on first use and cached in a static field. SymbolicLinkInfo
 * wraps a Mono.Unix.UnixSymbolicLinkInfo instance created from a path.
 */
using ComponentPro.IO;
using System;
using System.Globalization;
using System.Reflection;

#pragma warning disable 1591, 436

internal static class MonoPosix
{
    private static Assembly monoPosixAssembly;

    private static Assembly MonoPosixAssembly
    {
      get
      {
        if (MonoPosix.monoPosixAssembly == null)
          MonoPosix.monoPosixAssembly = AssemblyHelper.LoadAssembly("Mono.Posix, Version=2.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
        return MonoPosix.monoPosixAssembly;
      }
    }

    public class SymbolicLinkInfo
    {
      private readonly object instance;
      private readonly Type instanceType;

      public string ContentsPath
      {
        get
        {
          // The property is looked up again on every read, so each access pays the reflection
          // cost.
          PropertyInfo property = this.instanceType.GetProperty("ContentsPath");
          if (property == null)
            throw new InvalidOperationException("Cannot find the 'ContentsPath' property.");
          return (string) property.GetValue(this.instance, null);
        }
      }

      public SymbolicLinkInfo(string path)
      {
        // An empty path is rejected with the same exception as a null one.
        if (string.IsNullOrEmpty(path))
          throw new ArgumentNullException("path");
        this.instance = MonoPosix.MonoPosixAssembly.CreateInstance("Mono.Unix.UnixSymbolicLinkInfo", false, BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance, (Binder) null, new string[1]{ path }, (CultureInfo) null, (object[]) null);
        this.instanceType = this.instance.GetType();
      }
    }
}
