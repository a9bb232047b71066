using GALVATRA.ShotAnalyzer.BE;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace GALVATRA.ShotAnalyzer.BLL.Provider
{
	/// <summary>
	/// Class LoggerProvider.
	/// Implements the <see cref="System.IDisposable" />
	/// </summary>
	/// <seealso cref="System.IDisposable" />
	public class LoggerProvider : IDisposable
	{
		/// <summary>
		/// The queue
		/// </summary>
		private readonly ConcurrentQueue<LogItem> queue = new ConcurrentQueue<LogItem>();
		/// <summary>
		/// The worker thread
		/// </summary>
		private Task workerThread;
		/// <summary>
		/// The cancellation token source
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;

		/// <summary>
		/// Logs the specified text.
		/// </summary>
		/// <param name="txt">The text.</param>
		public void Log(string txt)
		{
			// The first Log call starts the writer task lazily, so nothing runs until something is
			// logged.
			StartThread();
			queue.Enqueue(new LogItem() { Text = txt });
		}

		/// <summary>
		/// Logs the specified ex.
		/// </summary>
		/// <param name="ex">The ex.</param>
		public void Log(Exception ex)
		{
			StartThread();
			queue.Enqueue(new LogItem() { Text = ex.ToString() });
		}

		/// <summary>
		/// Cleans up.
		/// </summary>
		public void CleanUp()
		{
			// Uses the same folder that DoWork writes to, so this deletes log files along with
			// anything else stored there.
			string updatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ShotAnalyzer");
			if (!Directory.Exists(updatePath))
			{
				Directory.CreateDirectory(updatePath);
			}
			string[] files = Directory.GetFiles(updatePath);
			if (files.Length > 0)
			{
				foreach (string file in files)
				{
					try
					{
						DateTime creationTime = File.GetCreationTime(file);
						// Age comes from the creation time, so with a daily file name a file is
						// removed once it is more than 24 hours old, e.g. created 09:00 and
						// deleted after 09:00 the next day.
						if (DateTime.Now.Subtract(creationTime).TotalDays > 1)
						{
							File.Delete(file);
						}
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Does the work.
		/// </summary>
		public void DoWork()
		{
			LogItem item;
			while (!cancellationTokenSource.Token.IsCancellationRequested)
			{
				if (!queue.TryDequeue(out item))
				{
					Thread.Sleep(100);
					continue;
				}
				try
				{
					string updatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ShotAnalyzer");
					if (!Directory.Exists(updatePath))
					{
						Directory.CreateDirectory(updatePath);
					}
					// The file name carries the current date, so lines written after midnight go
					// to a new file; the writer is reopened for each item.
					using (StreamWriter w = File.AppendText(Path.Combine(updatePath, $"ShotAnalyzerLog_{DateTime.Now.ToString("yyyyMMdd")}.log")))
					{
						w.WriteLine(string.Format("{0}\t{1}", DateTime.Now.ToString("HH:mm:ss.fff"), item.Text));
					}
				}
				catch
				{
					// A failed write puts the item back at the end of the queue, so it is retried
					// later and can end up after newer lines.
					queue.Enqueue(item);
				}
				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Starts the thread.
		/// </summary>
		private void StartThread()
		{
			if (workerThread != null)
			{
				return;
			}
			cancellationTokenSource = new CancellationTokenSource();
			// The token only stops the loop inside DoWork; the task is never awaited.
			workerThread = Task.Factory.StartNew(() => DoWork(), cancellationTokenSource.Token);
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			if (cancellationTokenSource != null)
			{
				cancellationTokenSource.Cancel();
			}
			// Items still queued at disposal are thrown away, not written.
			while (!queue.IsEmpty)
			{
				LogItem item;
				queue.TryDequeue(out item);
			}
		}
	}
}
