using System;
using System.Diagnostics;

namespace TrackIt.Utility.Common.Logging
{
	/// <summary>
	/// Errors, warnings and forced information go to standard error, one line each; debug and trace
	/// lines go to System.Diagnostics.Trace.
	/// </summary>
	public static class Log
	{
		public static void Error(Exception e)
		{
			Console.Error.WriteLine("ERROR " + e);
		}

		public static void Warn(string category, string text)
		{
			Console.Error.WriteLine("WARN [" + category + "] " + text);
		}

		public static void InfoForce(string category, string text)
		{
			Console.Error.WriteLine("INFO [" + category + "] " + text);
		}

		public static void Debug(string category, string text)
		{
			Trace.WriteLine(text, category);
		}

		public static Stopwatch TraceIn(string category)
		{
			Stopwatch sw = new Stopwatch();
			Trace.WriteLine("In", category);
			sw.Start();
			return sw;
		}

		public static void TraceOut(string category, Stopwatch sw)
		{
			Trace.WriteLine("Out after " + sw.ElapsedMilliseconds + " ms", category);
		}
	}
}
