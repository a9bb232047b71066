using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace GALVATRA.ShotAnalyzer.BE
{
	/// <summary>
	/// Driver für den hochfrequenten Timer unter Windows 
	/// </summary>
	public static class HiPerfTimer
	{
		private static double startTicks = 0d;

		private static long freq;
		private static DateTime dateTime;

		// Kernel32 does not exist under Mono; Stopwatch reads the same performance counter on
		// Windows and the system's monotonic clock elsewhere.
		private static bool QueryPerformanceCounter(out long lpPerformanceCount) { lpPerformanceCount = System.Diagnostics.Stopwatch.GetTimestamp(); return true; }

		private static bool QueryPerformanceFrequency(out long lpFrequency) { lpFrequency = System.Diagnostics.Stopwatch.Frequency; return true; }

		/// <summary>
		/// Runs once before first use. If the performance frequency cannot be read, it throws, and
		/// every later use of the class then fails with TypeInitializationException.
		/// </summary>
		static HiPerfTimer()
		{
			dateTime = DateTime.Now;
			freq = 0;
			if (QueryPerformanceFrequency(out freq) == false)
			{
				throw new Win32Exception();
			}

			// startTicks holds seconds, not counter ticks.
			startTicks = (double)GetTick() / (double)freq;
		}


		/// <summary>
		/// Liefert das aktuelle Datum
		/// </summary>
		/// <returns>Das aktuelle Datum</returns>
		public static DateTime GetDate()
		{
			long curTicks = 0;
			QueryPerformanceCounter(out curTicks);
			// Result is wall-clock time at type load plus elapsed counter seconds. Example: freq
			// 10,000,000 with 25,000,000 ticks elapsed gives load time + 2.5 s.
			return dateTime.AddSeconds((double)curTicks / (double)freq - startTicks);
		}


		/// <summary>
		/// Frequencies this instance.
		/// </summary>
		/// <returns></returns>
		public static long Frequency
		{
			get
			{
				// This also overwrites the shared freq that GetDate divides by.
				QueryPerformanceFrequency(out freq);

				return freq;
			}
		}

		/// <summary>
		/// Liefert die Anzahl der TimerTicks zurück
		/// </summary>
		/// <returns>Timertickanzeige</returns>
		public static long GetTick()
		{
			long val = 0;

			QueryPerformanceCounter(out val);

			return val;
		}
	}
}
