using GALVATRA.ShotAnalyzer.BE.Events;
using GALVATRA.ShotAnalyzer.BLL.NamePipe;
using GALVATRA.ShotAnalyzer.BLL.Elridex;
using GALVATRA.ShotAnalyzer.Core;
using System.IO;
using System.Xml.Serialization;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
	/// <summary>
	/// Class PipeProvider.
	/// </summary>
	public class PipeProvider
	{
		/// <summary>
		/// Occurs when [on received].
		/// </summary>
		public event ElridexComMessageReceived OnReceived;

		/// <summary>
		/// The pipe client
		/// </summary>
		private readonly PipeClient pipeClient;
		/// <summary>
		/// The pipe server
		/// </summary>
		private readonly PipeServer pipeServer;
		/// <summary>
		/// The name of the pipe
		/// </summary>
		private const string PIPENAME = "galvatra-elridex-pipe";

		/// <summary>
		/// The serializer
		/// </summary>
		private XmlSerializer mySerializer = Serializer.CreateDefaultXmlSerializer(typeof(ElridexComMessage));

		/// <summary>
		/// Initializes a new instance of the <see cref="PipeProvider"/> class.
		/// </summary>
		public PipeProvider()
		{
			pipeClient = new PipeClient();
			pipeServer = new PipeServer();
			pipeServer.OnPipeMessageReceived += PipeServer_OnPipeMessageReceived;
		}

		/// <summary>
		/// Sends the specified elridex common message.
		/// </summary>
		/// <param name="elridexComMessage">The elridex common message.</param>
		public void Send(ElridexComMessage elridexComMessage)
		{
			using (MemoryStream msg = new MemoryStream())
			{
				mySerializer.Serialize(msg, elridexComMessage);
				// ToArray returns only the serialized data, without unused buffer bytes.
				byte[] result = msg.ToArray();
				// The same pipe name is used for sending and listening, so the other process must
				// listen on it and reply on it too.
				pipeClient.Send(result, PIPENAME, 1000);
			}
		}

		/// <summary>
		/// Starts the listening.
		/// </summary>
		public void StartListening()
		{
			pipeServer.Listen(PIPENAME);
		}

		/// <summary>
		/// Stops the listening.
		/// </summary>
		public void StopListening()
		{
			pipeServer.Stop();
		}

		/// <summary>
		/// Handles the OnPipeMessageReceived event of the PipeServer control.
		/// </summary>
		/// <param name="pipeMessage">The pipe message.</param>
		private void PipeServer_OnPipeMessageReceived(byte[] pipeMessage)
		{
			if (pipeMessage == null || pipeMessage.Length == 0)
			{
				return;
			}
			using (MemoryStream msg = new MemoryStream(pipeMessage))
			{
				// The stream was already built over pipeMessage, so this writes the same bytes
				// over themselves; the Seek then resets the position for reading.
				msg.Write(pipeMessage, 0, pipeMessage.Length);
				msg.Seek(0, SeekOrigin.Begin);
				// A payload that is not a valid ElridexComMessage throws here, in the pipe server's
				// callback.
				ElridexComMessage elridexComMessage = (ElridexComMessage)mySerializer.Deserialize(msg);
				if (OnReceived != null)
				{
					OnReceived(this, elridexComMessage);
				}
			}
		}
	}
}
