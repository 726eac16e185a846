namespace Jalmetro.ApplicationServices
{
	/// <summary>
	/// The callbacks a caller hands to SdAppServicesInterop.
	/// </summary>
	public static class Sas
	{
		/// <summary>
		/// Called whenever the license state is worked out anew.
		/// </summary>
		public delegate void LicenseChangedDelegate();

		/// <summary>
		/// Called with the progress of an update download, and once more with complete set at its end.
		/// </summary>
		public delegate void DownloadUpdateDelegate(bool complete, ulong downloaded, ulong totalBytes);
	}
}
