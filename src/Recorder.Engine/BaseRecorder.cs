/*
 * Producers hand arrays of 16-bit samples to AddPcmData, which queues them and signals an event; a
 * background thread started by Start wakes on that signal or every 500 ms, drains the queue, turns
 * each array into little-endian bytes and passes them to the subclass's EncodeData. Stop clears
 * the running flag, signals the event and joins the thread, which keeps looping until the queue is
 * empty, so data queued before Stop is still encoded. Exceptions during a pass are logged as
 * warnings and the loop carries on.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace RecorderEngine
{
    /// <summary>
    /// Presents the <see cref="BaseRecorder"/> that uses background processing to convert incoming PCM data
    /// into encoded audio file.
    /// </summary>
    public abstract class BaseRecorder : IDisposable
    {
        protected ConcurrentQueue<short[]> pcmData = new ConcurrentQueue<short[]>();
        /// <summary>
        /// An AutoResetEvent lets one Set wake the thread once, so several adds between waits
        /// collapse into a single wake; this is why the consumer empties the whole queue each time
        /// it wakes.
        /// </summary>
        protected AutoResetEvent dataReady = new AutoResetEvent(false);
        protected readonly string filename;

        private bool running = false;
        private Thread convertThread = null;

        /// <summary>
        /// File length in kilobytes
        /// </summary>
        public abstract int Length { get; }

        public BaseRecorder(string filename)
        {
            this.filename = filename;
        }

        public void AddPcmData(short [] data)
        {
            pcmData.Enqueue(data);
            dataReady.Set();
        }

        private static byte[] GetBytesFromShort(short[] data)
        {
            var result = new byte[data.Length * 2];
            int index = 0;
            foreach(var w in data)
            {
                // Writes the low byte first, then the high byte: e.g. 0x1234 becomes 0x34, 0x12,
                // which is the little-endian 16-bit layout.
                result[index++] = (byte)w;
                result[index++] = (byte)((w >> 8) & 0xff);
            }
            return result;
        }

        protected abstract void EncodeData(byte[] pcmdata);

        public virtual void Start()
        {
            if (running)
                return;

            running = true;
            convertThread = new Thread(EncoderThread);
            convertThread.IsBackground = true;
            convertThread.Start();
        }

        public virtual void Stop()
        {
            running = false;
            dataReady.Set();
            // wait for thread to stop
            convertThread.Join();
        }

        private void EncoderThread()
        {
            while (running || !pcmData.IsEmpty)
            {
                try
                {
                    dataReady.WaitOne(500);
                    while (pcmData.TryDequeue(out short[] data))
                    {
                        // convert to byte array
                        var bytedata = GetBytesFromShort(data);
                        EncodeData(bytedata);
                    }
                }
                catch (Exception ex)
                {
                    Maintenance.LogManager.Instance.LogMessage("Warning", ex.Message);
                }
            }
        }

        public virtual void Dispose()
        {
            dataReady.Dispose();
        }
    }
}
