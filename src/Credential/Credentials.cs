using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Credential
{
	/// <summary>
	/// Who was authenticated; only Security.Authenticate hands these out.
	/// </summary>
	public sealed class SecurityCredentials
	{
		private readonly string _name;

		internal SecurityCredentials(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}
	}

	/// <summary>
	/// A component's name and password, to be authenticated.
	/// </summary>
	public sealed class ComponentName
	{
		private readonly string _name;
		private readonly string _password;

		public ComponentName(string name, string password)
		{
			_name = name;
			_password = password;
		}

		public string Name
		{
			get { return _name; }
		}

		public string Password
		{
			get { return _password; }
		}
	}

	/// <summary>
	/// Cast into ErrorCode, so the numbers follow on from ErrorCode's own.
	/// </summary>
	public enum CredentialsErrorCode
	{
		NoCredentialsInContext = 101,
		InvalidCredentials = 102
	}

	public sealed class CredentialsNotInContextException : BaseException
	{
		public CredentialsNotInContextException(ErrorCode errorCode)
			: base(errorCode, "No client credentials are set for this thread.")
		{
		}
	}
}
