/*
 * Maps messages to rows of the SystemLog table through a DBSession, storing context and event type
 * as their numbers. Create inserts inside the session's unit of work, so the row lasts only if the
 * caller saves the session. Every read goes through Find, which appends a condition to one select
 * and turns each row back into a message.
 */
using System.Collections.Generic;
using System.Text.Json;

using Microsoft.Data.Sqlite;

using TrackIt.Core.BOM.SystemLog;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.DAO.SystemLog
{
	/// <summary>
	/// Reads and writes system log messages in the SystemLog table; the substitution values are kept
	/// as one JSON array.
	/// </summary>
	public sealed class SystemLogMessageDAO
	{
		/// <summary>
		/// The returning clause makes the new key the command's single result, which Create reads.
		/// </summary>
		private const string InsertSQL = "insert into SystemLog (SystemLogContextId, EventTypeId, MetadataId, "
			+ "SubstitutionValues) values ($context, $eventType, $metadataId, $values) returning SystemLogId";

		/// <summary>
		/// The column order here fixes the ordinals Find reads by, and the trailing where needs a
		/// condition appended.
		/// </summary>
		private const string SelectSQL = "select SystemLogId, SystemLogContextId, EventTypeId, MetadataId, "
			+ "SubstitutionValues from SystemLog where ";

		private static readonly SystemLogMessageDAO _instance = new SystemLogMessageDAO();

		public static SystemLogMessageDAO Instance()
		{
			return _instance;
		}

		/// <summary>
		/// Inserts the message in the session's unit of work and sets its key.
		/// </summary>
		public void Create(DBSession session, SystemLogMessage message)
		{
			// Passing true begins the session's transaction if none is open; closing the session
			// without SaveChanges rolls the insert back.
			using (SqliteCommand command = session.CreateCommand(InsertSQL, true))
			{
				command.Parameters.AddWithValue("$context", (int)message.Context);
				command.Parameters.AddWithValue("$eventType", (int)message.EventType);
				command.Parameters.AddWithValue("$metadataId", message.MetadataId);
				// Values "disk" and "" are stored as ["disk",""], keeping their order and the
				// empty string.
				command.Parameters.AddWithValue("$values", JsonSerializer.Serialize(message.SubstitutionValues));
				message.SystemLogId = (long)command.ExecuteScalar();
			}
		}

		/// <returns>the message with that key, or null</returns>
		public SystemLogMessage Retrieve(DBSession session, object id)
		{
			SystemLogMessageCollection found = Find(session, "SystemLogId = $id", ("$id", id));
			// An unknown key, such as 999 on an empty table, gives an empty collection and so
			// null.
			return found.Count == 0 ? null : found[0];
		}

		public SystemLogMessageCollection FindMessagesByContext(DBSession session, Context context)
		{
			return Find(session, "SystemLogContextId = $context", ("$context", (int)context));
		}

		public SystemLogMessageCollection FindMessagesByContextAndEventType(DBSession session, Context context,
			EventType eventType)
		{
			return Find(session, "SystemLogContextId = $context and EventTypeId = $eventType",
				("$context", (int)context), ("$eventType", (int)eventType));
		}

		/// <summary>
		/// The messages that meet the condition, in the order they were written.
		/// </summary>
		private static SystemLogMessageCollection Find(DBSession session, string condition,
			params (string Name, object Value)[] parameters)
		{
			SystemLogMessageCollection messages = new SystemLogMessageCollection();
			// Reads do not begin a transaction, but they run in one the session already has open,
			// so they see that session's unsaved inserts.
			using (SqliteCommand command = session.CreateCommand(SelectSQL + condition + " order by SystemLogId", false))
			{
				foreach ((string name, object value) in parameters)
				{
					command.Parameters.AddWithValue(name, value);
				}

				using (SqliteDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						SystemLogMessage message = new SystemLogMessage();
						message.SystemLogId = reader.GetInt64(0);
						// Stored numbers map back through the enum values, so 2 reads as
						// Administration here and as Error on the next line.
						message.Context = (Context)reader.GetInt32(1);
						message.EventType = (EventType)reader.GetInt32(2);
						message.MetadataId = reader.GetInt32(3);
						message.SubstitutionValues.AddRange(JsonSerializer.Deserialize<List<string>>(reader.GetString(4)));
						messages.Add(message);
					}
				}
			}

			return messages;
		}
	}
}
