/*
 * Builds, parses and writes the SSH key-exchange init message (SSH_MSG_KEXINIT), and picks the
 * algorithms to use by comparing two such messages. The configuration constructor turns enabled
 * algorithm flags, the FIPS setting, the encryption modes and the server's version text into
 * ordered name lists through FilterAlgorithms. The byte-array constructor reads the same lists
 * from a received message, and c_CHA writes them back in the same field order. Each negotiation
 * method takes the other packet and calls FindFirstMatch with the other packet's list as the
 * preference. It then maps the chosen name to a cipher (c_UTD), a MAC (c_TTD), a compression name
 * or a key-exchange object.
 */
using System;
using System.Globalization;

using System.Collections.Generic;
using System.Text;
using ComponentPro.Net;

#region Class SshKexInitPacket

/// <summary>
/// The SSH_MSG_KEXINIT packet.
/// </summary>
internal class c_XWD : c_QQC
{

    /// <summary>
    /// Builds the local packet from the configuration. Each list is the set of names whose enum
    /// flag is set in the matching config mask, in a fixed preference order. Server-to-client lists
    /// are copies by reference of the client-to-server ones. firstKexPacketFollows is never
    /// assigned here, so it stays false.
    /// </summary>
    public c_XWD(ComponentPro.Net.SecureShellConfig config, string serverVersion)
    {
        // The KEXINIT cookie is 16 bytes; c_NTC.c_STC is called over the whole array before
        // anything is serialized.
        this.cookie = new byte[16];
        c_NTC.c_STC(this.cookie, 0, this.cookie.Length);

        ComponentPro.Net.SecureShellKeyExchangeAlgorithm keyExchangeAlgorithms = config.GetAllowedKeyExchangeAlgorithms();
        ComponentPro.Net.SecureShellEncryptionAlgorithm encryptionAlgorithms = config.EncryptionAlgorithms;
        // Only the cipher filters receive this array, as the order argument of FilterAlgorithms.
        // So the advertised cipher order follows these names rather than the tables below, unless
        // it is null.
        string[] encryptionAlgorithmNames = config.GetEncryptionAlgorithms();

        // Set only when CTR is enabled and the server version text contains "OpenSSH_4" anywhere.
        // It is used only to move CBC names ahead of CTR names.
        bool openSSH4OrEarlier = false;
        // EncryptionModes is a bit mask, so CBC and CTR can both be set, and the four cipher
        // branches below cover each combination.
        bool cbcEnabled = (config.EncryptionModes & ComponentPro.Net.SecureShellEncryptionMode.CBC) != 0;
        bool ctrEnabled;
        if ((ctrEnabled = (config.EncryptionModes & ComponentPro.Net.SecureShellEncryptionMode.CTR) != 0) && serverVersion.IndexOf("OpenSSH_4") >= 0)
        {
            openSSH4OrEarlier = true;
        }

        // When c_HMB.c_QLB rejects c_MMB.c_NMB, the lists leave out every SHA-256 name. That is
        // the same value CreateMac pairs with hmac-sha2-256 and c_HXD uses for
        // group-exchange-sha256.
        if (!c_HMB.c_QLB(c_MMB.c_NMB))
        {
            // Every key-exchange name has its own flag, so the result is just the enabled subset
            // in this order. For example, with only Group14SHA1 enabled, the list is
            // {"diffie-hellman-group14-sha1"}.
            kexAlgorithms = FilterAlgorithms(keyExchangeAlgorithms,
                new string[] { "diffie-hellman-group-exchange-sha1", "diffie-hellman-group14-sha1", "diffie-hellman-group1-sha1" },
                new Enum[] { ComponentPro.Net.SecureShellKeyExchangeAlgorithm.DiffieHellmanGroupExchangeSHA1,
                 ComponentPro.Net.SecureShellKeyExchangeAlgorithm.DiffieHellmanGroup14SHA1,
                 ComponentPro.Net.SecureShellKeyExchangeAlgorithm.DiffieHellmanGroup1SHA1 }, null, null);
            // The preferred host key algorithm only changes the order. Which names appear still
            // depends on config.HostKeyAlgorithms.
            switch(config.PreferredHostKeyAlgorithm)
            {
               case ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate:
                   // Both x509v3 names share the Certificate flag, so enabling Certificate adds
                   // both, and disabling it drops both.
                   hostKeyAlgorithms = FilterAlgorithms(config.HostKeyAlgorithms,
                       new string[] { "x509v3-sign-rsa", "x509v3-sign-dss", "ssh-dss", "ssh-rsa" },
                       new Enum[] { ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.DSS,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.RSA }, null, null);
                   break;

               case ComponentPro.Net.SecureShellHostKeyAlgorithm.RSA:
                   hostKeyAlgorithms = FilterAlgorithms(config.HostKeyAlgorithms,
                       new string[] { "ssh-rsa", "ssh-dss", "x509v3-sign-rsa", "x509v3-sign-dss" },
                       new Enum[] { ComponentPro.Net.SecureShellHostKeyAlgorithm.RSA,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.DSS,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate }, null, null);
                   break;

               // Any preference other than Certificate or RSA, DSS included, puts ssh-dss first.
               default:
                   hostKeyAlgorithms = FilterAlgorithms(config.HostKeyAlgorithms,
                       new string[] { "ssh-dss", "ssh-rsa", "x509v3-sign-rsa", "x509v3-sign-dss" },
                       new Enum[] { ComponentPro.Net.SecureShellHostKeyAlgorithm.DSS,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.RSA,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate }, null, null);
                   break;
            }
        
        }
        else
        {
            // Same as the list above, with group-exchange-sha256 placed first when its flag is
            // enabled.
            kexAlgorithms = FilterAlgorithms(keyExchangeAlgorithms,
                new string[] { "diffie-hellman-group-exchange-sha256", "diffie-hellman-group-exchange-sha1", 
                    "diffie-hellman-group14-sha1", "diffie-hellman-group1-sha1" },
                new Enum[] { ComponentPro.Net.SecureShellKeyExchangeAlgorithm.DiffieHellmanGroupExchangeSHA256,
                ComponentPro.Net.SecureShellKeyExchangeAlgorithm.DiffieHellmanGroupExchangeSHA1,
                ComponentPro.Net.SecureShellKeyExchangeAlgorithm.DiffieHellmanGroup14SHA1,
                ComponentPro.Net.SecureShellKeyExchangeAlgorithm.DiffieHellmanGroup1SHA1 }, null, null);

            switch(config.PreferredHostKeyAlgorithm)
            {

                case ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate:
                    // Here three names map to Certificate and two to RSA, so each flag brings in
                    // every name mapped to it, in table position.
                    hostKeyAlgorithms = FilterAlgorithms(config.HostKeyAlgorithms,
                         new string[] { "x509v3-sign-rsa-sha256@ssh.com", "x509v3-sign-rsa", "x509v3-sign-dss", 
                    "ssh-dss", "ssh-rsa-sha256@ssh.com", "ssh-rsa" },
                        new Enum[] { ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.DSS,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.RSA,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.RSA }, null, null);
                    break;

            case ComponentPro.Net.SecureShellHostKeyAlgorithm.RSA:
                    hostKeyAlgorithms = FilterAlgorithms(config.HostKeyAlgorithms,
                        new string[] { "ssh-rsa-sha256@ssh.com", "ssh-rsa", "ssh-dss", 
                    "x509v3-sign-rsa-sha256@ssh.com", "x509v3-sign-rsa", "x509v3-sign-dss" },
                        new Enum[] { ComponentPro.Net.SecureShellHostKeyAlgorithm.RSA,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.RSA,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.DSS,
                ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate }, null, null);
                  break;

              default:
                   // The default again puts ssh-dss first, and the two RSA names follow together.
                   hostKeyAlgorithms = FilterAlgorithms(config.HostKeyAlgorithms,
                      new string[] { "ssh-dss", "ssh-rsa-sha256@ssh.com", "ssh-rsa", 
                    "x509v3-sign-rsa-sha256@ssh.com", "x509v3-sign-rsa", "x509v3-sign-dss" },
                      new Enum[] { ComponentPro.Net.SecureShellHostKeyAlgorithm.DSS,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.RSA,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.RSA,
                ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate,
                 ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate }, null, null);
                    break;
            }
        }

        // Passed as the excluded argument of every cipher filter. FilterAlgorithms checks it only
        // while walking its own name table, that is, when the order argument is null.
        string[] obsoleteEncryptionAlgorithms = new string[] { "arcfour" };
        // Outside FIPS-only mode, the table depends on which modes are enabled. Names are also
        // filtered by the bits in config.EncryptionAlgorithms.
        if (!ComponentPro.Security.Cryptography.SecuritySettings.FipsAlgorithmsOnly)
        {
            // Only this case lists all CBC names before any CTR name. The other combined case
            // interleaves them with CTR first per cipher family.
            if (ctrEnabled && cbcEnabled && openSSH4OrEarlier)
            {
                ciphersClientToServer = FilterAlgorithms(encryptionAlgorithms,
                    new string[] { "aes256-cbc", "aes192-cbc", "aes128-cbc", "3des-cbc",
                        "twofish256-cbc", "twofish192-cbc", "twofish128-cbc", "twofish-cbc", "blowfish-cbc",
                        "arcfour256", "arcfour128", "arcfour",
                        "aes256-ctr", "aes192-ctr", "aes128-ctr", "3des-ctr",
                        "twofish256-ctr", "twofish192-ctr", "twofish128-ctr", "blowfish-ctr" },
                    new Enum[] { ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.TripleDES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Blowfish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.TripleDES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Blowfish },
                    encryptionAlgorithmNames, obsoleteEncryptionAlgorithms);
            }
            else if (ctrEnabled && cbcEnabled)
            {
                // When both modes are on, each family lists CTR before CBC. AES names still come
                // ahead of every 3DES, Twofish, Blowfish and arcfour name.
                ciphersClientToServer = FilterAlgorithms(encryptionAlgorithms,
                    new string[] { "aes256-ctr", "aes192-ctr", "aes128-ctr",
                        "aes256-cbc", "aes192-cbc", "aes128-cbc",
                        "3des-ctr", "3des-cbc",
                        "twofish256-ctr", "twofish192-ctr", "twofish128-ctr",
                        "twofish256-cbc", "twofish192-cbc", "twofish128-cbc", "twofish-cbc",
                        "blowfish-ctr", "blowfish-cbc",
                        "arcfour256", "arcfour128", "arcfour" },
                    new Enum[] { ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.TripleDES,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.TripleDES,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.Blowfish,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.Blowfish,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4,
                 ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4 },
                    encryptionAlgorithmNames, obsoleteEncryptionAlgorithms);
            }
            else if (cbcEnabled)
            {
                // CBC only: the CTR names are absent, and the arcfour stream names remain at the
                // end.
                ciphersClientToServer = FilterAlgorithms(encryptionAlgorithms,
                    new string[] { "aes256-cbc", "aes192-cbc", "aes128-cbc", "3des-cbc",
                        "twofish256-cbc", "twofish192-cbc", "twofish128-cbc", "twofish-cbc", "blowfish-cbc",
                        "arcfour256", "arcfour128", "arcfour" },
                    new Enum[] { ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.TripleDES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Blowfish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4 },
                    encryptionAlgorithmNames, obsoleteEncryptionAlgorithms);
            }
            else if (ctrEnabled)
            {
                // CTR only: the same shape as the CBC table, with -ctr names. There is no plain
                // twofish-ctr entry.
                ciphersClientToServer = FilterAlgorithms(encryptionAlgorithms,
                    new string[] { "aes256-ctr", "aes192-ctr", "aes128-ctr", "3des-ctr",
                        "twofish256-ctr", "twofish192-ctr", "twofish128-ctr", "blowfish-ctr",
                        "arcfour256", "arcfour128", "arcfour" },
                    new Enum[] { ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.TripleDES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Twofish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.Blowfish,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4 },
                    encryptionAlgorithmNames, obsoleteEncryptionAlgorithms);
            }
            else
            {
                // With neither mode bit set, only the arcfour names, which use no block mode, can
                // be advertised.
                ciphersClientToServer = FilterAlgorithms(encryptionAlgorithms, new string[] { "arcfour256", "arcfour128", "arcfour" },
                    new Enum[] { ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.RC4 },
                    encryptionAlgorithmNames, obsoleteEncryptionAlgorithms);
            }
        }
        else
        {
            // In FIPS-only mode, CTR is ignored and only CBC names from AES and 3DES can appear.
            if (cbcEnabled)
            {
                // If the c_QPB.c_QLB check on c_RPB.c_SPB fails, 3des-cbc is the only possible
                // cipher.
                if (!c_QPB.c_QLB(c_RPB.c_SPB))
                {
                    ciphersClientToServer = FilterAlgorithms(encryptionAlgorithms, new string[] { "3des-cbc" },
                        new Enum[] { ComponentPro.Net.SecureShellEncryptionAlgorithm.TripleDES },
                        encryptionAlgorithmNames, obsoleteEncryptionAlgorithms);
                }
                else
                {
                    ciphersClientToServer = FilterAlgorithms(encryptionAlgorithms,
                        new string[] { "aes256-cbc", "aes192-cbc", "aes128-cbc", "3des-cbc" },
                        new Enum[] { ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.AES,
                     ComponentPro.Net.SecureShellEncryptionAlgorithm.TripleDES },
                        encryptionAlgorithmNames, obsoleteEncryptionAlgorithms);
                }
            }
            else
            {
                // With CBC disabled under FIPS-only mode, the packet advertises no cipher, so
                // FindFirstMatch in c_BXD and c_CXD returns null.
                ciphersClientToServer = new string[0];
            }
        }

        // Mac algorithms
        if (!c_HMB.c_QLB(c_MMB.c_NMB))
        {
            // In FIPS-only mode without the SHA-256 names, hmac-sha1 is the only MAC that can be
            // offered.
            if (!ComponentPro.Security.Cryptography.SecuritySettings.FipsAlgorithmsOnly)
            {
                // The -96 variants share the SHA1 or MD5 flag with the full-length MAC. For
                // example, with only SHA1 enabled, the result is {"hmac-sha1", "hmac-sha1-96"}.
                macsClientToServer = FilterAlgorithms(config.MacAlgorithms,
                    new string[] { "hmac-sha1", "hmac-md5", "hmac-sha1-96", "hmac-md5-96" },
                    new Enum[] { ComponentPro.Net.SecureShellMacAlgorithm.SHA1,
                 ComponentPro.Net.SecureShellMacAlgorithm.MD5,
                 ComponentPro.Net.SecureShellMacAlgorithm.SHA1,
                 ComponentPro.Net.SecureShellMacAlgorithm.MD5 }, null, null);
            }
            else
            {
                macsClientToServer = FilterAlgorithms(config.MacAlgorithms, new string[] { "hmac-sha1" },
                   new Enum[] { ComponentPro.Net.SecureShellMacAlgorithm.SHA1 }, null, null);
            }
        }
        else
        {
            if (!ComponentPro.Security.Cryptography.SecuritySettings.FipsAlgorithmsOnly)
            {
                // The SHA-2 MACs come first, and the rest keep the same relative order as the
                // table without them.
                macsClientToServer = FilterAlgorithms(config.MacAlgorithms,
                    new string[] { "hmac-sha2-256", "hmac-sha2-512", "hmac-sha1", "hmac-md5", "hmac-sha1-96", "hmac-md5-96" },
                    new Enum[] { ComponentPro.Net.SecureShellMacAlgorithm.SHA256,
                 ComponentPro.Net.SecureShellMacAlgorithm.SHA512,
                 ComponentPro.Net.SecureShellMacAlgorithm.SHA1,
                 ComponentPro.Net.SecureShellMacAlgorithm.MD5,
                 ComponentPro.Net.SecureShellMacAlgorithm.SHA1,
                 ComponentPro.Net.SecureShellMacAlgorithm.MD5 }, null, null);
            }
            else
            {
                macsClientToServer = FilterAlgorithms(config.MacAlgorithms, new string[] { "hmac-sha2-256", "hmac-sha2-512", "hmac-sha1" },
                    new Enum[] { ComponentPro.Net.SecureShellMacAlgorithm.SHA256,
                 ComponentPro.Net.SecureShellMacAlgorithm.SHA512,
                 ComponentPro.Net.SecureShellMacAlgorithm.SHA1 }, null, null);
            }
        }


        // Every list offers all three compression names; the flag only decides whether "none"
        // comes first or last. Negotiation therefore can still fall back to no compression
        // whichever side prefers zlib.
        if (!config.EnableCompression)
        {
            this.compressionsClientToServer = new string[] { "none", "zlib", "zlib@openssh.com" };
        }
        else
        {
            this.compressionsClientToServer = new string[] { "zlib", "zlib@openssh.com", "none" };
        }
        // No language tags are offered, and an empty array serializes as an empty name list.
        languagesClientToServer = new string[0];
        // These assignments share array instances, so both directions always advertise identical
        // lists, and changing one array changes both.
        ciphersServerToClient = ciphersClientToServer;
        macsServerToClient = macsClientToServer;
        compressionsServerToClient = compressionsClientToServer;
        languagesServerToClient = languagesClientToServer;
    }


    /// <summary>
    /// Parses a received KEXINIT from buffer[offset..offset+length] with the given text encoding.
    /// Fields are read strictly in wire order.
    /// </summary>
    public c_XWD(byte[] buffer, int offset, int length,
        Encoding encoding)
    {
        c_RQC reader = new c_RQC(buffer, offset, length, encoding);

        byte b = reader.c_SQC();
        // The first byte must be message number 20, the KEXINIT message. Any other value raises
        // SecureShellException before any field is read.
        if (b != (byte)20)
        {
            throw new SecureShellException(c_TQC.c_UQC, string.Format(CultureInfo.InvariantCulture,
                "Unexpected packet {0}.", b));
        }
        // The read order here must match the write order in c_CHA exactly, or every later field
        // shifts.
        cookie = reader.c_DHD(16);
        kexAlgorithms = reader.c_HHD();
        hostKeyAlgorithms = reader.c_HHD();
        ciphersClientToServer = reader.c_HHD();
        ciphersServerToClient = reader.c_HHD();
        macsClientToServer = reader.c_HHD();
        macsServerToClient = reader.c_HHD();
        compressionsClientToServer = reader.c_HHD();
        compressionsServerToClient = reader.c_HHD();
        languagesClientToServer = reader.c_HHD();
        languagesServerToClient = reader.c_HHD();
        // Exposed through c_C5D; c_MXD can then tell whether a guessed first key-exchange packet
        // used the negotiated algorithms.
        firstKexPacketFollows = reader.c_VQC();
        reader.c_O8C(); // reserved for future extension.
    }

    /// <summary>
    /// Returns the first name in preferred that also appears in supported, so the preferred list's
    /// order wins. It returns null if the two lists share no name or either is empty. For example,
    /// preferred {"b","a"} and supported {"a","b"} gives "b".
    /// </summary>
    static string FindFirstMatch(string[] preferred, string[] supported)
    {
        for (int num = 0; num < preferred.Length; num++)
        {
            for (int num2 = 0; num2 < supported.Length; num2++)
            {
                if (preferred[num] == supported[num2])
                {
                    return supported[num2];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Builds a name list from a flag mask. names[i] is kept when values[i] shares a bit with
    /// enabledAlgorithms. When order is given, its names are walked instead, and any name not in
    /// the table, or already added, is skipped.
    /// </summary>
    static string[] FilterAlgorithms(Enum enabledAlgorithms, string[] names, Enum[] values, string[] order, string[] excluded)
    {
        // names and values are parallel arrays, and a length mismatch would mis-pair names with
        // flags, so it is rejected up front.
        if (names.Length != values.Length)
        {
            throw new ArgumentException(string.Format("Array length mismatch ({0}).", string.Join(",", names)));
        }
        if (order == null)
        {
            // With no order, the table's own order is used, and the reference comparison below
            // picks the index-based path.
            order = names;
        }
        List<string> result = new List<string>();
        for (int i = 0; i < order.Length; i++)
        {
            int num;
            string text;
            // This is a reference comparison: it is true only when order was null and was replaced
            // by names, not when a separate array holds the same strings.
            if (order == names)
            {
                num = i;
                text = names[num];
                // excluded is consulted only on this path. A name listed in an explicit order
                // array is not checked against it.
                if (excluded != null && Array.IndexOf(excluded, text) >= 0)
                {
                    continue;
                }
            }
            else
            {
                text = order[i];
                num = Array.IndexOf(names, text);
                // Names from an explicit order that have no table entry are dropped, and repeats
                // are dropped so each name is emitted at most once.
                if (num < 0 || result.Contains(text))
                {
                    continue;
                }
            }
            // Enum values are widened to long and ANDed with the mask. For example, AES in a mask
            // holding AES|TripleDES is non-zero, so every name mapped to AES is kept.
            if ((Convert.ToInt64(values[num], CultureInfo.InvariantCulture) & 
                Convert.ToInt64(enabledAlgorithms, CultureInfo.InvariantCulture)) != 0L)
            {
                result.Add(text);
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Negotiates client-to-server compression. The other packet's order decides, and any result
    /// other than a zlib name becomes null.
    /// </summary>
    public string c_FXD(c_XWD other)
    {
        string text = FindFirstMatch(other.compressionsClientToServer, this.compressionsClientToServer);
        return GetCompression(text);
    }

    /// <summary>
    /// Negotiates the client-to-server cipher from the other packet's preference order. The chosen
    /// name, possibly null, goes to c_UTD with true for this direction.
    /// </summary>
    public c_UTD c_BXD(c_XWD other)
    {
        string text = FindFirstMatch(other.ciphersClientToServer, this.ciphersClientToServer);
        c_UTD cipher = new c_UTD(text, true);
        // When c_UTD leaves c_JUD null, the method reports no usable cipher by returning null
        // instead of a half-built object.
        if (cipher.c_JUD == null)
        {
            return null;
        }
        return cipher;
    }

    /// <summary>
    /// Negotiates the client-to-server MAC. A name that CreateMac does not know, or no common name,
    /// yields null.
    /// </summary>
    public c_TTD c_DXD(c_XWD other)
    {
        string text = FindFirstMatch(other.macsClientToServer, this.macsClientToServer);
        return CreateMac(text);
    }

    /// <summary>
    /// Maps a negotiated name to a compression name. "none", null and any unknown name all return
    /// null, so callers see null as no compression.
    /// </summary>
    static string GetCompression(string name)
    {
        if (name != null && (name == "zlib" || name == "zlib@openssh.com"))
        {
            return name;
        }
        return null;
    }

    /// <summary>
    /// Maps a MAC name to a c_TTD, or returns null for null or unknown names. The -96 variants pass
    /// 12 as the last argument instead of the full value, and 96 bits is 12 bytes.
    /// </summary>
    static c_TTD CreateMac(string name)
    {
        string c;
        if ((c = name) != null)
        {
            if (c == "hmac-md5")
            {
                return new c_TTD(name, c_MMB.c_RMB, ComponentPro.Net.SecureShellMacAlgorithm.MD5, 16, 16);
            }
            if (c == "hmac-md5-96")
            {
                return new c_TTD(name, c_MMB.c_RMB, ComponentPro.Net.SecureShellMacAlgorithm.MD5, 16, 12);
            }
            if (c == "hmac-sha1")
            {
                return new c_TTD(name, c_MMB.c_LMB, ComponentPro.Net.SecureShellMacAlgorithm.SHA1, 20, 20);
            }
            if (c == "hmac-sha1-96")
            {
                return new c_TTD(name, c_MMB.c_LMB, ComponentPro.Net.SecureShellMacAlgorithm.SHA1, 20, 12);
            }
            if (c == "hmac-sha2-256")
            {
                return new c_TTD(name, c_MMB.c_NMB, ComponentPro.Net.SecureShellMacAlgorithm.SHA256, 32, 32);
            }
            if (c == "hmac-sha2-512")
            {
                return new c_TTD(name, c_MMB.c_PMB, ComponentPro.Net.SecureShellMacAlgorithm.SHA512, 64, 64);
            }
        }
        return null;
    }

    /// <summary>
    /// Chooses the key-exchange and host key algorithms from the other packet's preference order.
    /// It returns the object that runs the exchange and sets the outs. A null return means no
    /// usable pair, and hash is then null.
    /// </summary>
    public c_JXD c_HXD(c_XWD other, out SecureShellKeyExchangeAlgorithm keyExchangeAlgorithm,
        out SecureShellHostKeyAlgorithm hostKeyAlgorithm, out c_KMB hash)
    {
        string text = FindFirstMatch(other.kexAlgorithms, this.kexAlgorithms);
        string text2 = FindFirstMatch(other.hostKeyAlgorithms, this.hostKeyAlgorithms);
        // Both a key-exchange name and a host key name must match. Otherwise every out is set to
        // None or null below.
        if (text != null && text2 != null)
        {
            switch(text2)
            {
                case "ssh-rsa":
                case "ssh-rsa-sha256@ssh.com":
                    hostKeyAlgorithm = ComponentPro.Net.SecureShellHostKeyAlgorithm.RSA;
                    break;

                case "ssh-dss":
                    hostKeyAlgorithm = ComponentPro.Net.SecureShellHostKeyAlgorithm.DSS;
                    break;

                case "x509v3-sign-rsa":
                case "x509v3-sign-dss":
                case "x509v3-sign-rsa-sha256@ssh.com":
                    hostKeyAlgorithm = ComponentPro.Net.SecureShellHostKeyAlgorithm.Certificate;
                    break;

                // A host key name matched but not listed here throws instead of returning null. It
                // can only come from a list neither constructor here builds.
                default:
                    throw new NotSupportedException();
            }
            // Hash type starts as c_MMB.c_LMB, the value CreateMac pairs with hmac-sha1. Only
            // group-exchange-sha256 switches it to c_MMB.c_NMB.
            c_MMB hashType = c_MMB.c_LMB;
            // Stays 0 for the group-exchange names; it is 14 for group14 and 2 for group1. The
            // value decides which exchange object is built.
            int num2 = 0;
            if ((!(text == "diffie-hellman-group1-sha1")))
            {
                if ((!(text == "diffie-hellman-group14-sha1")))
                {
                    if ((!(text == "diffie-hellman-group-exchange-sha1")))
                    {
                        if ((!(text == "diffie-hellman-group-exchange-sha256")))
                        {
                            // An unknown key-exchange name returns null here. hostKeyAlgorithm has
                            // already been set by the switch above, unlike in the no-match path at
                            // the end.
                            keyExchangeAlgorithm = ComponentPro.Net.SecureShellKeyExchangeAlgorithm.None;
                            hash = null;
                            return null;
                        }
                        keyExchangeAlgorithm = ComponentPro.Net.SecureShellKeyExchangeAlgorithm.DiffieHellmanGroupExchangeSHA256;
                        hashType = c_MMB.c_NMB;
                    }
                    else
                    {
                        keyExchangeAlgorithm = ComponentPro.Net.SecureShellKeyExchangeAlgorithm.DiffieHellmanGroupExchangeSHA1;
                    }
                }
                else
                {
                    keyExchangeAlgorithm = ComponentPro.Net.SecureShellKeyExchangeAlgorithm.DiffieHellmanGroup14SHA1;
                    num2 = 14;
                }
            }
            else
            {
                keyExchangeAlgorithm = ComponentPro.Net.SecureShellKeyExchangeAlgorithm.DiffieHellmanGroup1SHA1;
                num2 = 2;
            }
            // The hash is created for every recognised exchange and returned through the out
            // parameter, but only the group-exchange path also passes it to its exchange object.
            hash = new c_HMB(hashType).c_UMB();
            // A zero number means a group-exchange name, so c_XAE gets the host key name and hash.
            // The fixed-group names go to c_TBE with their number.
            if (num2 == 0)
            {
                return new c_XAE(text2, hash);
            }
            return new c_TBE(num2, text2);
        }
        keyExchangeAlgorithm = ComponentPro.Net.SecureShellKeyExchangeAlgorithm.None;
        hostKeyAlgorithm = ComponentPro.Net.SecureShellHostKeyAlgorithm.None;
        hash = null;
        return null;
    }

    /// <summary>
    /// Same as c_FXD, but for the server-to-client compression lists.
    /// </summary>
    public string c_GXD(c_XWD other)
    {
        string text = FindFirstMatch(other.compressionsServerToClient, this.compressionsServerToClient);
        return GetCompression(text);
    }

    /// <summary>
    /// Same as c_BXD, for the server-to-client direction, passing false to c_UTD.
    /// </summary>
    public c_UTD c_CXD(c_XWD other)
    {
        string text = FindFirstMatch(other.ciphersServerToClient, this.ciphersServerToClient);
        c_UTD cipher = new c_UTD(text, false);
        if (cipher.c_JUD == null)
        {
            return null;
        }
        return cipher;
    }

    /// <summary>
    /// Same as c_DXD, for the server-to-client MAC lists.
    /// </summary>
    public c_TTD c_EXD(c_XWD other)
    {
        string text = FindFirstMatch(other.macsServerToClient, this.macsServerToClient);
        return CreateMac(text);
    }

    /// <summary>
    /// True only when both packets list at least one key-exchange and one host key name, and the
    /// first entries of each pair are equal. Checking lengths first keeps empty lists from causing
    /// an index error.
    /// </summary>
    public bool c_MXD(c_XWD other)
    {
        return this.kexAlgorithms.Length != 0 && other.kexAlgorithms.Length != 0 && 
            this.hostKeyAlgorithms.Length != 0 && other.hostKeyAlgorithms.Length != 0 && 
            this.kexAlgorithms[0] == other.kexAlgorithms[0] && this.hostKeyAlgorithms[0] == other.hostKeyAlgorithms[0];
    }

    /// <summary>
    /// Writes the packet in the same field order the parsing constructor reads. It starts with
    /// message number 20 and ends with the reserved uint32, which is always written as 0.
    /// </summary>
    public override void c_CHA(c_K8C writer)
    {
        c_QQC.c_CHA(writer, (byte)20);
        c_QQC.c_CHA(writer, this.cookie, true);
        c_QQC.c_CHA(writer, this.kexAlgorithms);
        c_QQC.c_CHA(writer, this.hostKeyAlgorithms);
        c_QQC.c_CHA(writer, this.ciphersClientToServer);
        c_QQC.c_CHA(writer, this.ciphersServerToClient);
        c_QQC.c_CHA(writer, this.macsClientToServer);
        c_QQC.c_CHA(writer, this.macsServerToClient);
        c_QQC.c_CHA(writer, this.compressionsClientToServer);
        c_QQC.c_CHA(writer, this.compressionsServerToClient);
        c_QQC.c_CHA(writer, this.languagesClientToServer);
        c_QQC.c_CHA(writer, this.languagesServerToClient);
        c_QQC.c_CHA(writer, this.firstKexPacketFollows);
        c_QQC.c_CHA(writer, 0u);
    }

    /// <summary>
    /// True when the sender said a guessed key-exchange packet follows this one. A packet built
    /// from configuration always reports false.
    /// </summary>
    public bool c_C5D
    {
        get
        {
            return this.firstKexPacketFollows;
        }
    }

    #region Private Members
    string[] compressionsClientToServer;
    string[] compressionsServerToClient;
    /// <summary>
    /// Sixteen bytes, either filled locally or read from the received packet. It is written out by
    /// c_CHA.
    /// </summary>
    byte[] cookie;
    string[] ciphersClientToServer;
    string[] ciphersServerToClient;
    bool firstKexPacketFollows;
    string[] kexAlgorithms;
    string[] languagesClientToServer;
    string[] languagesServerToClient;
    string[] macsClientToServer;
    string[] macsServerToClient;
    /// <summary>
    /// Its first entry, together with the first key-exchange name, is what c_MXD compares between
    /// the two packets.
    /// </summary>
    string[] hostKeyAlgorithms;

    #endregion
}

#endregion
