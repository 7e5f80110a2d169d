using System;
using System.Diagnostics;

using TrackIt.Core.BOM.SystemLog;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;

using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;

using Stopwatch = TrackIt.Utility.Common.Stopwatch;

namespace TrackIt.Core.SystemLog.SystemLogImpl
{
	/// <summary>
	/// Local "wrapper" class for component interaction allows rest of the system to focus on the standard API
	/// for the SystemLog component, without worrying about InstanceCreationStrategy or existence of RPC versions of components.
	/// 
	/// NOTE --> THIS WRAPPER DOES NOT PERFORM ANY SECURITY CREDENTIALS AUTHENTICATION
	/// 
	/// </summary>
	[DebuggerNonUserCode]
	public sealed class SystemLogLocal : SystemLog
	{

		#region Static members
		private static string ImplementationClassName;
		private static InstanceInformation InstanceInfo;
		private static object ObjectLock = new object();
		/// <summary>
		/// Shared by all SystemLogLocal instances in the process and set up once under ObjectLock.
		/// </summary>
		private static IInstanceCreationStrategy CreationStrategy = null;
		private static bool IsCreationStrategyInitialized = false;
		/// <summary>
		/// Static, so after one failure is logged, later failures from any instance are suppressed
		/// until a call succeeds.
		/// </summary>
		private static bool _logOnDisposeError = true;
		private static bool _logOnReleaseError = true;
		#endregion

		#region Object members
		//----------------------------------------------------------------------
		// Member fields 
		//----------------------------------------------------------------------
		private bool _disposed = false;        // to detect redundant calls. So the cleanup code is not called more than once.
		private SecurityCredentials _credentials;
		private SystemLogInterceptor _interceptor;
		private AbstractSystemLogObserver _observer;

		//----------------------------------------------------------------------
		// Constructors/Finalizers
		//----------------------------------------------------------------------
		public SystemLogLocal()
		{ }

		/// <summary>
		/// The finalizer only disposes the interceptor; managed-versus-unmanaged is not
		/// distinguished.
		/// </summary>
		~SystemLogLocal() // Finalization pattern set out in the MSDN Design Guidelines
		{
			Dispose(false);
		}
		#endregion

		// Lifecycle methods
		#region Published API Methods
		//----------------------------------------------------------------------
		// Public methods
		//----------------------------------------------------------------------
		public override AbstractSystemLogObserver Observer
		{
			get { return this._observer; }
			set { this._observer = value; }
		}

		/// <summary>
		/// Returns the host name of the machine.
		/// </summary>
		public override String Host
		{
			get { return System.Environment.MachineName; }
			set { }
		}

		/// <summary>
		/// Not applicable.
		/// </summary>
		public override int Port
		{
			get { return -1; }
			set { }
		}

		public override InstanceInformation GetInstanceInformation()
		{
			// Built once and cached for the process; ImplementationClassName is whatever was
			// loaded at the time of the first call.
			if (null == InstanceInfo)
			{
				InstanceInfo = new InstanceInformation
					(
						"N/A",
						"SystemLog",
						"Component",
						"N/A",
						"localhost",
						"N/A", // host URL not set
						"N/A",  // no port num
						ImplementationClassName,
						ComponentInstanceType.Unknown.ToString(),
						ImplementationAssemblyVersion
					);
			}

			return InstanceInfo;
		}

		private string ImplementationAssemblyVersion
		{
			get
			{
				if (_implementationAssemblyVersion == null)
				{
					_implementationAssemblyVersion = SystemUtility.GetAssemblyVersionAsString(this);
				}

				return _implementationAssemblyVersion;
			}
		}

		/// <summary>
		/// Dispose of the current object.
		/// </summary>
		public override void Dispose()
		{
			Dispose(true);

			// overhang --> if for some strange reason the developer still instantiates this object without using the Singleton
			// factory method (illegal), and our finalizer doesn't fire, we don't want to double count the dispose of obj. 
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes of internal resources.
		/// </summary>
		/// <param name="disposeManagedResources"></param>
		private void Dispose(bool disposeManagedResources)
		{
			// Check to see if Dispose has already been called.
			if (!_disposed)
			{
				// Call the appropriate methods to clean up resources here.
				OnDispose();

				// The flag is set after OnDispose, so two threads disposing at once may both run
				// it.
				_disposed = true; // we don't want to try and dispose twice
				// Note that this is not thread safe
			}

		}
		/// <summary>
		/// Initialize the client. Initializes separately per instance. 
		/// </summary>
		/// <param name="initData">InitData arg allows flexible creation of object, without burdening Framework code.</param>
		public override void OnInit(object initData)
		{
			// initData must be SecurityCredentials or null; any other type throws
			// InvalidCastException, which is wrapped as an initialization error.
			try
			{
				_credentials = (SecurityCredentials)initData;
				InitializeInterceptorInstance();
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SystemLogException(e, ErrorCode.ComponentInitializationError, "SystemLogLocal");
			}
		}


		/// <summary>
		/// Reinitializes the singleton implementation instance, if one is in use.
		/// </summary>
		/// <param name="initData"></param>
		public override void OnReinit(object initData)
		{
			// Only the singleton strategy has one shared impl to reinitialize; with other
			// strategies nothing happens here.
			if (IsCreationStrategyInitialized && CreationStrategy is SingletonInstanceCreationStrategy)
			{
				lock (ObjectLock)
				{
					SystemLogImpl impl = (SystemLogImpl)CreationStrategy.GetInstance(ImplementationClassName);
					impl.OnReinit(_credentials);
				}
			}
		}

		/// <summary>
		/// Initialize the underlying interceptor to proxy calls to the actual implementation
		/// class.
		/// </summary>
		private void InitializeInterceptorInstance()
		{
			SystemLogImpl implementation = GetImplementationInstance();
			// Each SystemLogLocal gets its own delegator and interceptor even when the impl behind
			// them is shared.
			ISystemLogSecureDelegator delegator = new SystemLogSecure(implementation);

			_interceptor = InterceptorHelper.GetInterceptorInstance();
			_interceptor.OnInit(_credentials);
			_interceptor.SecureDelegator = delegator;
		}

		private SystemLogImpl GetImplementationInstance()
		{
			SystemLogImpl impl = null;
			InstanceCreationStrategyType instanceCreationStrategyType = ConfigurationManager.DeploymentSpec.InstanceCreationStrategy;

			if (!IsCreationStrategyInitialized)
			{
				lock (ObjectLock)
				{
					// Double-checked so the configuration is read and the strategy created only
					// once, by the first caller.
					if (!IsCreationStrategyInitialized)
					{
						ImplementationClassName = ConfigurationManager.DeploymentSpec.ImplementationClass;

						ConfigurationSection frameworkConfigurationSection = RampComponentConfiguration.GetComponentFrameworkConfigurationSection();

						// The parameter name is the strategy enum name plus
						// "InstanceCreationStrategy"; for example a value named Singleton looks up
						// "SingletonInstanceCreationStrategy".
						string strategyClass = frameworkConfigurationSection.GetParameter(Enum.GetName(
							typeof(InstanceCreationStrategyType), instanceCreationStrategyType) + "InstanceCreationStrategy").GetAttribute("Class").Value;
						// Type.GetType returns null for an unknown class name, and CreateInstance
						// then throws on that null.
						Type type = Type.GetType(strategyClass);
						CreationStrategy = (IInstanceCreationStrategy)Activator.CreateInstance(type);

						Log.Debug(ServiceLoggingCategory, "Using " + CreationStrategy + " to obtain instance of SystemLogImpl");
					}

					if (null == CreationStrategy)
					{
						throw new SystemLogException(ErrorCode.ComponentInitializationError, "SystemLog Strategy");
					}

					// The singleton impl is initialized once here, under the lock, with the first
					// caller's credentials.
					if (CreationStrategy is SingletonInstanceCreationStrategy)
					{
						impl = (SystemLogImpl)CreationStrategy.GetInstance(ImplementationClassName);
						impl.OnInit(_credentials);
					}

					// Set last so other threads never see the flag before CreationStrategy is
					// assigned.
					IsCreationStrategyInitialized = true;
				}
			}

			if (impl == null)
			{
				// Later calls and the non-singleton strategies obtain the instance here; only the
				// always-create strategy needs OnInit on each new instance.
				impl = (SystemLogImpl)CreationStrategy.GetInstance(ImplementationClassName);

				if (CreationStrategy is AlwaysCreateInstanceCreationStrategy)
				{
					impl.OnInit(_credentials);
				}
			}

			impl.CreationStrategyType = instanceCreationStrategyType;

			return impl;
		}

		/// <summary>
		/// Registers the underlying interceptor.
		/// </summary>
		public override void OnRegister()
		{
			try
			{
				lock (ObjectLock)
				{
					_interceptor.OnRegister();
				}
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new SystemLogException(e);
			}
		}

		/// <summary>
		/// Performs any cleanup related to the underlying interceptor.
		/// 
		/// NOTE --> This method is also called during Finalizer execution.
		/// </summary>
		public override void OnDispose()
		{
			try
			{
				try
				{
					lock (ObjectLock)
					{
						if (null != _interceptor)
						{
							_interceptor.OnDispose();
						}

						// A successful dispose re-enables warning on the next failure.
						_logOnDisposeError = true;
					}
				}
				catch (Exception e)
				{
					if (_logOnDisposeError == true)
					{
						Log.Warn(ServiceLoggingCategory, "Problems disposing Local Wrapper. Details: " + e.Message);
						_logOnDisposeError = false;
					}
				}
			}
			finally
			{
				// breaks reference b/w the dispose object and the finalizer, so memory can be released
				_interceptor = null;
				// Cleared in finally so the references are dropped even if the interceptor's
				// OnDispose throws.
				Observer = null;
			}
		}

		public override void OnRelease()
		{
			try
			{
				lock (ObjectLock)
				{
					if (null != _interceptor)
					{
						_interceptor.OnRelease();
					}

					_logOnReleaseError = true;
				}
			}
			catch (Exception e)
			{
				if (_logOnReleaseError == true)
				{
					Log.Warn(ServiceLoggingCategory, "Problems releasing Local Wrapper. Details: " + e.Message);
					_logOnReleaseError = false;
				}
			}
		}

		/// <summary>
		/// API method invocation for creation of the particular system log message.
		/// </summary>
		/// <param name="message"></param>
		public override void Create(SystemLogMessage message)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);
				if (null != Observer)
				{
					Observer.PreCreate(message);
				}

				// Throws NullReferenceException, wrapped as SystemLogException, if OnInit was not
				// called or the object was disposed.
				_interceptor.Create(message);

				if (null != Observer)
				{
					Observer.PostCreate(message);
				}

				Log.TraceOut(ServiceLoggingCategory, sw);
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

		/// <summary>
		/// This method is only meant for super-users or maintenance personnel.
		/// </summary>
		/// <param name="context">the context for which to purge all entries</param>
		/// <returns>integer indicating # of entries deleted</returns>
		public override int Purge(Context context)
		{
			int rows;
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);
				if (null != Observer)
				{
					Observer.PrePurge(context);
				}

				rows = _interceptor.Purge(context);

				if (null != Observer)
				{
					// Post hooks run only on success; an exception skips them and the TraceOut
					// call.
					Observer.PostPurge(context);
				}

				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception ae)
			{
				throw new SystemLogException(ae);
			}

			return rows;
		}

		/// <summary>
		/// API method invocation for retrieval of the particular system log message.
		/// </summary>
		/// <param name="session">the DBSession to use</param>
		/// <param name="id">the primary key for the system message</param>
		/// <returns>
		/// a <c>SystemLogMessage</c> object
		/// </returns>
		public override SystemLogMessage GetMessage(DBSession session, Object id)
		{
			SystemLogMessage msg;
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);
				if (null != Observer)
				{
					Observer.PreGetMessage(session, id);
				}

				msg = _interceptor.GetMessage(session, id);

				if (null != Observer)
				{
					Observer.PostGetMessage(session, id);
				}

				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception ae)
			{
				throw new SystemLogException(ae);
			}

			return msg;
		}
        
		/// <summary>
		/// API method invocation for finding the system log messages of a context.
		/// </summary>
		/// <param name="session">the DBSession to use</param>
		/// <param name="context">the related application associated with this log message</param>
		/// <returns>
		/// a <c>SystemLogMessageCollection</c> object
		/// </returns>
		public override SystemLogMessageCollection FindMessages(DBSession session, Context context)
		{
			SystemLogMessageCollection msgs;
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);
				if (null != Observer)
				{
					Observer.PreFindMessages(session, context);
				}

				msgs = _interceptor.FindMessages(session, context);

				if (null != Observer)
				{
					Observer.PostFindMessages(session, context);
				}

				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception ae)
			{
				throw new SystemLogException(ae);
			}

			return msgs;
		}

		/// <summary>
		/// API method invocation for finding the system log messages of a context and event type.
		/// </summary>
		/// <param name="session">the DBSession to use</param>
		/// <param name="context">the related application associated with this log message</param>
		/// <param name="eventType">the event type to find</param>
		/// <returns>
		/// a <c>SystemLogMessageCollection</c> object
		/// </returns>
		public override SystemLogMessageCollection FindMessages(DBSession session, Context context, 
			EventType eventType)
		{
			SystemLogMessageCollection msgs;
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);
				if (null != Observer)
				{
					Observer.PreFindMessages(session, context, eventType);
				}

				msgs = _interceptor.FindMessages(session, context, eventType);

				if (null != Observer)
				{
					Observer.PostFindMessages(session, context, eventType);
				}

				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception ae)
			{
				throw new SystemLogException(ae);
			}

			return msgs;
		}
		#endregion

		#region Other private methods
		//----------------------------------------------------------------------
		// Private methods
		//----------------------------------------------------------------------
		private string _implementationAssemblyVersion = null;
		#endregion
	}
}
