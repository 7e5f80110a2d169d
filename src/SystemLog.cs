using System;

using TrackIt.Core.BOM.SystemLog;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.SystemLog
{
	/// <summary>
	/// The API of the SystemLog component: writes, reads, finds and purges system log messages.
	/// </summary>
	public abstract class SystemLog : IDisposable
	{
		/// <summary>
		/// The category of the component's log lines.
		/// </summary>
		protected const string ServiceLoggingCategory = "SystemLog";

		/// <summary>
		/// This component's part of TrackIt.config.
		/// </summary>
		public static ConfigurationManager ConfigurationManager { get; } = new ConfigurationManager("SystemLog");

		//----------------------------------------------------------------------
		// Service methods
		//----------------------------------------------------------------------
		public abstract void Create(SystemLogMessage message);
		public abstract int Purge(Context context);
		public abstract SystemLogMessage GetMessage(DBSession session, object id);
		public abstract SystemLogMessageCollection FindMessages(DBSession session, Context context);
		public abstract SystemLogMessageCollection FindMessages(DBSession session, Context context, EventType eventType);

		//----------------------------------------------------------------------
		// Lifecycle methods
		//----------------------------------------------------------------------
		public abstract void OnInit(object initData);
		public abstract void OnReinit(object initData);
		public abstract void OnRegister();
		public abstract void OnDispose();
		public abstract void OnRelease();
		public abstract void Dispose();

		//----------------------------------------------------------------------
		// Other members
		//----------------------------------------------------------------------
		public abstract AbstractSystemLogObserver Observer { get; set; }
		public abstract string Host { get; set; }
		public abstract int Port { get; set; }
		public abstract InstanceInformation GetInstanceInformation();
	}

	public class SystemLogException : BaseException
	{
		public SystemLogException(ErrorCode errorCode, string message)
			: base(errorCode, message)
		{
		}

		public SystemLogException(Exception e, ErrorCode errorCode, string message)
			: base(errorCode, message, e)
		{
		}

		/// <summary>
		/// Wraps an unexpected error, which has no error code of its own.
		/// </summary>
		public SystemLogException(Exception e)
			: base(default(ErrorCode), e.Message, e)
		{
		}
	}

	/// <summary>
	/// Hooks that SystemLogLocal calls before and after each operation; the caller of the component
	/// overrides those it wants.
	/// </summary>
	public abstract class AbstractSystemLogObserver
	{
		public virtual void PreCreate(SystemLogMessage message) { }
		public virtual void PostCreate(SystemLogMessage message) { }
		public virtual void PrePurge(Context context) { }
		public virtual void PostPurge(Context context) { }
		public virtual void PreGetMessage(DBSession session, object id) { }
		public virtual void PostGetMessage(DBSession session, object id) { }
		public virtual void PreFindMessages(DBSession session, Context context) { }
		public virtual void PostFindMessages(DBSession session, Context context) { }
		public virtual void PreFindMessages(DBSession session, Context context, EventType eventType) { }
		public virtual void PostFindMessages(DBSession session, Context context, EventType eventType) { }
	}

	/// <summary>
	/// The contract of the secure delegator: each operation with the client's credentials first.
	/// </summary>
	public interface ISystemLogSecureDelegator
	{
		void Create(SecurityCredentials credentials, SystemLogMessage message);
		int Purge(SecurityCredentials credentials, Context context);
		SystemLogMessage GetMessage(SecurityCredentials credentials, DBSession session, object id);
		SystemLogMessageCollection FindMessages(SecurityCredentials credentials, DBSession session, Context context);
		SystemLogMessageCollection FindMessages(SecurityCredentials credentials, DBSession session, Context context,
			EventType eventType);
		void OnRegister();
		void OnDispose();
		void OnRelease();
	}
}
