/*
 * Checks a component's password by recomputing it from the name and comparing. On a match it
 * returns credentials carrying that name. Otherwise it throws a BaseException whose code is
 * CredentialsErrorCode.InvalidCredentials cast into ErrorCode. The factory hands out a new
 * instance per call.
 */
using System;

using TrackIt.Core.Credential;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Encryption;

namespace TrackIt.Core.Security
{
	/// <summary>
	/// Authenticates components by the password derived from their name.
	/// </summary>
	public sealed class Security : IDisposable
	{
		public SecurityCredentials Authenticate(ComponentName componentName)
		{
			if (componentName.Password != ComponentEncryption.CreateComponentPassword(componentName.Name))
			{
				throw new BaseException((ErrorCode)CredentialsErrorCode.InvalidCredentials,
					"Authentication failed for component " + componentName.Name);
			}

			return new SecurityCredentials(componentName.Name);
		}

		public void Dispose()
		{
		}
	}

	public static class SecurityFactory
	{
		public static Security GetInstance()
		{
			return new Security();
		}
	}
}
