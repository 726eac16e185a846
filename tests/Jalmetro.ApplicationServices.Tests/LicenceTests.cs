using System;
using System.IO;
using Xunit;
namespace Jalmetro.ApplicationServices.Tests
{
	/// <summary>
	/// The licence server stand-in refuses every activation: each call is tried and seen refused.
	/// </summary>
	[Collection("SdAppServices")]
	public class LicenceTests
	{
		[Fact]
		public void LicenseChangeCallbacks_AreEachCalledOncePerEvent()
		{
			int first = 0, second = 0;
			Assert.Equal(Result.Success, SdAppServicesInterop.SetLicenseChangeCallback(() => first++));
			Assert.Equal(Result.Success, SdAppServicesInterop.SetLicenseChangeCallback(() => second++));
			SdAppServicesInterop.StartScheduler(ScheduleFlags.OptionOfferUpdates);
			SdAppServicesInterop.DeactivateLocalMachine();
			var request = new SdAppServicesInterop.ActivationRequest { productId = 1234 };
			Assert.Equal(Result.ActivationStatusCode, SdAppServicesInterop.VerifyActivation(ref request));
			Assert.Equal(3, first);
			Assert.Equal(3, second);
		}

		[Fact]
		public void Activation_IsRefusedNamingTheCallAndEmail()
		{
			string file = Path.GetTempFileName();
			Assert.Equal(Result.Success, SdAppServicesInterop.SaveOfflineSerialActivationFile("offline@example.com", "SERIAL-1", file));
			var request = new SdAppServicesInterop.ActivationRequest();
			var calls = new Tuple<string, string, Func<Result>>[]
			{
				Tuple.Create("StartTrial", "trial@example.com", (Func<Result>)(() => SdAppServicesInterop.StartTrial("trial@example.com"))),
				Tuple.Create("ActivateSerial", "serial@example.com", (Func<Result>)(() => SdAppServicesInterop.ActivateSerial("serial@example.com", "SERIAL-1"))),
				Tuple.Create("OfflineActivate", "offline@example.com", (Func<Result>)(() => SdAppServicesInterop.OfflineActivate(file))),
				Tuple.Create("DeactivateRegistration", "serial@example.com", (Func<Result>)(() => SdAppServicesInterop.DeactivateRegistration("serial@example.com", "SERIAL-1", null))),
				Tuple.Create("ActivateAccount", "account@example.com", (Func<Result>)(() => SdAppServicesInterop.ActivateAccount("account@example.com", "secret"))),
				Tuple.Create("VerifyActivation", "account@example.com", (Func<Result>)(() => SdAppServicesInterop.VerifyActivation(ref request))),
				Tuple.Create("ValidateLicense", "account@example.com", (Func<Result>)SdAppServicesInterop.ValidateLicense),
			};
			string text;
			foreach (var call in calls)
			{
				Assert.Equal(Result.ActivationStatusCode, call.Item3());
				Assert.Equal(Result.Success, SdAppServicesInterop.GetCustomErrorMessage(out text));
				Assert.Contains(call.Item1, text);
				Assert.Contains(call.Item2, text);
			}
			Assert.Equal(Result.Success, SdAppServicesInterop.GetStoredTrialEmail(out text));
			Assert.Equal("account@example.com", text);
			Assert.Equal(Result.InvalidArgument, SdAppServicesInterop.StartTrial(""));
			Assert.Equal(Result.InvalidArgument, SdAppServicesInterop.ActivateSerial("serial@example.com", ""));
			Assert.Equal(Result.NotFound, SdAppServicesInterop.OfflineActivate(file + ".missing"));
		}

		[Fact]
		public void OfflineActivationRequests_NameProductAndEmailButNoPassword()
		{
			string account = Path.GetTempFileName(), serial = Path.GetTempFileName();
			Assert.Equal(Result.Success, SdAppServicesInterop.SaveOfflineAccountActivationFile("account@example.com", "pw-secret", account));
			Assert.Equal(Result.Success, SdAppServicesInterop.SaveOfflineSerialActivationFile("serial@example.com", "SERIAL-2", serial));
			string text = File.ReadAllText(account);
			Assert.Contains("ProductId=1234", text);
			Assert.Contains("ProductVersion=2.1.0.0", text);
			Assert.Contains("Email=account@example.com", text);
			Assert.DoesNotContain("pw-secret", text);
			Assert.Contains("Serial=SERIAL-2", File.ReadAllText(serial));
		}

		[Fact]
		public void LicenceStatus_HasNoActivationAndATokenOnlyForATrialEmail()
		{
			string text;
			int activationId;
			bool autoRenew;
			long time;
			Assert.Equal(Result.NoData, SdAppServicesInterop.GetActivationType(out text));
			Assert.Equal(Result.NoData, SdAppServicesInterop.GetActivationInfo(out activationId, out autoRenew));
			Assert.Equal(Result.NoData, SdAppServicesInterop.GetTimestamp(1234, TimestampType.License, out time));
			Assert.Equal(Result.NoData, SdAppServicesInterop.GetTimestamp(1234, TimestampType.Registration, out time));
			SdAppServicesInterop.DeactivateLocalMachine();
			Assert.Equal(Result.NoData, SdAppServicesInterop.GetTrialRequestToken(out text));
			SdAppServicesInterop.SetStoredTrialEmail("trial@example.com");
			Assert.Equal(Result.Success, SdAppServicesInterop.GetTrialRequestToken(out text));
			Assert.StartsWith("1234-", text);
		}

		[Fact]
		public void FileLog_GetsALinePerLicenceCallWithoutPasswords()
		{
			string log = SdAppServicesFixture.NewLog();
			SdAppServicesInterop.ActivateAccount("account@example.com", "pw-secret");
			string text = File.ReadAllText(log);
			Assert.Contains("ActivateAccount account@example.com ActivationStatusCode", text);
			Assert.DoesNotContain("pw-secret", text);
			Assert.Equal(Result.InvalidArgument, SdAppServicesInterop.AddFileLog(""));
		}
	}
}
