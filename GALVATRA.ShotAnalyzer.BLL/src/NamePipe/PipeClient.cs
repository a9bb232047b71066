using System.IO.Pipes;

namespace GALVATRA.ShotAnalyzer.BLL.NamePipe
{
    /// <summary>
    /// Schickt eine Nachricht an einen PipeServer: verbinden, schreiben, schließen.
    /// </summary>
    public class PipeClient
    {
        /// <summary>
        /// Wirft eine TimeoutException, wenn innerhalb von timeOut ms kein Server lauscht.
        /// </summary>
        public void Send(byte[] message, string pipeName, int timeOut)
        {
            using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
            {
                pipe.Connect(timeOut);
                pipe.Write(message, 0, message.Length);
                pipe.Flush();
            }
        }
    }
}
