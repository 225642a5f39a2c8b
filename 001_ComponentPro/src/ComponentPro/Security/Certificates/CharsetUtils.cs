/*
 * Maps charset names and code pages to Encoding objects. When Defines.UseEightBitEncodings is set,
 * names and code pages in a fixed single-byte table get cached EightBitEncoding instances;
 * anything else falls back to the framework. Both GetEncoding overloads search the two parallel
 * tables, build an instance on first use under syncRoot and reuse it afterwards. The class also
 * supplies lazily created eight-bit, ASCII and default encodings, plus a filtered list of
 * installed encoding names.
 */
namespace ComponentPro.Security.Certificates
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Security.Cryptography;

	/// <summary>
	/// Contains the commonly used character sets.
	/// </summary>
	internal class CharsetUtils
	{
		#region Fields

		/// <summary>
		/// Position i here pairs with position i in codePages and in the encodings cache, so both
		/// arrays must keep the same order and the same length (22 entries each).
		/// </summary>
		private static readonly string[] charsetNames = {
			"windows-1250", 
			"windows-1251", 
			"windows-1252",
			"windows-1253", 
			"windows-1254", 
			"windows-1255",
			"windows-1256", 
			"windows-1257", 
			"windows-1258", 
			"iso-8859-1",
			"iso-8859-2", 
			"iso-8859-3", 
			"iso-8859-4", 
			"iso-8859-5",
			"iso-8859-6", 
			"iso-8859-7", 
			"iso-8859-8", 
			"iso-8859-9",
			"iso-8859-11", 
			"iso-8859-13", 
			"iso-8859-15", 
			"IBM437",
		};

		private static readonly int[] codePages = {
			1250,
			1251,
			1252,
			1253,
			1254,
			1255,
			1256,
			1257,
			1258,
		    28591,
		    28592,
		    28593,
		    28594,
		    28595,
		    28596,
		    28597,
		    28598,
		    28599,
		    874,
		    28603,
		    28605,
            437
		};

		/// <summary>
		/// Both GetEncoding overloads fill this cache on demand. Slot i holds the instance for
		/// charsetNames[i], and the cache is read and written only inside lock(syncRoot).
		/// </summary>
		private static Encoding[] encodings;
		
		private static Encoding eightBitEncoding;

		private static Encoding asciiEncoding;

		private static Encoding defaultEncoding;

		#endregion

		/// <summary>
		/// Gets the specified character set. The specified name is case
		/// insensitive.
		/// </summary>
		/// <param name="name">The name of the encoding to retrieve.</param>
		/// <returns>An encoding that corresponds to the given name.</returns>
		public static Encoding GetEncoding(string name)
		{
			// Example: "ISO-8859-2" matches index 10 case-insensitively, so the first call builds
			// an EightBitEncoding for code page 28592 and later calls return that same object.
			if(Defines.UseEightBitEncodings)
            {
                for(int i = 0; i < charsetNames.Length; i++)
                {
                    if(string.Compare(name, charsetNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        lock(syncRoot)
                        {
                            if(encodings == null)
                                encodings = new Encoding[charsetNames.Length];

                            Encoding result = encodings[i];

                            if(result == null)
                            {
                                // Replaces the caller's spelling with the table's, so the cached
                                // instance carries the table name whatever case was asked for.
                                name = charsetNames[i];
                                int codepage = codePages[i];
                                result = new EightBitEncoding(i, name, codepage);
                                encodings[i] = result;   
                            }

                            return result;
                        }
                    }
                }
            }

            // Reached when the eight-bit tables are off or the name is not in them. Any other name
            // goes to Encoding.GetEncoding, which throws for unknown names.
            if(string.Compare(name, "eightbit", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return EightBit;
            }

			return Encoding.GetEncoding(name);
		}

		public static Encoding GetEncoding(int codepage)
        {
            if (Defines.UseEightBitEncodings)
            {
                // Same lookup by number: 874 matches index 18 and yields the "iso-8859-11" entry,
                // while an unlisted code page goes to the framework.
                for (int i = 0; i < codePages.Length; i++)
                {
                    if (codePages[i] == codepage)
                    {
                        lock (syncRoot)
                        {
                            if (encodings == null)
                                encodings = new Encoding[codePages.Length];

                            Encoding result = encodings[i];

                            if (result == null)
                            {
                                string charset = charsetNames[i];
                                codepage = codePages[i];
                                result = new EightBitEncoding(i, charset, codepage);
                                encodings[i] = result;
                            }

                            return result;
                        }
                    }
                }
            }

			return Encoding.GetEncoding(codepage);
		}

		internal static Encoding EightBit
		{
			get
            {
                // Created on first read and reused afterwards.
                if (eightBitEncoding == null)
                    eightBitEncoding = new ByteCharEncoding("eightbit", 0xff);

				return eightBitEncoding;
            }
		}

		/// <summary>
		/// Gets or sets the default encoding.
		/// </summary>
		public static Encoding DefaultEncoding
		{
			get
            {
                if (defaultEncoding == null)
                    defaultEncoding = Encoding.Default;

                // When the system default is UTF-8, it is swapped for a UTF8Encoding that emits no
                // byte-order mark. A value set through the setter gets the same check on each
                // read.
                if (string.Equals(defaultEncoding.WebName, "utf-8", StringComparison.OrdinalIgnoreCase))
                    defaultEncoding = new UTF8Encoding(false);

                return defaultEncoding;
                    
			}

			set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                defaultEncoding = value;
            }
		}

		private static readonly object syncRoot = new object();

		public static Encoding Ascii
		{
			get
			{
				if (asciiEncoding == null)
					asciiEncoding = Encoding.ASCII;

				return asciiEncoding;
			}
		}

		public static string[] GetEncodingNames()
        {
            List<string> result = new List<string>();

            foreach(EncodingInfo info in Encoding.GetEncodings())
            {
                string encodingName = info.Name;
                // Lower-casing is only for matching the three excluded names; the original Name is
                // what gets added.
                encodingName = encodingName.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                if (Defines.UseEightBitEncodings)
                {
                    switch (encodingName)
                    {
                        case "utf-32be":
                        case "ks_c_5601-1987":
                        case "csiso2022jp":
                            continue;
                    }
                }
                result.Add(info.Name);
            }

            return result.ToArray();
        }
	}
}
