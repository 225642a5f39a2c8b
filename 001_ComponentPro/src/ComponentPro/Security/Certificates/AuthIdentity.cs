/*
 * Carries a user name, domain and password as wide-string fields, each followed by its length, in
 * the field order used when the struct is marshalled to unmanaged code.
 */
using System;
using System.Runtime.InteropServices;

namespace ComponentPro.Security.Certificates
{
    internal struct AuthIdentity
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string User;
        internal int UserLength;
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string Domain;
        internal int DomainLength;
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string Password;
        internal int PasswordLength;
        internal int Flags;

        internal AuthIdentity(string user, string password, string domain)
        {
            User = user;
            // Each length counts string characters (UTF-16 code units), not bytes, and a null
            // string gives 0; for example, "bob" gives 3.
            UserLength = user == null ? 0 : user.Length;
            Password = password;
            PasswordLength = password == null ? 0 : password.Length;
            Domain = domain;
            DomainLength = domain == null ? 0 : domain.Length;
            Flags = 2;
        }
    }
}
