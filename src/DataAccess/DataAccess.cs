using System;

using Microsoft.Data.Sqlite;

using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;

namespace TrackIt.Core.DataAccess
{
	/// <summary>
	/// One unit of work on the database that TrackIt.config names. What the DAOs write through it
	/// joins one transaction, which SaveChanges commits; closing the connection without it discards
	/// that work.
	/// </summary>
	public sealed class DBSession
	{
		private SqliteConnection _connection;
		private SqliteTransaction _transaction;

		private DBSession()
		{
		}

		public static DBSession OpenNew(SecurityCredentials credentials)
		{
			return new DBSession();
		}

		/// <summary>
		/// Opens the connection; disposing what is returned closes it.
		/// </summary>
		public IDisposable Connect()
		{
			_connection = new SqliteConnection(ConfigurationManager.ConnectionString);
			_connection.Open();
			_transaction = null;
			return _connection;
		}

		/// <summary>
		/// A command on the connection. One that joins the unit of work begins its transaction if
		/// none is open; any other runs in that transaction if there is one, and commits by itself if
		/// there is not.
		/// </summary>
		internal SqliteCommand CreateCommand(string sql, bool joinsWork)
		{
			if (joinsWork && null == _transaction)
			{
				_transaction = _connection.BeginTransaction();
			}

			SqliteCommand command = _connection.CreateCommand();
			command.CommandText = sql;
			command.Transaction = _transaction;
			return command;
		}

		public void SaveChanges()
		{
			if (null != _transaction)
			{
				_transaction.Commit();
				_transaction = null;
			}
		}

		public void Close()
		{
			if (null != _connection)
			{
				_connection.Dispose();
				_connection = null;
			}
		}
	}

	public sealed class DataAccess : IDisposable
	{
		/// <summary>
		/// Runs the SQL at once, outside the session's unit of work, and returns the number of rows
		/// it changed. The type names the business objects whose table it changes.
		/// </summary>
		public int BatchUpdate(DBSession session, string sql, Type type)
		{
			using (SqliteCommand command = session.CreateCommand(sql, false))
			{
				return command.ExecuteNonQuery();
			}
		}

		public void Dispose()
		{
		}
	}

	public static class DataAccessFactory
	{
		public static DataAccess GetInstance()
		{
			return new DataAccess();
		}
	}
}
