/*
 * Limits read and write bandwidth on a SecureShellChannel by splitting transfers into blocks and
 * sleeping until each block's scheduled time. Setting InboundThroughput or OutboundThroughput
 * (kilobytes per second) picks a block size and a time budget per block. GetTime waits for the
 * schedule before each block, and SetTicks then moves the schedule later by the time the bytes
 * just moved are worth. Times are Environment.TickCount milliseconds multiplied by uint.MaxValue,
 * a fixed-point form that keeps fractions of a millisecond when a short block is charged. A
 * throughput of 0 or Int32.MaxValue turns throttling off, and calls go straight to the channel.
 */
namespace ComponentPro.Net
{
    using System;

    class ThrottledChannel
    {
        readonly SecureShellChannel client;
        const int readBufferSize = 64 * 1024;
        const int writeBufferSize = 64 * 1024;
        private enum Direction
        {
            Inbound,
            Outbound,
        };

        /// <summary>
        /// Smallest block the throttle uses, 512 bytes; readBufferSize and writeBufferSize, 64 KB,
        /// are the largest.
        /// </summary>
        private const int minPacketSize = 0x200;
        int inThroughput;
        int outThroughput;
        int inBlockSize;
        int outBlockSize;
        /// <summary>
        /// Scheduled time, in scaled milliseconds, before which the next block may not start; 0
        /// means no throttling.
        /// </summary>
        long inThrottleTime;
        long outThrottleTime;
        /// <summary>
        /// Scaled milliseconds that one full block is worth at the set throughput; 0 makes SetTicks
        /// do nothing.
        /// </summary>
        long inThrottleClock;
        long outThrottleClock;
        /// <summary>
        /// Set once Receive returns 0; every later DoRead then returns 0 without touching the
        /// channel.
        /// </summary>
        bool eof;


        public ThrottledChannel(SecureShellChannel client)
        {
            this.client = client;
        }

        /// <summary>
        /// Aims for about a quarter second of data per block, rounded up to a power-of-two multiple
        /// of minBlockSize and capped at maxBlockSize. Example: 100 KB/s is 102400 bytes/s, a
        /// quarter of that is 25600, and doubling from 512 first reaches 32768.
        /// </summary>
        private int GetOptimalBlockSize(long bytesPerSecond, int minBlockSize, int maxBlockSize)
        {
            if (bytesPerSecond > (long)int.MaxValue)
            {
                return maxBlockSize;
            }
            bytesPerSecond /= 4L;
            for (int size = minBlockSize; size < maxBlockSize; size *= 2)
            {
                if (size >= bytesPerSecond)
                {
                    return size;
                }
            }
            return maxBlockSize;
        }

        public int DoRead(byte[] buf, int offset, int length)
        {
            if (eof || length == 0)
            {
                return 0;
            }
            int res;
            if (inThroughput == 0)
            {
                res = client.Receive(buf, offset, length);
                if (res == 0)
                {
                    eof = true;
                }
                return res;
            }
            // The throttled path reads at most inBlockSize per pass, waiting for the schedule
            // first. It stops once the channel reports nothing available, so the call returns what
            // it already has rather than asking for more.
            int count = 0;
            while (length > 0)
            {
                long dwTime = GetTime(Direction.Inbound);
                int toRead = Math.Min(length, inBlockSize);
                res = client.Receive(buf, offset, toRead);
                offset += res;
                length -= res;
                count += res;
                if (res == 0)
                {
                    eof = true;
                    break;
                }
                SetTicks(Direction.Inbound, dwTime, res, inBlockSize);
                if (client.Available == 0)
                {
                    break;
                }
            }
            return count;
        }

        /// <summary>
        /// Charges the bytes just moved against the schedule: the per-block clock, scaled by
        /// dataLength/blockSize, is added to the stored time. Example at 100 KB/s: the clock is 320
        /// ms per 32768-byte block, so a 16384-byte read pushes the schedule 160 ms later.
        /// </summary>
        private void SetTicks(Direction direction, long oldClock, int dataLength, int blockSize)
        {
            long ticks;
            long clock;
            switch (direction)
            {
                case Direction.Inbound:
                    ticks = inThrottleTime;
                    clock = inThrottleClock;
                    break;
                case Direction.Outbound:
                    ticks = outThrottleTime;
                    clock = outThrottleClock;
                    break;
                default:
                    return;
            }
            if (clock == 0)
            {
                return;
            }
            clock = (clock * dataLength) / blockSize;
            ticks += clock;
            // If the schedule has fallen more than 500 ms behind the time this block started, it
            // restarts from that time, so idle time can't be saved up and spent as one large
            // burst.
            long toTicks = (oldClock - ticks) / uint.MaxValue;
            if (toTicks > 500L)
            {
                ticks = oldClock + clock; // Avoid 'bursty' writes
            }
            switch (direction)
            {
                case Direction.Inbound:
                    inThrottleTime = ticks;
                    break;
                case Direction.Outbound:
                    outThrottleTime = ticks;
                    break;
                default:
                    return;
            }
        }

        public int DoWrite(byte[] buf, int offset, int length)
        {
            if (length == 0)
            {
                return 0;
            }
            // Unthrottled writes go out in a single Send call, and its count is returned.
            if (outThroughput == 0)
            {
                return client.Send(buf, offset, length);
            }
            int count = 0;
            // The throttled path keeps sending outBlockSize pieces, each after its scheduled time,
            // until the whole length is sent.
            while (length > 0)
            {
                long dwTime = GetTime(Direction.Outbound);
                int toWrite = Math.Min(length, outBlockSize);
                toWrite = client.Send(buf, offset, toWrite);
                count += toWrite;
                offset += toWrite;
                length -= toWrite;
                SetTicks(Direction.Outbound, dwTime, toWrite, outBlockSize);
            }
            return count;
        }

        private void SetThroughput(int value, Direction direction)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
            }
            // 0 and Int32.MaxValue both mean no limit: throughput, schedule and clock are zeroed,
            // and the block size goes back to the 64 KB buffer size.
            switch (value)
            {
                case 0:
                case int.MaxValue:
                    {
                        switch (direction)
                        {
                            case Direction.Inbound:
                                inThroughput = 0;
                                inThrottleTime = 0;
                                inThrottleClock = 0;
                                inBlockSize = readBufferSize;
                                break;
                            case Direction.Outbound:
                                outThroughput = 0;
                                outThrottleTime = 0;
                                outThrottleClock = 0;
                                outBlockSize = writeBufferSize;
                                break;
                        }
                    }
                    break;
                default:
                    {
                        switch (direction)
                        {
                            case Direction.Inbound:
                                inThroughput = value;
                                // Example: 1 KB/s gives 1024 bytes/s, a block size of 512, and a
                                // clock of 1000*512*uint.MaxValue/1024, which is 500 ms per block
                                // in scaled units.
                                long bytesPerSecond = (long)(value * 1024);
                                inBlockSize = GetOptimalBlockSize(bytesPerSecond, minPacketSize, readBufferSize);
                                inThrottleClock = (1000 * inBlockSize * (long)uint.MaxValue) / bytesPerSecond;
                                // The schedule starts at the current time, so the first block does
                                // not wait.
                                inThrottleTime = Environment.TickCount * (long)uint.MaxValue;
                                break;
                            case Direction.Outbound:
                                outThroughput = value;
                                long bytesPerSecond2 = (long)(value * 1024);
                                outBlockSize = GetOptimalBlockSize(bytesPerSecond2, minPacketSize, writeBufferSize);
                                outThrottleClock = (1000 * outBlockSize * (long)uint.MaxValue) / bytesPerSecond2;
                                outThrottleTime = Environment.TickCount * (long)uint.MaxValue;
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Holds the caller until the scheduled time is reached, then returns the current scaled
        /// time; with no schedule it returns 0 at once. Each sleep is the remaining whole
        /// milliseconds minus one, at least 0, and the loop then rechecks, so it wakes at or before
        /// the deadline.
        /// </summary>
        private long GetTime(Direction direction)
        {
            long ticks;
            switch (direction)
            {
                case Direction.Inbound:
                    ticks = inThrottleTime;
                    break;
                case Direction.Outbound:
                    ticks = outThrottleTime;
                    break;
                default:
                    return 0;
            }
            if (ticks == 0)
            {
                return 0;
            }
            long dwTime;
            for (;;)
            {
                dwTime = Environment.TickCount * (long)uint.MaxValue;
                long dwSleepTime = ticks - dwTime;
                if (dwSleepTime <= 0)
                {
                    break;
                }
                int sleepTime = Math.Max((int)(dwSleepTime / uint.MaxValue) - 1, 0);
                System.Threading.Thread.Sleep(sleepTime);
            }
            return dwTime;
        }

        /// <summary>
        /// Gets the underlying channel.
        /// </summary>
        public SecureShellChannel Channel
        {
            get
            {
                return this.client;
            }
        }

        /// <summary>
        /// Controls the maximum inbound bandwidth in kbytes/second to be used by the Sftp component.
        /// Ignored when the value is 0 or Int32.MaxValue.
        /// </summary>
        public int InboundThroughput
        {
            get { return inThroughput; }
            set { SetThroughput(value, Direction.Inbound); }
        }

        /// <summary>
        /// Controls the maximum outbound bandwidth in kbytes/second to be used by the Sftp component.
        /// Ignored when the value is 0 or Int32.MaxValue.
        /// </summary>
        public int OutboundThroughput
        {
            get { return outThroughput; }
            set { SetThroughput(value, Direction.Outbound); }
        }

        public int c_PJE(byte[] buf, int offset, int length)
        {
            return DoRead(buf, offset, length);
        }

        public int c_WPD(byte[] buf, int offset, int length)
        {
            return DoWrite(buf, offset, length);
        }

        public SecureShellChannel c_UOA
        {
            get { return client; }
        }

        public int MaxReadSpeed
        {
            get { return InboundThroughput; }
            set { InboundThroughput = value; }
        }

        public int MaxWriteSpeed
        {
            get { return OutboundThroughput; }
            set { OutboundThroughput = value; }
        }

        /// <summary>
        /// Alias of InboundThroughput, so it holds a rate in kilobytes per second.
        /// </summary>
        public int linkMaxReadLength
        {
            get { return InboundThroughput; }
            set { InboundThroughput = value; }
        }

        /// <summary>
        /// Alias of OutboundThroughput, in kilobytes per second.
        /// </summary>
        public int linkMaxWriteLength
        {
            get { return OutboundThroughput; }
            set { OutboundThroughput = value; }
        }
    }
}
