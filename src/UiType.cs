namespace Jalmetro.ApplicationServices
{
	/// <summary>
	/// How a UiDefinition is shown: in the default browser, or hosted in a window inside the
	/// caller's owner window.
	/// </summary>
	public enum UiType
	{
		Browser,
		Hosted
	}
}
