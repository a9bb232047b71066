using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace GALVATRA.ShotAnalyzer.BLL.NamePipe
{
    /// <summary>
    /// Wartet auf einer benannten Pipe auf Clients. Jede Verbindung liefert eine Nachricht: alle
    /// Bytes bis der Client die Pipe schließt.
    /// </summary>
    public class PipeServer
    {
        public event DelegateMessage OnPipeMessageReceived;

        private NamedPipeServerStream mPipe;
        private Thread mListenThread;
        private volatile bool mStop;

        public void Listen(string pipeName)
        {
            Stop();
            mStop = false;
            mListenThread = new Thread(() => DoListen(pipeName)) { IsBackground = true };
            mListenThread.Start();
        }

        public void Stop()
        {
            mStop = true;
            var pipe = mPipe;
            if (pipe != null)
            {
                try
                {
                    pipe.Dispose();
                }
                catch (Exception) { }
            }
            mListenThread = null;
        }

        private void DoListen(string pipeName)
        {
            while (!mStop)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte))
                    {
                        mPipe = pipe;
                        pipe.WaitForConnection();

                        using (var data = new MemoryStream())
                        {
                            pipe.CopyTo(data);
                            OnPipeMessageReceived?.Invoke(data.ToArray());
                        }
                    }
                }
                catch (Exception)
                {
                    // Stop schließt die Pipe während WaitForConnection; sonst nächste Verbindung.
                }
                finally
                {
                    mPipe = null;
                }
            }
        }
    }
}
