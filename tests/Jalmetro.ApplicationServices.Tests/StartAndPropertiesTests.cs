/*
 * Checks the one Initialize done through the shared fixture, the scheduler start and stop, and
 * reading client-side and package properties by key and by a first/next walk.
 */
using System.Collections.Generic;
using Xunit;
namespace Jalmetro.ApplicationServices.Tests
{
	[Collection("SdAppServices")]
	public class StartAndPropertiesTests
	{
		private readonly SdAppServicesFixture mFixture;

		public StartAndPropertiesTests(SdAppServicesFixture fixture)
		{
			mFixture = fixture;
		}

		[Fact]
		public void Start_InitializesOnceAndRunsTheScheduler()
		{
			Assert.Equal(Result.Success, mFixture.InitializeResult);
			// Calling Initialize again with product id 0 is refused as InvalidArgument.
			Assert.Equal(Result.InvalidArgument, SdAppServicesInterop.Initialize(0, "Jalmetro Test", "Jalmetro", "2.1.0.0"));
			Assert.Equal(Result.Success, SdAppServicesInterop.StartScheduler(ScheduleFlags.OptionOfferUpdates | ScheduleFlags.OptionOfferNews));
			Assert.Equal(Result.Success, SdAppServicesInterop.StopScheduler());
		}

		[Fact]
		public void GetProperty_ReadsClientAndPackageProperties()
		{
			// A 600-character value checks that long package values come back whole.
			string longValue = new string('x', 600);
			SdAppServicesFixture.WriteProperties("Channel=beta", "Long=" + longValue);
			string value;
			Assert.Equal(Result.Success, SdAppServicesInterop.GetProperty("ProductName", out value));
			Assert.Equal("Jalmetro Test", value);
			Assert.Equal(Result.Success, SdAppServicesInterop.GetProperty("Channel", out value));
			Assert.Equal("beta", value);
			Assert.Equal(Result.Success, SdAppServicesInterop.GetProperty("Long", out value));
			Assert.Equal(longValue, value);
			Assert.Equal(Result.NotFound, SdAppServicesInterop.GetProperty("Missing", out value));
			// A missing key returns NotFound and sets value to an empty string, not null.
			Assert.Equal("", value);
		}

		[Fact]
		public void PropertyWalk_ReturnsEveryPropertyOnceInOrder()
		{
			string longValue = new string('y', 700);
			SdAppServicesFixture.WriteProperties("Server=http://localhost/", "Long=" + longValue, "Greeting=Grüße, 日本");
			// The four client properties set by Initialize come first, then the package properties
			// in the order written, with the non-ASCII value unchanged.
			var expected = new List<string> { "ProductId=1234", "ProductName=Jalmetro Test", "CompanyName=Jalmetro",
				"ProductVersion=2.1.0.0", "Server=http://localhost/", "Long=" + longValue, "Greeting=Grüße, 日本" };
			var walked = new List<string>();
			string key, value;
			Result res = SdAppServicesInterop.GetFirstProperty(out key, out value);
			while (res == Result.Success)
			{
				walked.Add(key + "=" + value);
				res = SdAppServicesInterop.GetNextProperty(out key, out value);
			}
			// The walk ends with NoMoreProperties, not a failure code.
			Assert.Equal(Result.NoMoreProperties, res);
			Assert.Equal(expected, walked);
		}
	}
}
