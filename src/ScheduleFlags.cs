using System;
namespace Jalmetro.ApplicationServices
{
	/// <summary>
	/// The scheduler and user options; only these two are supported at this time.
	/// </summary>
	[Flags]
	public enum ScheduleFlags
	{
		OptionOfferUpdates = 1,
		OptionOfferNews = 2
	}
}
