using System;

namespace TrackIt.Framework.ErrorHandling
{
	/// <summary>
	/// The framework's error codes. Other enums of codes, such as CredentialsErrorCode, are cast
	/// into this one, so their numbers must not overlap.
	/// </summary>
	public enum ErrorCode
	{
		ComponentInitializationError = 1
	}

	/// <summary>
	/// The base of every framework error; it carries its ErrorCode.
	/// </summary>
	public class BaseException : Exception
	{
		private readonly ErrorCode _errorCode;

		public BaseException(ErrorCode errorCode, string message, Exception innerException = null)
			: base(message, innerException)
		{
			_errorCode = errorCode;
		}

		public ErrorCode ErrorCode
		{
			get { return _errorCode; }
		}
	}
}
