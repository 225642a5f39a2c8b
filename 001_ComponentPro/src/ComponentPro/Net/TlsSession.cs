/// TlsSession.cs -- TLS session helper class

using System;
using System.Collections;

namespace ComponentPro.Net
{
    /// Holds information about a SSL session
    public class TlsSession
    {
        private TlsCipherSuite alternateCipherSuite;
        private int createdTick;
        private string sessionKey;
        private byte[] sessionId;
        private int lastAccessTick;
        private byte[] masterSecret;
        private int version;
        private TlsCipherSuite cipherSuite;
        private int resumeCount;

        /// <summary>
        /// Stamps creation and last access with the same tick and starts the resume count at zero;
        /// the key, id and secret may all be null, as they are for a reservation placeholder.
        /// </summary>
        internal TlsSession(string key,
                                byte[] id,
                                byte[] secret,
                                TlsCipherSuite suite,
                                TlsCipherSuite alternateSuite,
                                int sessionVersion)
        {
            sessionKey = key;

            lastAccessTick = createdTick = Environment.TickCount;
            sessionId = id;
            masterSecret = secret;
            cipherSuite = suite;
            alternateCipherSuite = alternateSuite;
            version = sessionVersion;
            resumeCount = 0;
        }

        /// <summary>
        /// Stores a session under the given key while holding the shared lock. If an entry already
        /// exists with a non-null SessionKey, this throws ArgumentException. A placeholder left by
        /// Reserve has a null SessionKey, so it is silently replaced.
        /// </summary>
        internal static void Add(string key, TlsSession session)
        {
            lock (TlsSession.SyncRoot)
            {
                TlsSession existing = (TlsSession)sessionCache[key];
                if (existing != null && existing.SessionKey != null)
                {
                    throw new ArgumentException("This session was already added into session cache.");
                }
                sessionCache[key] = session;
            }
        }

        /// <summary>
        /// Puts a placeholder with null key, id and secret under the key so that Add can fill it in
        /// later. Hashtable.Add throws ArgumentException if the key is already present, even for
        /// another placeholder.
        /// </summary>
        internal static void Reserve(string key)
        {
            lock (TlsSession.SyncRoot)
            {
                sessionCache.Add(key, new TlsSession(null, null, null, TlsCipherSuite.None, TlsCipherSuite.None, 0));
            }
        }

        /// <summary>
        /// Reads a session saved under the current user's registry subkey (binary SessionId and
        /// MasterSecret, CipherSuite, AlternateCipherSuite and Version); null when the key or the
        /// session id is missing.
        /// </summary>
        internal static TlsSession LoadSession(string registrySubkey)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registrySubkey))
            {
                if (key == null)
                    return null;
                byte[] id = key.GetValue("SessionId") as byte[];
                if (id == null || id.Length == 0)
                    return null;
                // The cache key is derived from the stored id with ToKey. Missing CipherSuite and
                // AlternateCipherSuite values default to zero, and a missing Version defaults to
                // 0. Convert.ToInt64 accepts the int that a registry DWORD yields.
                return new TlsSession(ToKey(id), id, key.GetValue("MasterSecret") as byte[],
                    (TlsCipherSuite)Convert.ToInt64(key.GetValue("CipherSuite", 0L)),
                    (TlsCipherSuite)Convert.ToInt64(key.GetValue("AlternateCipherSuite", 0L)),
                    Convert.ToInt32(key.GetValue("Version", 0)));
            }
        }

        internal static bool Contains(string key)
        {
            lock (TlsSession.SyncRoot)
            {
                return sessionCache.ContainsKey(key);
            }
        }

        /// <summary>
        /// A hit calls Touch, so every successful lookup counts as a resume. That moves the session
        /// onto Purge's longer 30-minute idle limit.
        /// </summary>
        internal static TlsSession Get(string key)
        {
            TlsSession session = (TlsSession)sessionCache[key];
            if (session != null)
            {
                session.Touch();
            }
            return session;
        }

        internal void Touch()
        {
            // The count saturates at int.MaxValue instead of wrapping negative, so a heavily
            // reused session keeps a positive ResumeCount.
            if (resumeCount < int.MaxValue)
            {
                resumeCount++;
            }
            lastAccessTick = Environment.TickCount;
        }

        /// <summary>
        /// Evicts stale sessions under the shared lock.
        /// </summary>
        internal static void Purge()
        {
            lock (TlsSession.SyncRoot)
            {
                int now = Environment.TickCount;
                // Tick differences are taken by int subtraction, which still gives the right
                // elapsed time across a TickCount wrap as long as the interval is under about 24.8
                // days.
                int sinceStart = now - startTick;
                // No purging happens within the first 60 seconds after the type's startTick, or
                // while fewer than 100 entries are cached.
                if (sinceStart < 60 * 1000 || sessionCache.Count < 100)
                {
                    return;
                }

                ArrayList expired = new ArrayList();
                IEnumerator e = sessionCache.Values.GetEnumerator();
                while (e.MoveNext())
                {
                    TlsSession session = (TlsSession)e.Current;
                    int idle = now - session.LastAccessTick;
                    // A session never resumed expires after 5 idle minutes; for example, one
                    // untouched for 6 minutes is dropped. A resumed session survives up to 30 idle
                    // minutes and at most 24 hours after creation.
                    if (session.ResumeCount == 0)
                    {
                        if (idle > 5 * 60 * 1000)
                        {
                            expired.Add(session.SessionKey);
                        }
                    }
                    else
                    {
                        if (idle > 30 * 60 * 1000)
                        {
                            expired.Add(session.SessionKey);
                        }
                        else
                        {
                            int age = now - session.CreatedTick;
                            if (age > 24 * 60 * 60 * 1000)
                            {
                                expired.Add(session.SessionKey);
                            }
                        }
                    }
                }

                // Keys are gathered first and removed afterwards because removing entries while
                // enumerating the Hashtable's values would invalidate the enumerator.
                string[] keys = (string[])expired.ToArray(typeof(string));
                for (int r = 0; r < keys.Length; r++)
                {
                    // Reserved placeholders carry a null SessionKey, so they land here as null and
                    // stay in the cache.
                    if (keys[r] != null)
                    {
                        sessionCache.Remove(keys[r]);
                    }
                }
            }
        }

        /// <summary>
        /// Encodes the id as Base64 without trailing '=' padding; a 32-byte id gives 44 characters
        /// with one '=', trimmed to 43. A null or empty id yields null.
        /// </summary>
        internal static string ToKey(byte[] id)
        {
            if (id != null && id.Length > 0)
            {
                return Convert.ToBase64String(id, 0, id.Length).TrimEnd(new char[] { '=' });
            }

            return null;
        }

        internal TlsCipherSuite AlternateCipherSuite
        {
            get
            {
                return alternateCipherSuite;
            }
        }

        internal int CreatedTick
        {
            get
            {
                return createdTick;
            }
        }

        internal string SessionKey
        {
            get
            {
                return sessionKey;
            }
        }

        internal int LastAccessTick
        {
            get
            {
                return lastAccessTick;
            }
        }

        internal byte[] MasterSecret
        {
            get
            {
                return masterSecret;
            }
        }

        internal int Version
        {
            get
            {
                return version;
            }
        }

        internal TlsCipherSuite CipherSuite
        {
            get
            {
                return cipherSuite;
            }
        }

        internal byte[] SessionId
        {
            get
            {
                return sessionId;
            }
        }

        /// <summary>
        /// This is the Hashtable's own SyncRoot, and it is the single lock shared by Add, Reserve,
        /// Contains and Purge.
        /// </summary>
        internal static Object SyncRoot
        {
            get
            {
                return sessionCache.SyncRoot;
            }
        }
        internal int ResumeCount
        {
            get
            {
                return resumeCount;
            }
        }

        private static Hashtable sessionCache = new Hashtable();
        /// <summary>
        /// Set once when the type initializes; Purge measures its 60-second startup grace from
        /// here.
        /// </summary>
        private static int startTick = Environment.TickCount;
    }
}
