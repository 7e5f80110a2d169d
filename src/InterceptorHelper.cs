using System;

using TrackIt.Core.Configuration;

using TrackIt.Utility.Common.Logging;
using TrackIt.Utility.Common;

using TrackIt.Framework.ErrorHandling;

using System.Diagnostics;

namespace TrackIt.Core.SystemLog.SystemLogImpl
{
	[DebuggerNonUserCode]
	internal static class InterceptorHelper
	{
		private static object _interceptorCreationLock = new object();
		private static Type _interceptorClassReflectedType = null;
		private static volatile bool _interceptorClassInitialized = false;

        public static SystemLogInterceptor GetInterceptorInstance()
        {
			SystemLogInterceptor interceptorInstance = null;
			string interceptorClassName;

			// ONLY create once per component (shared across all instances)
			if (!_interceptorClassInitialized)
			{
				lock (_interceptorCreationLock)
				{
					if (!_interceptorClassInitialized)
					{
						// Only do this shared initialization once
						try
						{
							interceptorClassName = SystemLog.ConfigurationManager.DeploymentSpec.InterceptorClass;

							// An empty or missing class name is not an error; the default
							// SystemLogInterceptor is used.
							if (ValueUtility.IsNotEmptyOrNullString(interceptorClassName))
							{
								_interceptorClassReflectedType = Type.GetType(interceptorClassName);

								if (_interceptorClassReflectedType == null)
								{
									throw new SystemLogException(ErrorCode.ComponentInitializationError, 
										"Service Interceptor type: " + interceptorClassName);
								}
							}
						}
						catch (BaseException)
						{
							throw;
						}
						catch (Exception e)
						{
							throw new SystemLogException(e, ErrorCode.ComponentInitializationError, 
								"Service Interceptor");
						}

						// Set last so other threads never see the flag before the type is looked up;
						// a failed lookup leaves it unset, and the next call fails the same way.
						_interceptorClassInitialized = true;
					}
				}
			}

			// Initialize the instance
			if (_interceptorClassReflectedType != null)
			{
				// A new interceptor is created on every call; only the type lookup is shared.
				interceptorInstance = (SystemLogInterceptor)Activator.CreateInstance(_interceptorClassReflectedType);
			}
			else
			{
				interceptorInstance = new SystemLogInterceptor();
			}

			return interceptorInstance;
        }
    }
}
