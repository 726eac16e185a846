namespace Jalmetro.ApplicationServices
{
	/// <summary>
	/// Whether GetTimestamp retrieves the license or the registration timestamp.
	/// </summary>
	public enum TimestampType
	{
		License,
		Registration
	}
}
