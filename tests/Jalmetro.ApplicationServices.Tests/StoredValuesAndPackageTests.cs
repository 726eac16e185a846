/*
 * Checks values the service stores and reads back, the reading of package files and product
 * descriptions, connection detection and the reported client information. The tests use the
 * fixture's Package and WriteProperties to place files and property lines that the service then
 * reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
namespace Jalmetro.ApplicationServices.Tests
{
	[Collection("SdAppServices")]
	public class StoredValuesAndPackageTests
	{
		[Fact]
		public void Cache_KeepsEachValueUnchanged()
		{
			// An 800-character value and a non-ASCII one must come back unchanged; a key that was
			// never set gives NoData, not NotFound.
			string longValue = new string('z', 800);
			Assert.Equal(Result.Success, SdAppServicesInterop.SetCacheValue("LastUpdateCheck", longValue));
			Assert.Equal(Result.Success, SdAppServicesInterop.SetCacheValue("Greeting", "Grüße, 日本"));
			string value;
			Assert.Equal(Result.Success, SdAppServicesInterop.GetCacheValue("LastUpdateCheck", out value));
			Assert.Equal(longValue, value);
			Assert.Equal(Result.Success, SdAppServicesInterop.GetCacheValue("Greeting", out value));
			Assert.Equal("Grüße, 日本", value);
			Assert.Equal(Result.NoData, SdAppServicesInterop.GetCacheValue("NeverSet", out value));
		}

		[Fact]
		public void StoredCredentials_AreReadBack()
		{
			// The non-ASCII password checks that its encoding survives the round trip.
			Assert.Equal(Result.Success, SdAppServicesInterop.SetStoredCredentials("user@example.com", "pässword"));
			string email, password;
			Assert.Equal(Result.Success, SdAppServicesInterop.GetStoredCredentials(out email, out password));
			Assert.Equal("user@example.com", email);
			Assert.Equal("pässword", password);
		}

		[Fact]
		public void StoredTrialEmail_IsReadBack()
		{
			Assert.Equal(Result.Success, SdAppServicesInterop.SetStoredTrialEmail("trial@example.com"));
			string email;
			Assert.Equal(Result.Success, SdAppServicesInterop.GetStoredTrialEmail(out email));
			Assert.Equal("trial@example.com", email);
		}

		[Fact]
		public void AccountUserName_IsReadBack()
		{
			Assert.Equal(Result.Success, SdAppServicesInterop.SetAccountUserName("Jalmetro User"));
			string userName;
			Assert.Equal(Result.Success, SdAppServicesInterop.GetAccountUserName(out userName));
			Assert.Equal("Jalmetro User", userName);
		}

		[Fact]
		public void DeactivateLocalMachine_LeavesStoredValuesEmpty()
		{
			SdAppServicesInterop.SetCacheValue("Key", "value");
			SdAppServicesInterop.SetStoredCredentials("user@example.com", "password");
			SdAppServicesInterop.SetStoredTrialEmail("trial@example.com");
			SdAppServicesInterop.SetAccountUserName("Jalmetro User");
			// Afterwards the cache, trial email and user name report NoData, while stored
			// credentials still report Success with both parts empty; joining the two parts checks
			// both at once.
			Assert.Equal(Result.Success, SdAppServicesInterop.DeactivateLocalMachine());
			string value, password;
			Assert.Equal(Result.NoData, SdAppServicesInterop.GetCacheValue("Key", out value));
			Assert.Equal(Result.Success, SdAppServicesInterop.GetStoredCredentials(out value, out password));
			Assert.Equal("", value + password);
			Assert.Equal(Result.NoData, SdAppServicesInterop.GetStoredTrialEmail(out value));
			Assert.Equal(Result.NoData, SdAppServicesInterop.GetAccountUserName(out value));
		}

		[Fact]
		public void UserOptions_DefaultToTrueAndAreKeptPerFlag()
		{
			// Options outlast a test, so stored values are cleared first to see the default of
			// true.
			SdAppServicesInterop.DeactivateLocalMachine();
			bool option;
			Assert.Equal(Result.Success, SdAppServicesInterop.GetUserOption(ScheduleFlags.OptionOfferUpdates, out option));
			Assert.True(option);
			Assert.Equal(Result.Success, SdAppServicesInterop.SetUserOption(ScheduleFlags.OptionOfferUpdates, false));
			SdAppServicesInterop.GetUserOption(ScheduleFlags.OptionOfferUpdates, out option);
			Assert.False(option);
			SdAppServicesInterop.GetUserOption(ScheduleFlags.OptionOfferNews, out option);
			Assert.True(option);
			// Several flags read together give false if any of them is false: OfferUpdates false
			// and OfferNews true read as false.
			SdAppServicesInterop.GetUserOption(ScheduleFlags.OptionOfferUpdates | ScheduleFlags.OptionOfferNews, out option);
			Assert.False(option);
		}

		[Fact]
		public void ReadPackageFile_ReadsWholeFilesAndMissesNone()
		{
			// Package turns a name, including a subfolder path, into the file the service reads;
			// the bytes 0 and 255 check that binary content comes back unchanged.
			File.WriteAllText(SdAppServicesFixture.Package("eula.txt"), "End user licence agreement");
			File.WriteAllBytes(SdAppServicesFixture.Package("images/logo.bin"), new byte[] { 0, 1, 2, 255 });
			byte[] data;
			Assert.Equal(Result.Success, SdAppServicesInterop.ReadPackageFile("eula.txt", out data));
			Assert.Equal("End user licence agreement", Encoding.UTF8.GetString(data));
			Assert.Equal(Result.Success, SdAppServicesInterop.ReadPackageFile("images/logo.bin", out data));
			Assert.Equal(new byte[] { 0, 1, 2, 255 }, data);
			Assert.Equal(Result.NotFound, SdAppServicesInterop.ReadPackageFile("missing.txt", out data));
			// A missing file gives NotFound and an empty array, not null, since Assert.Empty would
			// throw on null.
			Assert.Empty(data);
		}

		[Fact]
		public void ReadPackageFileLocalized_PrefersTheProcessLanguage()
		{
			File.WriteAllText(SdAppServicesFixture.Package("welcome.txt"), "Welcome");
			// The test expects the de copy over the root one, so it passes only when the process
			// language resolves to German; a missing name gives NotFound with an empty array.
			File.WriteAllText(SdAppServicesFixture.Package("de/welcome.txt"), "Willkommen, schön");
			byte[] data;
			Assert.Equal(Result.Success, SdAppServicesInterop.ReadPackageFileLocalized("welcome.txt", out data));
			Assert.Equal("Willkommen, schön", Encoding.UTF8.GetString(data));
			Assert.Equal(Result.NotFound, SdAppServicesInterop.ReadPackageFileLocalized("missing.txt", out data));
			Assert.Empty(data);
		}

		[Fact]
		public void ProductDescriptions_AreFoundAndWalked()
		{
			// The products file holds one id=description line per product; lookups by id and the
			// walk follow it, with the walk going in file order and ending on NoMoreData rather
			// than NoMoreProperties.
			File.WriteAllLines(SdAppServicesFixture.Package("products"), new[] { "1234=Jalmetro Test", "5678=Jalmetro Tools" });
			string description;
			Assert.Equal(Result.Success, SdAppServicesInterop.GetProductDescription(5678, out description));
			Assert.Equal("Jalmetro Tools", description);
			Assert.Equal(Result.NotFound, SdAppServicesInterop.GetProductDescription(42, out description));
			var walked = new List<string>();
			int productId;
			Result res = SdAppServicesInterop.GetFirstProductDescription(out productId, out description);
			while (res == Result.Success)
			{
				walked.Add(productId + "=" + description);
				res = SdAppServicesInterop.GetNextProductDescription(out productId, out description);
			}
			Assert.Equal(Result.NoMoreData, res);
			Assert.Equal(new[] { "1234=Jalmetro Test", "5678=Jalmetro Tools" }, walked);
		}

		[Fact]
		public void DetectConnection_TellsWhetherTheServerListens()
		{
			// Port 0 lets the system pick a free port, which is then written into the Server
			// property; after the listener stops, DetectConnection still succeeds but reports
			// false.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			SdAppServicesFixture.WriteProperties("Server=http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
			bool connected;
			Assert.Equal(Result.Success, SdAppServicesInterop.DetectConnection(out connected));
			Assert.True(connected);
			listener.Stop();
			Assert.Equal(Result.Success, SdAppServicesInterop.DetectConnection(out connected));
			Assert.False(connected);
		}

		[Fact]
		public void ClientInformation_IsReported()
		{
			SdAppServicesFixture.WriteProperties("Server=http://localhost:8080/sas/", "Affiliate=partner-7");
			string text;
			Assert.Equal(Result.Success, SdAppServicesInterop.GetAffiliate(out text));
			Assert.Equal("partner-7", text);
			Assert.Equal(Result.Success, SdAppServicesInterop.GetSASVersion(out text));
			Assert.NotEmpty(text);
			Assert.Equal(Result.Success, SdAppServicesInterop.GetSurveyUrl(out text));
			Assert.Equal("http://localhost:8080/sas/survey?product=Jalmetro Test&version=2.1.0.0", text);
			Assert.Equal(Result.Success, SdAppServicesInterop.GetSignatureLocation(out text));
			// The signature location is built under HOME from Documents, the company name and then
			// Signatures.
			Assert.Equal(Environment.GetEnvironmentVariable("HOME") + "/Documents/Jalmetro/Signatures", text);
			// Writing no lines clears the package properties, so Affiliate gives NoData.
			SdAppServicesFixture.WriteProperties();
			Assert.Equal(Result.NoData, SdAppServicesInterop.GetAffiliate(out text));
		}
	}
}
