using System;

namespace TrackIt.Utility.Common
{
	public static class ValueUtility
	{
		public static bool IsNotEmptyOrNullString(string value)
		{
			return !String.IsNullOrEmpty(value);
		}
	}

	public static class SystemUtility
	{
		/// <summary>
		/// The managed id of the calling thread.
		/// </summary>
		public static int CurrentThreadId
		{
			get { return Environment.CurrentManagedThreadId; }
		}

		/// <summary>
		/// The version of the assembly that defines the object's class.
		/// </summary>
		public static string GetAssemblyVersionAsString(object value)
		{
			return value.GetType().Assembly.GetName().Version.ToString();
		}
	}

	/// <summary>
	/// Times a traced call: Log.TraceIn starts it and Log.TraceOut reads it.
	/// </summary>
	public sealed class Stopwatch : System.Diagnostics.Stopwatch
	{
	}
}
