/*
 * Checks the SystemLog component through the calls a program makes, and the rules beneath them:
 * authentication, the DBSession unit of work, the DAO lookups and the instance creation
 * strategies. The constructor resets the database before each test. Open builds an initialized,
 * registered component, and Message builds a message. Read runs one function in a fresh session
 * that is closed without saving. The observer subclass records the order of the create hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Data.Sqlite;
using Xunit;

using TrackIt.Core.BOM.SystemLog;
using TrackIt.Core.Credential;
using TrackIt.Core.DAO.SystemLog;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;
using TrackIt.Core.SystemLog.SystemLogImpl;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Encryption;

namespace TrackIt.Core.SystemLog.Tests
{
	/// <summary>
	/// Runs the component as a program does, each test on a fresh SystemLog.db in a working directory
	/// of its own, since TrackIt.config names the file relative to it.
	/// </summary>
	public class SystemLogTests
	{
		/// <summary>
		/// Static, so all tests share one directory; the constructor, not this field, clears out
		/// the previous test's database.
		/// </summary>
		private static readonly string WorkingDirectory = Directory.CreateTempSubdirectory("systemlog").FullName;

		private readonly SecurityCredentials _credentials = SecurityFactory.GetInstance()
			.Authenticate(new ComponentName("Tests", ComponentEncryption.CreateComponentPassword("Tests")));

		public SystemLogTests()
		{
			Directory.SetCurrentDirectory(WorkingDirectory);
			// Pooled connections can keep the database file open, which would stop the delete that
			// follows.
			SqliteConnection.ClearAllPools();
			// File.Delete does nothing when the file is absent, as before the first test.
			File.Delete("SystemLog.db");
			string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SystemLog.sql"));
			// The schema runs outside the unit of work, so it stays although Read never saves.
			Read(session => DataAccessFactory.GetInstance().BatchUpdate(session, schema, typeof(SystemLogMessage)));
		}

		/// <summary>
		/// Read never calls SaveChanges, so whatever a function writes through the unit of work is
		/// rolled back on Close; CreateIsDiscardedWhenTheSessionClosesUnsaved relies on this.
		/// </summary>
		private T Read<T>(Func<DBSession, T> read)
		{
			DBSession session = DBSession.OpenNew(_credentials);
			try
			{
				using (session.Connect())
				{
					return read(session);
				}
			}
			finally
			{
				session.Close();
			}
		}

		private SystemLogLocal Open()
		{
			SystemLogLocal systemLog = new SystemLogLocal();
			systemLog.OnInit(_credentials);
			systemLog.OnRegister();
			return systemLog;
		}

		private static SystemLogMessage Message(Context context, EventType eventType, int metadataId, params string[] values)
		{
			SystemLogMessage message = new SystemLogMessage();
			message.Context = context;
			message.EventType = eventType;
			message.MetadataId = metadataId;
			message.SubstitutionValues.AddRange(values);
			return message;
		}

		/// <summary>
		/// PreCreate records the metadata id and PostCreate the key, so the test sees the call
		/// order and that the key is set before PostCreate.
		/// </summary>
		private sealed class RecordingObserver : AbstractSystemLogObserver
		{
			public readonly List<string> Calls = new List<string>();
			public override void PreCreate(SystemLogMessage message) { Calls.Add("Pre" + message.MetadataId); }
			public override void PostCreate(SystemLogMessage message) { Calls.Add("Post" + message.SystemLogId); }
		}

		//----------------------------------------------------------------------
		// The jobs
		//----------------------------------------------------------------------
		[Fact]
		public void CreatedMessageIsReadBackByItsKey()
		{
			SystemLogLocal systemLog = Open();
			RecordingObserver observer = new RecordingObserver();
			systemLog.Observer = observer;
			// The empty value checks that empty strings survive the JSON round trip.
			SystemLogMessage message = Message(Context.Administration, EventType.Error, 42, "disk", "");

			systemLog.Create(message);
			// The read uses a new session, so Create must already have committed its write.
			SystemLogMessage read = Read(session => systemLog.GetMessage(session, message.SystemLogId));

			Assert.Equal(Context.Administration, read.Context);
			Assert.Equal(EventType.Error, read.EventType);
			Assert.Equal(42, read.MetadataId);
			Assert.Equal(new[] { "disk", "" }, read.SubstitutionValues);
			Assert.Equal(new[] { "Pre42", "Post" + message.SystemLogId }, observer.Calls);
		}

		[Fact]
		public void FindMessagesReturnsTheContextsMessagesInOrder()
		{
			SystemLogLocal systemLog = Open();
			systemLog.Create(Message(Context.Application, EventType.Standard, 1));
			systemLog.Create(Message(Context.Administration, EventType.Standard, 2));
			systemLog.Create(Message(Context.Application, EventType.Error, 3));

			SystemLogMessageCollection found = Read(session => systemLog.FindMessages(session, Context.Application));

			// Message 2 is in Administration and is left out; 1 and 3 come back in the order
			// written.
			Assert.Equal(new[] { 1, 3 }, found.Select(m => m.MetadataId));
		}

		[Fact]
		public void FindMessagesByEventTypeReturnsOnlyThatType()
		{
			SystemLogLocal systemLog = Open();
			systemLog.Create(Message(Context.Application, EventType.Standard, 1));
			systemLog.Create(Message(Context.Application, EventType.Error, 2));
			systemLog.Create(Message(Context.Administration, EventType.Error, 3));

			SystemLogMessageCollection found = Read(session =>
				systemLog.FindMessages(session, Context.Application, EventType.Error));

			// Message 1 has the wrong type and message 3 the wrong context, leaving only 2.
			Assert.Equal(new[] { 2 }, found.Select(m => m.MetadataId));
		}

		[Fact]
		public void PurgeDeletesTheContextAndRecordsThePurge()
		{
			SystemLogLocal systemLog = Open();
			systemLog.Create(Message(Context.Application, EventType.Standard, 1));
			systemLog.Create(Message(Context.Application, EventType.Error, 2));
			systemLog.Create(Message(Context.Administration, EventType.Standard, 3));

			int purged = systemLog.Purge(Context.Application);

			Assert.Equal(2, purged);
			// After messages 1 and 2 are deleted, the Application context holds one message, which
			// the purge itself records, with the metadata id, event type and values asserted
			// below.
			SystemLogMessage record = Assert.Single(Read(session => systemLog.FindMessages(session, Context.Application)));
			Assert.Equal(6119, record.MetadataId);
			Assert.Equal(EventType.Standard, record.EventType);
			Assert.Equal(new[] { "2", "" }, record.SubstitutionValues);
			Assert.Equal(3, Assert.Single(Read(session => systemLog.FindMessages(session, Context.Administration))).MetadataId);
		}

		[Fact]
		public void ReinitReachesTheSharedImplementation()
		{
			SystemLogLocal systemLog = Open();
			TextWriter standardError = Console.Error;
			StringWriter written = new StringWriter();
			// Standard error is captured and restored in finally, so a failure does not leave
			// later output going to the StringWriter.
			Console.SetError(written);
			try
			{
				systemLog.OnReinit(_credentials);
			}
			finally
			{
				Console.SetError(standardError);
			}

			Assert.Contains("Reinitializing SystemLog Service...", written.ToString());
		}

		[Fact]
		public void InstanceInformationDescribesTheComponent()
		{
			SystemLogLocal systemLog = Open();

			InstanceInformation info = systemLog.GetInstanceInformation();

			Assert.Equal("SystemLog", info.ComponentName);
			Assert.Equal("localhost", info.HostName);
			Assert.Equal("TrackIt.Core.SystemLog.SystemLogImpl.SystemLogImpl", info.ImplementationClass);
			Assert.Equal(typeof(SystemLogLocal).Assembly.GetName().Version.ToString(), info.Version);
			Assert.Equal(Environment.MachineName, systemLog.Host);
			Assert.Equal(-1, systemLog.Port);
		}

		[Fact]
		public void CreateAfterDisposeThrows()
		{
			SystemLogLocal systemLog = Open();
			systemLog.Dispose();

			// Dispose leaves the component unusable, so Create then throws SystemLogException.
			Assert.Throws<SystemLogException>(() => systemLog.Create(Message(Context.Application, EventType.Standard, 1)));
		}

		//----------------------------------------------------------------------
		// The rules the jobs rest on
		//----------------------------------------------------------------------
		[Fact]
		public void InitWithOtherThanCredentialsIsAnInitializationError()
		{
			// A string in place of SecurityCredentials fails OnInit with the initialization error
			// code.
			SystemLogException e = Assert.Throws<SystemLogException>(() => new SystemLogLocal().OnInit("Tests"));

			Assert.Equal(ErrorCode.ComponentInitializationError, e.ErrorCode);
		}

		[Fact]
		public void GetMessageOfAnUnknownKeyIsNull()
		{
			SystemLogLocal systemLog = Open();

			Assert.Null(Read(session => systemLog.GetMessage(session, 999L)));
		}

		[Fact]
		public void AuthenticateRefusesAWrongPassword()
		{
			// The password derived from Tests does not match the name SystemLog, so Authenticate
			// throws.
			Assert.ThrowsAny<BaseException>(() => SecurityFactory.GetInstance()
				.Authenticate(new ComponentName("SystemLog", ComponentEncryption.CreateComponentPassword("Tests"))));
		}

		[Fact]
		public void CreateIsDiscardedWhenTheSessionClosesUnsaved()
		{
			SystemLogMessage message = Message(Context.Application, EventType.Standard, 1);
			Read(session =>
			{
				// The DAO's insert joins the unit of work and sets the key. Read then closes
				// without saving, so the row is rolled back and the later lookup by that key finds
				// nothing.
				SystemLogMessageDAO.Instance().Create(session, message);
				return message;
			});

			Assert.Null(Read(session => SystemLogMessageDAO.Instance().Retrieve(session, message.SystemLogId)));
		}

		[Fact]
		public void StrategiesShareOrCreateInstances()
		{
			const string className = "TrackIt.Core.SystemLog.SystemLogInterceptor";
			SingletonInstanceCreationStrategy singleton = new SingletonInstanceCreationStrategy();
			AlwaysCreateInstanceCreationStrategy alwaysCreate = new AlwaysCreateInstanceCreationStrategy();

			// The singleton strategy returns its cached instance on the second call, while the
			// always-create strategy builds a new object each time.
			Assert.Same(singleton.GetInstance(className), singleton.GetInstance(className));
			Assert.NotSame(alwaysCreate.GetInstance(className), alwaysCreate.GetInstance(className));
		}
	}
}
