using System;
using ComponentPro.IO;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace ComponentPro.Net
{
    /// <summary>
    /// Provides a <see cref="Stream"/> for a remote file, supporting read and write operations.
    /// </summary>
    internal class SftpStream: c_YQB
    {
	    /// <summary> The reference to the SFTP session.</summary>
	    private readonly c_V1W _sftp;
	    
        /// <summary>The file handle.</summary>
	    private SftpHandle _handle;
	    
	    /// <summary>The stream mode.</summary>
	    private c_WWW _mode;
	    
	    /// <summary>The stream position.</summary>
	    private long _position;
	    
	    /// <summary>
	    /// Initializes a new instance of the <see cref="SftpStream"/> class.
        /// </summary>
        /// <param name="sftp">An SFTP client instance to use.</param>
	    /// <param name="handle">The file handle.</param>
	    /// <param name="mode">Mode.</param>
	    internal SftpStream(c_V1W sftp, SftpHandle handle, c_WWW mode)
	    {
		    if (sftp == null)
		    {
                throw new ArgumentNullException("sftp");
		    }
            if (handle == null)
            {
                throw new ArgumentNullException("handle");
            }

		    _sftp = sftp;
		    _handle = handle;
		    _mode = mode;
	    }

        private void CheckOpen()
        {
            if (_handle == null)
            {
                // A null handle means the stream has been closed.
                throw new ObjectDisposedException("SftpStream");
            }
        }

        /// <summary>When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.</summary>
	    public override void Flush()
	    {
		    CheckOpen();
	    }
    	
	    /// <summary>Closes the remote file handle.</summary>
	    protected override void c_PSB()
	    {
		    // The base close runs first. The handle is then closed on the server only once.
		    base.c_PSB();
		    if (_handle != null)
		    {
			    _sftp.c_WHB(_handle, true, null);

			    // Prevent the handle from being closed a second time.
			    _handle = null;
		    }
	    }

	    /// <summary>When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.</summary>
	    /// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.</returns>
        /// <param name="buffer">A byte array. When this method returns, the buffer contains the specified byte array with the values between <paramref name="offset"/> and (<paramref name="offset"/> + <paramref name="count"/> - 1) replaced by the bytes read from the current source.</param>
        /// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin storing the data read from the current stream.</param>
        /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
	    public override int Read(byte[] buffer, int offset, int count)
	    {
		    CheckOpen();
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer",  "Buffer cannot be null.");
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", offset, "Argument is out of range of valid values.");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");
            }
            if ((buffer.Length - offset) < count)
            {
                throw new ArgumentException("Invalid offset.");
            }
            if ((_mode & c_WWW.c_HTC) == 0)
            {
                throw new InvalidOperationException("Stream is not readable.");
            }

		    // Each read request asks for at most 64 KB. A 150000-byte read makes requests of
		    // 65536, 65536 and 18928.
		    const int chunk = 65536;
		    
		    int originalOffset = offset;
		    
		    // Requests are sent in chunks of at most 64 KB.
		    while (count > 0)
		    {
			    int size = Math.Min(count, chunk);
			    // The server may return fewer bytes than requested, so the loop advances by the
			    // length actually received.
			    byte[] data = _sftp.c_HTC(_handle, _position, size, null);
			    
			    // Stop at the end of the file.
			    if ( data == null || (data.Length == 0 && offset > originalOffset) )
			    {
				    break;
			    }
			    
			    data.CopyTo(buffer, offset);
			    
			    _position += data.Length;
			    offset += data.Length;
			    count -= data.Length;
		    }
		    
		    return (offset - originalOffset);
	    }
    	    
	    /// <summary>When overridden in a derived class, sets the position within the current stream.</summary>
	    /// <returns>The new position within the current stream.</returns>
	    /// <param name="offset">A byte offset relative to the <paramref name="origin"/> parameter.</param>
	    /// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin"/> indicating the reference point used to obtain the new position.</param>
	    public override long Seek(long offset, SeekOrigin origin)
	    {
		    CheckOpen();

            // In append mode, seeking is refused because writes always go at the end.
            if ((_mode & c_WWW.c_LAH) != 0)
            {
                throw new InvalidOperationException("Stream is not seekable.");
            }

            long position;

		    switch (origin)
		    {
                case SeekOrigin.Begin:
                    position = offset;
                    break;
                case SeekOrigin.Current:
                    position = _position + offset;
                    break;
                case SeekOrigin.End:
                    // Length asks the server for the current size on each call.
                    position = Length + offset;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("origin", origin, "Argument is out of range of valid values.");
		    }

		    if (position < 0)
		    {
                throw new IOException("An attempt was made to move the position before the beginning of the stream.");
		    }

		    _position = position;

		    return _position;
	    }

        /// <summary>When overridden in a derived class, sets the length of the current stream.</summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
	    public override void SetLength(long value)
	    {
		    CheckOpen();
            
            if ((_mode & c_WWW.c_LAH) != 0)
            {
                throw new InvalidOperationException("Stream is not seekable.");
            }

            if ((_mode & c_WWW.c_CHA) == 0)
            {
                throw new InvalidOperationException("Stream is not writable.");
            }
		    
		    SftpFileAttributes attrs = new SftpFileAttributes();
		    // Only the size flag is set, so only the size is sent to the server.
		    attrs.Size = (long) value;

		    _sftp.c_Q5W(_handle, attrs, null);
	    }

        /// <summary>Moves to the end of the file and switches to append mode.</summary>
        internal void c_R2W()
        {
            // The current size is read from the server, and writing starts there.
            _position = _sftp.c_R5W(_handle, c_JVW.c_KVW, true, null).Length;
            _mode |= c_WWW.c_LAH;
        }

	    // Writers
	    
	    /// <summary>When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.</summary>
        /// <param name="buffer">An array of bytes. This method copies <paramref name="count"/> bytes from <paramref name="buffer"/> to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="buffer"/> is null.</exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// <paramref name="offset"/> or <paramref name="count"/> is negative.</exception>
        /// <exception cref="T:System.ArgumentException">
        /// <paramref name="offset"/> plus <paramref name="count"/> is greater than the buffer length.</exception>
        /// <exception cref="T:System.ObjectDisposedException">The <see cref="T:System.IO.Stream"/> is closed.</exception>
	    public override void Write(byte[] buffer, int offset, int count)
	    {
		    CheckOpen();
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer", "Buffer cannot be null.");
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", offset, "Argument is out of range of valid values.");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");
            }
            if ((buffer.Length - offset) < count)
            {
                throw new ArgumentException("Invalid offset.");
            }
            if ((_mode & c_WWW.c_CHA) == 0)
            {
                throw new InvalidOperationException("Stream is not writable.");
            }

            const int chunk = 65536;

            while (count > 0)
            {
                int size = Math.Min(count, chunk);
                // Each write sends at most 64 KB per request at the current position. The whole
                // count is treated as written.
                _sftp.c_CHA(_handle, _position, buffer, offset, size, null);
                _position += size;
                offset += size;
                count -= size;
            }
	    }
	    
	    /// <summary>When overridden in a derived class, gets a value indicating whether the current stream supports reading.</summary>
	    /// <value></value>
	    /// <returns>true if the stream supports reading; otherwise, false.</returns>
	    public override bool CanRead
	    {
		    get
		    {
			    CheckOpen();
                return (_mode & c_WWW.c_HTC) != 0;
	    
		    }
	    }
    	
	    /// <summary>When overridden in a derived class, gets a value indicating whether the current stream supports seeking.</summary>
	    /// <value></value>
	    /// <returns>true if the stream supports seeking; otherwise, false.</returns>
	    public override bool CanSeek
	    {
		    get
		    {
			    CheckOpen();
                // A stream in append mode reports that it cannot seek.
                return (_mode & c_WWW.c_LAH) == 0 ;
		    }
	    }
    	
	    /// <summary>When overridden in a derived class, gets a value indicating whether the current stream supports writing.</summary>
	    /// <value></value>
	    /// <returns>true if the stream supports writing; otherwise, false.</returns>
	    public override bool CanWrite
	    {
		    get
		    {
			    CheckOpen();
                return (_mode & c_WWW.c_CHA) != 0;
		    }
	    }

        /// <summary>When overridden in a derived class, gets the length in bytes of the stream</summary>
        public override long Length
        {
            get
            {
                CheckOpen();

                if ((_mode & c_WWW.c_LAH) != 0)
                {
                    throw new InvalidOperationException("Stream is not seekable.");
                }

                // The size comes from a server request on each call; it is not cached.
                return _sftp.c_R5W(_handle, c_JVW.c_KVW, true, null).Length;
            }
        }
    	
	    /// <summary>When overridden in a derived class, gets or sets the position within the current stream.</summary>
	    /// <value></value>
	    public override long Position
	    {
		    get
		    {
			    CheckOpen();

		        if ((_mode & c_WWW.c_LAH) != 0)
		        {
		            throw new InvalidOperationException("Stream is not seekable.");
		        }

                return _position;
		    }
		    set
		    {
			    CheckOpen();
			    // The value is passed to Seek as an absolute offset from the start.
			    Seek(value, SeekOrigin.Begin);
		    }
	    }
    }
}
