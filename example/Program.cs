/*
 * Initializes the services, starts the scheduler offering updates and news, prints each
 * client-side property through a first/next walk, then stops the scheduler, printing every call's
 * Result.
 */
using System;
namespace Jalmetro.ApplicationServices.Example
{
	/// <summary>
	/// Starts the services on the stand-in native library and prints every client-side property.
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			Console.WriteLine("Initialize: " + SdAppServicesInterop.Initialize(1234, "Jalmetro Example", "Jalmetro", "1.0.0.0"));
			Console.WriteLine("StartScheduler: " + SdAppServicesInterop.StartScheduler(ScheduleFlags.OptionOfferUpdates | ScheduleFlags.OptionOfferNews));
			string key, value;
			Result res = SdAppServicesInterop.GetFirstProperty(out key, out value);
			// Any result other than Success ends the walk, and that final result is printed after
			// it.
			while (res == Result.Success)
			{
				Console.WriteLine("  " + key + " = " + value);
				res = SdAppServicesInterop.GetNextProperty(out key, out value);
			}
			Console.WriteLine("Properties: " + res);
			Console.WriteLine("StopScheduler: " + SdAppServicesInterop.StopScheduler());
		}
	}
}
