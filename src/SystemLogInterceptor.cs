using TrackIt.Core.BOM.SystemLog;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.SystemLog
{
	/// <summary>
	/// The default interceptor: keeps the client's credentials and passes each call on to the secure
	/// delegator with them. A subclass named in TrackIt.config can intercept any of the calls.
	/// </summary>
	public class SystemLogInterceptor
	{
		private SecurityCredentials _credentials;

		public virtual ISystemLogSecureDelegator SecureDelegator { get; set; }

		public virtual void OnInit(object initData)
		{
			_credentials = (SecurityCredentials)initData;
		}

		public virtual void Create(SystemLogMessage message)
		{
			SecureDelegator.Create(_credentials, message);
		}

		public virtual int Purge(Context context)
		{
			return SecureDelegator.Purge(_credentials, context);
		}

		public virtual SystemLogMessage GetMessage(DBSession session, object id)
		{
			return SecureDelegator.GetMessage(_credentials, session, id);
		}

		public virtual SystemLogMessageCollection FindMessages(DBSession session, Context context)
		{
			return SecureDelegator.FindMessages(_credentials, session, context);
		}

		public virtual SystemLogMessageCollection FindMessages(DBSession session, Context context, EventType eventType)
		{
			return SecureDelegator.FindMessages(_credentials, session, context, eventType);
		}

		public virtual void OnRegister()
		{
			SecureDelegator.OnRegister();
		}

		public virtual void OnDispose()
		{
			SecureDelegator.OnDispose();
		}

		public virtual void OnRelease()
		{
			SecureDelegator.OnRelease();
		}
	}
}
