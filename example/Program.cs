/*
 * Drives the SystemLog component as a program would, on the database TrackIt.config names, and
 * prints each step to standard output. Main authenticates, applies SystemLog.sql, then initializes
 * and registers a SystemLogLocal. It writes four messages, reads them back, purges one context,
 * reinitializes and disposes. Writes go through the component alone, while each read runs in a
 * DBSession that OnSession opens and closes around it.
 */
using System;
using System.IO;

using TrackIt.Core.BOM.SystemLog;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;
using TrackIt.Core.SystemLog.SystemLogImpl;
using TrackIt.Utility.Encryption;

namespace TrackIt.Core.SystemLog.Example
{
	/// <summary>
	/// Uses the SystemLog component as a program does, on the SQLite file that TrackIt.config names.
	/// </summary>
	public static class Program
	{
		private const string Name = "SystemLogExample";

		public static void Main()
		{
			// The password is derived from the same name that Authenticate recomputes it from, so
			// this call succeeds; any other password makes it throw.
			SecurityCredentials credentials = SecurityFactory.GetInstance()
				.Authenticate(new ComponentName(Name, ComponentEncryption.CreateComponentPassword(Name)));
			string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SystemLog.sql"));
			// BatchUpdate runs the schema outside the unit of work, so it takes effect even though
			// OnSession never saves.
			OnSession(credentials, session => DataAccessFactory.GetInstance().BatchUpdate(session, schema, typeof(SystemLogMessage)));

			SystemLogLocal systemLog = new SystemLogLocal();
			// OnInit gets the credentials before OnRegister; the component refuses init data of
			// any other type.
			systemLog.OnInit(credentials);
			systemLog.OnRegister();

			Create(systemLog, Context.Application, EventType.Standard, 1, "started");
			Create(systemLog, Context.Application, EventType.Error, 2, "disk full");
			SystemLogMessage kept = Create(systemLog, Context.Application, EventType.Standard, 3, "stopped");
			Create(systemLog, Context.Administration, EventType.Error, 4, "bad login");

			OnSession(credentials, session =>
			{
				Console.WriteLine("GetMessage " + kept.SystemLogId + ": " + Describe(systemLog.GetMessage(session, kept.SystemLogId)));
				Print("FindMessages Application:", systemLog.FindMessages(session, Context.Application));
				Print("FindMessages Application, Error:", systemLog.FindMessages(session, Context.Application, EventType.Error));
			});

			Console.WriteLine("Purge Application: " + systemLog.Purge(Context.Application) + " deleted");
			OnSession(credentials, session => Print("FindMessages Application:", systemLog.FindMessages(session, Context.Application)));

			systemLog.OnReinit(credentials);
			Console.WriteLine("OnReinit done");
			Console.WriteLine("GetInstanceInformation: " + systemLog.GetInstanceInformation());
			Console.WriteLine("Host: " + systemLog.Host + ", Port: " + systemLog.Port);

			// When no message comes back, Describe prints "null" rather than failing.
			OnSession(credentials, session => Console.WriteLine("GetMessage 0 (no such key): " + Describe(systemLog.GetMessage(session, 0L))));

			systemLog.Dispose();
			Console.WriteLine("Disposed");
		}

		private static SystemLogMessage Create(SystemLogLocal systemLog, Context context, EventType eventType, int metadataId, string value)
		{
			SystemLogMessage message = new SystemLogMessage();
			message.Context = context;
			message.EventType = eventType;
			message.MetadataId = metadataId;
			message.SubstitutionValues.Add(value);
			systemLog.Create(message);
			Console.WriteLine("Create: " + Describe(message));
			return message;
		}

		private static void OnSession(SecurityCredentials credentials, Action<DBSession> work)
		{
			// Nothing here calls SaveChanges, so writes that join the session's unit of work are
			// discarded on Close; reads and BatchUpdate are unaffected.
			DBSession session = DBSession.OpenNew(credentials);
			try
			{
				using (session.Connect())
				{
					work(session);
				}
			}
			finally
			{
				session.Close();
			}
		}

		private static void Print(string title, SystemLogMessageCollection messages)
		{
			Console.WriteLine(title + " " + messages.Count);
			foreach (SystemLogMessage message in messages)
			{
				Console.WriteLine("  " + Describe(message));
			}
		}

		private static string Describe(SystemLogMessage message)
		{
			if (message == null)
			{
				return "null";
			}
			// For example, a message in Application of type Error with metadata 2 and the one
			// value "disk full" prints as "#<key> Application Error metadata 2 [disk full]".
			return "#" + message.SystemLogId + " " + message.Context + " " + message.EventType
				+ " metadata " + message.MetadataId + " [" + string.Join(", ", message.SubstitutionValues) + "]";
		}
	}
}
