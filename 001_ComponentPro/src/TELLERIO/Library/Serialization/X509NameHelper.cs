using System;
using System.Text;
using TELLERIO.Library.Asn1;

namespace TELLERIO.Library.Serialization
{
    internal class X509NameHelper
    {
        private const string c_AttributesSeparator = ", ";
        private const string c_EqualitySign = "=";

        private const string c_OidPrefix = "OID.";

        private const string c_FormattedDnSeparator = " + ";

        /// <summary>
        /// Format according to RFC 2253
        /// </summary>
        private static void DecodeAttributeValueAsQuotedHexadecimalString(AttributeTypeAndValue dnAttValAsn1Pair, StringBuilder sb)
        {
            sb.Append('#');
            // BitConverter gives uppercase hex pairs joined by dashes, and dropping the dashes
            // leaves plain hex, so bytes 0x0C 0x02 become "#0C02".
            sb.Append(BitConverter.ToString(dnAttValAsn1Pair.Buffer).Replace("-", string.Empty));
        }

        private static string AttributeAsString(string value)
        {
            var mustQuoteForEscaping = false;
            for (var i = 0; i < value.Length; i++)
            {
                switch (value[i])
                {
                    case '"':
                    case ',':
                    case '\\':
                        mustQuoteForEscaping = true;
                        break;
                }
            }

            // The whole value is wrapped in quotes when it holds a quote, comma or backslash, so
            // a,b becomes "a,b". Other characters such as '+' or '=' never cause quoting.
            return mustQuoteForEscaping ? ("\"" + value.Replace("\"", "\"\"") + "\"") : value;
        }

        /// <summary>
        /// No formatting, according to some .Net approach
        /// </summary>
        private static string RdnToStringInDirectoryServerFormat(AttributeTypeAndValue dnAttValAsn1Pair)
        {
            var rdn = new StringBuilder();

            var attType = AttributeTypeName.FromOid(dnAttValAsn1Pair.Type.Value);
            rdn.Append(attType.AttributeName);
            rdn.Append(c_EqualitySign);

            // Special check - attribute types without a standard long ASN1 name are encoded as hexadecimal string
            if (attType.AttributeName.IndexOf(c_OidPrefix, System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                DecodeAttributeValueAsQuotedHexadecimalString(dnAttValAsn1Pair, rdn);
                return rdn.ToString();
            }

            // Decide, which encoder to use
            var attAsn1Value = AsnTagConverter.Tag(dnAttValAsn1Pair.Buffer);

            // Encode, according not to RFC 2253 but according to .Net approach
            var encValString = attAsn1Value.AsString;
            if (encValString == null)
            {
                // RFC 2253 - encode as string of hexadecimal digits
                DecodeAttributeValueAsQuotedHexadecimalString(dnAttValAsn1Pair, rdn);
                return rdn.ToString();
            }

            // Ordinal strings - quoted only when they contain special characters
            rdn.Append(AttributeAsString(encValString));
            return rdn.ToString();
        }

        private static string RdnToString(RelativeDistinguishedName rdn)
        {
            // An RDN with no attribute is rejected instead of producing an empty component.
            if (rdn.Count == 0)
            {
                throw new X500FormatException("Distinguished name in binary format is not correct. Missing 'Attribute Type and Value' part in Relative Distinguished Name.");
            }

            // The values of a multi-valued RDN are joined with " + ", as in "CN=a + UID=b".
            var sep = c_FormattedDnSeparator;
            var sb = new StringBuilder();
            var firstValJustAdded = true;
            for (var i = 0; i < rdn.Count; i++)
            {
                // Separator must be used for every element except the first one
                if (firstValJustAdded) firstValJustAdded = false;
                else sb.Append(sep);

                sb.Append(RdnToStringInDirectoryServerFormat(rdn[i]));
            }

            return sb.ToString();
        }

        public static string AsString(byte[] issuerRaw)
        {
            // Null or empty input gives an empty string and nothing is decoded.
            if (issuerRaw == null || issuerRaw.Length == 0)
            {
                return string.Empty;
            }

            // Asn1 decoding
            var seq = new DistinguishedName();
            Asn1Utils.c_LEA(seq, issuerRaw);

            // Encode to string
            var sb = new StringBuilder();
            var firstValJustAdded = true;
            // RDNs are written last to first because the string form reverses the encoded sequence
            // order. A sequence C, O, CN becomes "CN=..., O=..., C=...".
            for (var i = seq.Count - 1; i >= 0; i--)
            {
                // Separator must be used for every element except the first one
                if (firstValJustAdded) firstValJustAdded = false;
                else sb.Append(c_AttributesSeparator);

                sb.Append(RdnToString(seq[i]));
            }
            return sb.ToString();
        }
    }
}
