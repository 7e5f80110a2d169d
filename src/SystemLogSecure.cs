using TrackIt.Core.BOM.SystemLog;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

using TrackIt.Framework.Component;

using System;
using System.Diagnostics;

namespace TrackIt.Core.SystemLog.SystemLogImpl
{
	/// <summary>
	/// This class serves as a wrapper around the SystemLogImpl implementation
	/// by satisfying the security delegator contract. The implementation
	/// itself actually sets and manages thread, so there should be no
	/// collisons between the client threads calling this delegator
	/// and threads going into the SystemLogImpl object. Basically, the
	/// SystemLogImpl object gets the credentials from the threading map
	/// object, so no cross mapping of method parameters is needed.
	/// </summary>
	[DebuggerNonUserCode]
	internal sealed class SystemLogSecure : ISystemLogSecureDelegator, IDisposable
	{
		/// <summary>
		/// Nulled by Dispose; lifecycle calls check for null afterwards, but the service methods do
		/// not.
		/// </summary>
		private SystemLogImpl impl = null;

		internal SystemLogSecure(SystemLogImpl impl)
		{
			this.impl = impl;
		}


		[DebuggerNonUserCode]
		public void Create(SecurityCredentials credentials, SystemLogMessage message)
		{
			try
			{
				// Credentials are set before and removed after every call, in finally, so a thread
				// id reused for another caller never sees them.
				impl.SetClientCredentialsInContext(credentials);
				impl.Create(message);
			}
			finally
			{
				impl.RemoveClientCredentialsFromContext();
			}
		}

		[DebuggerNonUserCode]
		public int Purge(SecurityCredentials credentials, Context context)
		{
			try
			{
				impl.SetClientCredentialsInContext(credentials);
				return impl.Purge(context);
			}
			finally
			{
				impl.RemoveClientCredentialsFromContext();
			}
		}

		[DebuggerNonUserCode]
		public SystemLogMessage GetMessage(SecurityCredentials credentials, DBSession session, Object id)
		{
			try
			{
				impl.SetClientCredentialsInContext(credentials);
				return impl.GetMessage(session, id);
			}
			finally
			{
				impl.RemoveClientCredentialsFromContext();
			}
		}

		[DebuggerNonUserCode]
		public SystemLogMessageCollection FindMessages(SecurityCredentials credentials, DBSession session, Context context)
		{
			try
			{
				impl.SetClientCredentialsInContext(credentials);
				return impl.FindMessages(session, context);
			}
			finally
			{
				impl.RemoveClientCredentialsFromContext();
			}
		}

		[DebuggerNonUserCode]
		public SystemLogMessageCollection FindMessages(SecurityCredentials credentials, DBSession session, Context context, 
			EventType eventType)
		{
			try
			{
				impl.SetClientCredentialsInContext(credentials);
				return impl.FindMessages(session, context, eventType);
			}
			finally
			{
				impl.RemoveClientCredentialsFromContext();
			}
		}

		public InstanceInformation GetInstanceInformation()
		{
			return impl.GetInstanceInformation();
		}

		public void Dispose()
		{
			if (null != impl)
			{
				// Only the single shared instance is disposed here; other strategies' instances
				// are left to their owner.
				if (InstanceCreationStrategyType.CreateOnceOnly == impl.CreationStrategyType)
				{
					impl.OnDispose();
				}

				impl = null;
			}
		}

		public void OnInit(object initData)
		{}

		public void OnReinit(object initData)
		{
			if (null != impl)
			{
				impl.OnReinit(initData);
			}
		}

		public void OnRegister()
		{
			if (null != impl)
			{
				impl.OnRegister();
			}
		}

		public void OnDispose()
		{
			// OnDispose and Dispose do the same work, so either can be called first and the second
			// is a no-op.
			Dispose();
		}

		public void OnRelease()
		{
			if (null != impl)
			{
				impl.OnRelease();
			}
		}
	}
}
