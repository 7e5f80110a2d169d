using System;
using System.Collections.Generic;
using System.Diagnostics;

using TrackIt.Core.BOM.SystemLog;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.DAO.SystemLog;
using TrackIt.Core.Security;

using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;
using TrackIt.Utility.Encryption;

using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.SystemLog.SystemLogImpl
{
	/// <summary>
	/// This class represents the actual implementation of the SystemLog service. Client credentials
	/// are kept per thread, so the secure delegator can set and remove them around each call.
	/// </summary>
	[SkipDbSessionCheck(SkipDbSessionCheckContext.Construct)]
	internal sealed class SystemLogImpl : SystemLog, IComponentImpl
	{
		/// <summary>
		/// The context id is formatted straight into the SQL text, so Purge depends on the enum
		/// cast producing an integer; the statement deletes every row for that context in one
		/// batch.
		/// </summary>
		private const String PurgeSQL = "delete from SystemLog where SystemLogContextId = {0}";

		// Metadata ID for purging system log data.
		private const int SystemLogMessagesPurgedMetadataId = 6119;

		//----------------------------------------------------------------------
		// Implementation details
		//----------------------------------------------------------------------
		private Dictionary<int, SecurityCredentials> ThreadingContextMap = new Dictionary<int, SecurityCredentials>();
		/// <summary>
		/// Guards ThreadingContextMap; every read and write of the map happens under this lock
		/// because client threads share the one impl when the singleton strategy is used.
		/// </summary>
		private object ContextMapLock = new object();

		/// <summary>
		/// Only need it once per component impl, so keep private field.
		/// </summary>
		private bool _isInitialized;

		private InstanceCreationStrategyType _creationStrategyType;
		private AbstractSystemLogObserver _observer;
		/// <summary>
		/// Authenticated once on first use and reused for all later sessions of this instance.
		/// </summary>
		private SecurityCredentials _generatedComponentCredentials;

		//----------------------------------------------------------------------
		// Constructors/Finalizers
		//----------------------------------------------------------------------

		public SystemLogImpl() { }

		//----------------------------------------------------------------------
		// Basic Ramp CRUD methods
		//----------------------------------------------------------------------

		public override void Create(SystemLogMessage message)
		{
			// Sessions here run under the component's own credentials, not the caller's, so writes
			// do not depend on the client's rights.
			DBSession session = DBSession.OpenNew(this.GetComponentCredentials());
			try
			{
				try
				{
					using (session.Connect())
					{
						SystemLogMessageDAO.Instance().Create(session, message);
						session.SaveChanges();
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
					throw new SystemLogException(e);
				}
			}
			finally
			{
				// Close runs even when Connect or the DAO throws, so a failed write never leaves
				// the session open.
				session.Close();
			}
		}

		/// <summary>
		/// Deletes all entries for the context and logs a message stating how many were purged.
		/// </summary>
		/// <param name="context">the context in question</param>
		/// <returns>number of rows deleted</returns>
		public override int Purge(Context context)
		{
			int numDeleted;

			DBSession session = DBSession.OpenNew(this.GetComponentCredentials());
			try
			{
				try
				{
					using (session.Connect())
					{
						// Example: a context whose value is 3 yields "delete from SystemLog where
						// SystemLogContextId = 3".
						string query = string.Format(PurgeSQL, (int)context);

						using (DataAccess.DataAccess da = DataAccessFactory.GetInstance())
						{
							numDeleted = da.BatchUpdate(session, query, typeof(SystemLogMessage));
						}

						// Log the fact that system log messages for the specified context have been purged.
						SystemLogMessage message = new SystemLogMessage();
						message.Context = context;
						message.EventType = EventType.Standard;
						message.MetadataId = SystemLogMessagesPurgedMetadataId;
						message.SubstitutionValues.Add(numDeleted.ToString());
						// Two substitution values are always added: the deleted row count and an
						// empty second value.
						message.SubstitutionValues.Add("");

						// Create opens its own session, so the purge record is saved separately
						// from the delete and a failure there still surfaces as a
						// SystemLogException after the delete has run.
						Create(message);
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
					throw new SystemLogException(e);
				}
			}
			finally
			{
				session.Close();
			}

			// numDeleted is only reached when no exception was thrown, so it is always assigned
			// here.
			return numDeleted;
		}

		//----------------------------------------------------------------------
		// Lifecycle methods
		//----------------------------------------------------------------------

		public override void OnInit(Object initData) 
		{
			// Repeat calls are no-ops; OnReinit clears the flag first so the body runs again.
			if(_isInitialized)
			{
				return;
			}
			
			// need to know we've processed this method once
			_isInitialized = true; 
		}

		public override void OnRegister() { }
		public override void OnDispose() { }
		public override void OnRelease() { }

		/// <summary>
		/// Set by SystemLogLocal after the instance is obtained; SystemLogSecure reads it to decide
		/// whether disposing the wrapper also disposes the impl.
		/// </summary>
		public InstanceCreationStrategyType CreationStrategyType
		{
			get { return _creationStrategyType; }
			internal set { _creationStrategyType = value; }
		}

		public override void OnReinit(object initData)
		{
			Log.InfoForce(ServiceLoggingCategory, "Reinitializing SystemLog Service...");
			_isInitialized = false;
			OnInit(initData);
		}

		//----------------------------------------------------------------------
		// Other methods
		//----------------------------------------------------------------------
		public override AbstractSystemLogObserver Observer
		{
			[DebuggerNonUserCode]
			get { return this._observer; }
			[DebuggerNonUserCode]
			set { this._observer = value; }
		}

		/// <summary>
		/// Not applicable.
		/// </summary>
		public override string Host
		{
			[DebuggerNonUserCode]
			get { return "N/A"; }
			[DebuggerNonUserCode]
			set { }
		}

		/// <summary>
		/// Not applicable.
		/// </summary>
		[DebuggerNonUserCode]
		public override int Port
		{
			[DebuggerNonUserCode]
			get { return -1; }
			[DebuggerNonUserCode]
			set { }
		}

		/// <summary>
		/// Framework exceptions pass through unchanged; anything else is wrapped so callers only
		/// see BaseException-derived errors.
		/// </summary>
		public override SystemLogMessage GetMessage(DBSession session, object id)
		{
			try
			{
				return SystemLogMessageDAO.Instance().Retrieve(session, id);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception ae)
			{
				throw new SystemLogException(ae);
			}
		}

		public override SystemLogMessageCollection FindMessages(DBSession session, Context context)
		{
			try
			{
				return SystemLogMessageDAO.Instance().FindMessagesByContext(session, context);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception ae)
			{
				throw new SystemLogException(ae);
			}
		}

		public override SystemLogMessageCollection FindMessages(DBSession session, Context context, EventType eventType)
		{
			try
			{
				return SystemLogMessageDAO.Instance().FindMessagesByContextAndEventType(session, context, eventType);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception ae)
			{
				throw new SystemLogException(ae);
			}
		}

		//----------------------------------------------------------------------
		// Private methods
		//----------------------------------------------------------------------
		[DebuggerNonUserCode]
		internal SecurityCredentials GetComponentCredentials()
		{
			// Not locked, so two threads arriving together may both authenticate; the last result
			// wins.
			if (null != _generatedComponentCredentials)
			{
				return _generatedComponentCredentials;
			}

			// create the component name and password
			ComponentName componentName = CreateComponentName();

			// authn these credentials against the system
			using (Security.Security sec = SecurityFactory.GetInstance())
			{
				// save a reference to it in memory
				_generatedComponentCredentials = sec.Authenticate(componentName);
			}
			return _generatedComponentCredentials;
		}

		[DebuggerNonUserCode]
		internal SecurityCredentials GetClientCredentialsFromContext()
		{
			// NOTE THAT THIS METHOD DOES NOT PERFORM ANY AUTHENTICATION checks on the credentials.
			lock (ContextMapLock)
			{
				// Credentials are keyed by thread id, so a lookup only works on the thread that
				// set them.
				int currThread = SystemUtility.CurrentThreadId;

				if (ThreadingContextMap.ContainsKey(currThread))
				{
					return ThreadingContextMap[currThread];
				}
				else
				{
					// Thrown rather than returning null, so a call without credentials set for
					// this thread fails loudly.
					throw new CredentialsNotInContextException((ErrorCode)CredentialsErrorCode.NoCredentialsInContext);
				}
			}
		}

		[DebuggerNonUserCode]
		internal void SetClientCredentialsInContext(SecurityCredentials credentials)
		{
			lock (ContextMapLock)
			{
				int currThread = SystemUtility.CurrentThreadId;
				// Replaces any stale entry left by an earlier call on the same thread id.
				if (ThreadingContextMap.ContainsKey(currThread))
				{
					ThreadingContextMap.Remove(currThread);
				}

				ThreadingContextMap[currThread] = credentials;
			}
		}

		[DebuggerNonUserCode]
		internal void RemoveClientCredentialsFromContext()
		{
			lock (ContextMapLock)
			{
				int currThread = SystemUtility.CurrentThreadId;
				if (ThreadingContextMap.ContainsKey(currThread))
				{
					ThreadingContextMap.Remove(currThread);
				}
			}
		}

		/// <summary>
		/// Creates the component name and password used to authenticate this component.
		/// </summary>
		/// <returns></returns>
		[DebuggerNonUserCode]
		private ComponentName CreateComponentName()
		{
			// The component always authenticates under this fixed name, with a password derived
			// from it.
			string name = "SystemLog";

			// generate a password for the component
			string password = ComponentEncryption.CreateComponentPassword(name);

			// generate a name and password combo
			ComponentName componentName = new ComponentName(name, password);
			return componentName;
		}

		public override InstanceInformation GetInstanceInformation()
		{
			return null;
		}

		public override void Dispose()
		{}
	}
}
