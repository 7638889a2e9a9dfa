// Stand-in for Google Cast Remote Display's CastError and CastErrorCode: the last error the manager
// met. The code list holds both spellings that the game compares with.
namespace Google.Cast.RemoteDisplay
{
	public enum CastErrorCode
	{
		Success,
		CANCELED,
		FAILED_TO_START_RECEIVER,
		UPDATE_REQUIRED,
		OperatingSystemNotSupported,
		ServicesUpdateNeeded
	}

	public class CastError
	{
		public CastErrorCode ErrorCode { get; private set; }
		public string Message { get; private set; }

		internal CastError(CastErrorCode errorCode, string message)
		{
			ErrorCode = errorCode;
			Message = message;
		}
	}
}
