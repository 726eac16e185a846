/*
 * Checks each refused licence call's result and error message, the offline request files, the
 * status getters and the file log. All the test classes share the SdAppServices xUnit collection,
 * so they run one at a time over one service state, and tests that need empty stored values call
 * DeactivateLocalMachine first.
 */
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
			// Both callbacks must count three events, from the scheduler start, the deactivation
			// and the refused verification, so a second callback is added alongside the first
			// rather than replacing it.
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

		/// <summary>
		/// A refusal must come back as ActivationStatusCode, and the custom error message read
		/// straight after it must name both the refused call and the email the call was made with.
		/// </summary>
		private static void AssertRefused(Result result, string call, string email)
		{
			Assert.Equal(Result.ActivationStatusCode, result);
			string message;
			Assert.Equal(Result.Success, SdAppServicesInterop.GetCustomErrorMessage(out message));
			Assert.Contains(call, message);
			Assert.Contains(email, message);
		}

		[Fact]
		public void Activation_IsRefusedNamingTheCallAndEmail()
		{
			string file = Path.GetTempFileName();
			Assert.Equal(Result.Success, SdAppServicesInterop.SaveOfflineSerialActivationFile("offline@example.com", "SERIAL-1", file));
			AssertRefused(SdAppServicesInterop.StartTrial("trial@example.com"), "StartTrial", "trial@example.com");
			AssertRefused(SdAppServicesInterop.ActivateSerial("serial@example.com", "SERIAL-1"), "ActivateSerial", "serial@example.com");
			AssertRefused(SdAppServicesInterop.OfflineActivate(file), "OfflineActivate", "offline@example.com");
			AssertRefused(SdAppServicesInterop.DeactivateRegistration("serial@example.com", "SERIAL-1", null), "DeactivateRegistration", "serial@example.com");
			AssertRefused(SdAppServicesInterop.ActivateAccount("account@example.com", "secret"), "ActivateAccount", "account@example.com");
			var request = new SdAppServicesInterop.ActivationRequest();
			AssertRefused(SdAppServicesInterop.VerifyActivation(ref request), "VerifyActivation", "account@example.com");
			AssertRefused(SdAppServicesInterop.ValidateLicense(), "ValidateLicense", "account@example.com");
			string email;
			Assert.Equal(Result.Success, SdAppServicesInterop.GetStoredTrialEmail(out email));
			Assert.Equal("account@example.com", email);
			// Empty arguments and a missing file are rejected with InvalidArgument and NotFound
			// rather than the refusal result.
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
			// Clearing stored values first removes any trial email an earlier test left, so the
			// token is NoData until an email is stored; after that, the token starts with the
			// product id and a dash.
			SdAppServicesInterop.DeactivateLocalMachine();
			Assert.Equal(Result.NoData, SdAppServicesInterop.GetTrialRequestToken(out text));
			SdAppServicesInterop.SetStoredTrialEmail("trial@example.com");
			Assert.Equal(Result.Success, SdAppServicesInterop.GetTrialRequestToken(out text));
			Assert.StartsWith("1234-", text);
		}

		[Fact]
		public void FileLog_GetsALinePerLicenceCallWithoutPasswords()
		{
			// Each licence call adds a log line of call name, email and result separated by
			// spaces; an empty log path is refused.
			string log = SdAppServicesFixture.NewLog();
			SdAppServicesInterop.ActivateAccount("account@example.com", "pw-secret");
			string text = File.ReadAllText(log);
			Assert.Contains("ActivateAccount account@example.com ActivationStatusCode", text);
			Assert.DoesNotContain("pw-secret", text);
			Assert.Equal(Result.InvalidArgument, SdAppServicesInterop.AddFileLog(""));
		}
	}
}
