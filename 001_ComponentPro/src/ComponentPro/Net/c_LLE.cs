/*
 * Decrypts one received record in place and checks its padding and MAC, for a block or a stream
 * transform. c_F2A decrypts everything after the 5-byte header. For block ciphers it strips the
 * padding and, from TLS11 on, the leading IV block. It then writes the plaintext length into
 * header bytes 3 and 4 and compares c_TMB's result over header plus plaintext with the MAC that
 * follows. A mismatch throws BadRecordMac; otherwise it returns the header plus plaintext length.
 */
using System;
using System.Security.Cryptography;

namespace ComponentPro.Net
{
    internal class c_LLE : c_NLE
    {
        #region Fields

        int blockSize;
        bool isBlockCipher;
        ICryptoTransform transform;
        int macSize;

        #endregion Fields

        #region Object lifecycle

        public c_LLE( c_KMB securityParameters, ICryptoTransform cryptoTransform, bool blockCipher,
                      TlsSslProtocol protocol )
            : base( securityParameters, protocol )
        {
            transform = cryptoTransform;
            // c_GLB is divided by 8, so it is a bit count; for example, 160 gives a 20-byte MAC.
            macSize = securityParameters.c_GLB / 8;
            blockSize = transform.InputBlockSize;

            isBlockCipher = blockCipher;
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

        public override int c_F2A( byte[] buffer, int length )
        {
            try
            {
                transform.TransformBlock( buffer, 5, length - 5, buffer, 5 );
            }
            catch ( Exception exc )
            {
                throw new TlsException( AlertDescription.DecryptionFailed, exc );
            }

            // Example with TLS10, 16-byte blocks and a 20-byte MAC: length 53 with last byte 3
            // gives n = 33, then 33 - 4 = 29, so there are 24 plaintext bytes, the MAC is at
            // 29..48 and the padding at 49..52.
            int n = length - macSize;
            bool dataOk = false;
            if ( isBlockCipher )
            {
                int ivSize = (int) c_AB >= (int) TlsSslProtocol.TLS11 ? blockSize : 0;
                if ( n - 1 - ivSize < 5 )
                {
                    throw new TlsException( AlertDescription.BadRecordMac );
                }

                // The last byte is the padding count, not counting itself; a count that would push
                // n into the header is zeroed and the record flagged, so the MAC check still runs.
                int paddingValue = buffer[length - 1];
                if ( n - ( paddingValue + 1 ) - ivSize < 5 )
                {
                    // Continue as if no padding were present so that the MAC is
                    // always computed; the record is rejected afterwards.
                    dataOk = true;
                    paddingValue = 0;
                }
                n -= paddingValue + 1;
                if ( (int) c_AB >= (int) TlsSslProtocol.TLS10 )
                {
                    for ( int i = n + macSize; i < length; i++ )
                    {
                        if ( buffer[i] != paddingValue )
                        {
                            dataOk = true;
                        }
                    }
                }

                if ( (int) c_AB >= (int) TlsSslProtocol.TLS11 )
                {
                    n -= blockSize;
                    if ( n < 5 )
                    {
                        throw new TlsException( AlertDescription.BadRecordMac );
                    }
                    // Moves plaintext and MAC left over the IV so that header and plaintext are
                    // contiguous for the MAC input and the caller.
                    Array.Copy( buffer, 5 + blockSize, buffer, 5, n - 5 + macSize );
                }
            }
            // The header must carry the plaintext length before c_TMB runs, because bytes 0..4 are
            // part of its input.
            buffer[3] = (byte) ( ( n - 5 ) >> 8 );
            buffer[4] = (byte) ( n - 5 & 0xFF );

            byte[] result = c_TMB( buffer, 0, n );
            for ( int i = 0; i < macSize; i++ )
            {
                if ( buffer[n + i] != result[i] )
                {
                    dataOk = true;
                }
            }

            // A true dataOk marks a padding or MAC failure; both raise the same BadRecordMac
            // alert.
            if ( dataOk )
            {
                throw new TlsException( AlertDescription.BadRecordMac );
            }

            c_OLE();
            return n;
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
