/*
 * Encrypts one outgoing record in place. c_F2A appends c_TMB's result over header plus plaintext,
 * pads for block ciphers in the protocol's format, and encrypts everything after the 5-byte
 * header. It then rewrites header bytes 3 and 4 with the new body length. The buffer needs room
 * for the MAC, the padding and, from TLS11, one extra leading block.
 */
using System;
using System.Security.Cryptography;

namespace ComponentPro.Net
{
    internal class c_QLE : c_NLE
    {
        #region Fields

        int blockSize;
        bool isBlockCipher;
        ICryptoTransform transform;

        #endregion Fields

        #region Object lifecycle

        public c_QLE( c_KMB securityParameters, ICryptoTransform cryptoTransform, bool blockCipher,
                      TlsSslProtocol protocol )
            : base( securityParameters, protocol )
        {
            transform = cryptoTransform;
            isBlockCipher = blockCipher;
            blockSize = transform.InputBlockSize;
        }

        #endregion Object lifecycle

        #region NET Framework methods

        public override void c_NE()
        {
            transform.Dispose();
            base.c_NE();
        }

        #endregion NET Framework methods

        #region Other methods/functions

        public override int c_F2A( byte[] buffer, int dataLength )
        {
            byte[] result = c_TMB( buffer, 0, dataLength );

            int paddingLength, length;

            if ( isBlockCipher )
            {
                // Pads so that plaintext, MAC and one length byte fill whole blocks; for example,
                // 24 plaintext bytes with a 20-byte MAC and 16-byte blocks give (16 - 45 % 16) %
                // 16 = 3, so length = 29 + 20 + 1 + 3 = 53.
                paddingLength = ( blockSize - ( dataLength - 5 + result.Length + 1 ) % blockSize ) % blockSize;
                length = dataLength + result.Length + 1 + paddingLength;

                Array.Copy( result, 0, buffer, dataLength, result.Length );

                // SSL30 leaves the padding bytes to c_NTC.c_STC and sets only the final length
                // byte; TLS10 repeats the length value in every padding byte.
                switch ( c_AB )
                {
                    case TlsSslProtocol.SSL30:
                        c_NTC.c_STC( buffer, dataLength + result.Length, paddingLength );
                        buffer[dataLength + result.Length + paddingLength] = (byte) paddingLength;
                        break;
                    case TlsSslProtocol.TLS10:
                        FillPadding( buffer, result, dataLength, paddingLength );
                        break;
                    case TlsSslProtocol.TLS11:
                    case TlsSslProtocol.TLS12:
                        // Shifts plaintext and MAC right by one block to open a slot at offset 5,
                        // which c_STC then writes; both lengths grow by blockSize.
                        Array.Copy( buffer, 5, buffer, 5 + blockSize, dataLength - 5 + result.Length );
                        dataLength += blockSize;
                        length += blockSize;

                        c_NTC.c_STC( buffer, 5, blockSize );
                        FillPadding( buffer, result, dataLength, paddingLength );
                        break;
                }

                transform.TransformBlock( buffer, 5, length - 5, buffer, 5 );
            }
            else
            {
                // Stream path: plaintext and MAC pass through the same transform one after the
                // other, and the MAC's output lands right after the plaintext.
                length = dataLength + result.Length;
                transform.TransformBlock( buffer, 5, dataLength - 5, buffer, 5 );
                transform.TransformBlock( result, 0, result.Length, buffer, dataLength );
            }

            // Written after the MAC was computed, so the MAC covered the header exactly as the
            // caller supplied it.
            buffer[3] = (byte) ( ( length - 5 ) >> 8 );
            buffer[4] = (byte) ( length - 5 & 0xFF );

            c_OLE();
            return length;
        }

        void FillPadding( byte[] buffer, byte[] mac, int dataLength, int paddingLength )
        {
            // Writes paddingLength + 1 bytes, the last of which is the length byte itself.
            for ( int i = 0; i <= paddingLength; i++ )
            {
                buffer[dataLength + mac.Length + i] = (byte) paddingLength;
            }
        }

        #endregion Other methods/functions

        #region Properties

        public override ICryptoTransform c_GUD
        {
            get
            {
                return transform;
            }
        }

        public override bool c_WAE
        {
            get
            {
                return !isBlockCipher;
            }
        }

        #endregion Properties
    }
}
