namespace Jalmetro.ApplicationServices
{
	/// <summary>
	/// The result of every call into the native SdAppServices library.
	/// </summary>
	public enum Result
	{
		Success = 0,
		InvalidArgument,
		OutOfMemroryError,
		InitFailed,
		NotInitialized,
		NoMoreProperties,
		BufferToSmall,
		UnknownError,
		NoData,
		TimedOut,
		NoMoreRequest,
		NotFound,
		NoMoreData,
		ActivationStatusCode
	}
}
