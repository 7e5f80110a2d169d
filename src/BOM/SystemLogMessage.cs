using System.Collections.Generic;

namespace TrackIt.Core.BOM.SystemLog
{
	/// <summary>
	/// The part of the program that a message is about; stored as its number.
	/// </summary>
	public enum Context
	{
		Application = 1,
		Administration = 2
	}

	public enum EventType
	{
		Standard = 1,
		Error = 2
	}

	/// <summary>
	/// One system log message: the metadata id names the message text, and the substitution values
	/// fill its placeholders.
	/// </summary>
	public class SystemLogMessage
	{
		/// <summary>
		/// The key, assigned when the message is created.
		/// </summary>
		public long SystemLogId { get; set; }

		public Context Context { get; set; }

		public EventType EventType { get; set; }

		public int MetadataId { get; set; }

		public List<string> SubstitutionValues { get; } = new List<string>();
	}

	public class SystemLogMessageCollection : List<SystemLogMessage>
	{
	}
}
