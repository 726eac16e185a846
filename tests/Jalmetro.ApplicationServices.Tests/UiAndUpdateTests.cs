/*
 * Checks how UI keys become UI definitions and that each UI call is logged. Also checks the update
 * check, the download with progress and the install, which all report NoData until an Update
 * property names a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
namespace Jalmetro.ApplicationServices.Tests
{
	[Collection("SdAppServices")]
	public class UiAndUpdateTests
	{
		[Fact]
		public void GetUiDefinition_FollowsTheKey()
		{
			// A plain key is appended to the Server URL with type Browser, zero sizes and
			// alwaysOnTop false.
			SdAppServicesFixture.WriteProperties("Server=http://localhost:8080/");
			var ui = new SdAppServicesInterop.UiDefinition();
			Assert.Equal(Result.Success, SdAppServicesInterop.GetUiDefinition("licenses/eula.htm", ref ui));
			Assert.Equal("http://localhost:8080/licenses/eula.htm", ui.url);
			Assert.Equal(UiType.Browser, ui.type);
			Assert.Equal(0, ui.width);
			Assert.False(ui.alwaysOnTop);
			// A key in angle brackets carries options as a query: the URL keeps only the path
			// before the question mark, each number goes to its field, alwaysOnTop=1 gives true
			// and type=hosted gives Hosted.
			Assert.Equal(Result.Success, SdAppServicesInterop.GetUiDefinition(
				"<admin/buy/serial.aspx?width=640&height=480&timeoutSeconds=30&titleBarHeight=24&alwaysOnTop=1&type=hosted>", ref ui));
			Assert.Equal("http://localhost:8080/admin/buy/serial.aspx", ui.url);
			Assert.Equal(UiType.Hosted, ui.type);
			Assert.Equal(new[] { 640, 480, 30, 24 }, new[] { ui.width, ui.height, ui.timeoutSeconds, ui.titleBarHeight });
			Assert.True(ui.alwaysOnTop);
			Assert.Equal(Result.InvalidArgument, SdAppServicesInterop.GetUiDefinition("", ref ui));
		}

		[Fact]
		public void ShowUi_LogsEachUrl()
		{
			// Each shown URL adds a log line of call name, URL and result; an empty URL is
			// refused.
			string log = SdAppServicesFixture.NewLog();
			Assert.Equal(Result.Success, SdAppServicesInterop.ShowUi("http://localhost/licenses/eula.htm"));
			Assert.Equal(Result.Success, SdAppServicesInterop.ShowUiAsync("http://localhost/news.htm"));
			Assert.Equal(Result.Success, SdAppServicesInterop.ShowHostedUi("http://localhost/admin/buy/serial.aspx", IntPtr.Zero));
			Assert.Equal(Result.InvalidArgument, SdAppServicesInterop.ShowUi(""));
			string text = File.ReadAllText(log);
			Assert.Contains("ShowUi http://localhost/licenses/eula.htm Success", text);
			Assert.Contains("ShowUiAsync http://localhost/news.htm Success", text);
			Assert.Contains("ShowHostedUi http://localhost/admin/buy/serial.aspx Success", text);
		}

		[Fact]
		public void Update_IsCheckedDownloadedWithProgressAndInstalled()
		{
			string log = SdAppServicesFixture.NewLog();
			var reports = new List<Tuple<bool, ulong, ulong>>();
			Sas.DownloadUpdateDelegate progress = (complete, downloaded, totalBytes) => reports.Add(Tuple.Create(complete, downloaded, totalBytes));
			SdAppServicesFixture.WriteProperties();
			Assert.Equal(Result.NoData, SdAppServicesInterop.ManualUpdateCheck(IntPtr.Zero));
			Assert.Equal(Result.NoData, SdAppServicesInterop.DownloadUpdate(progress));
			Assert.Equal(Result.NoData, SdAppServicesInterop.InstallUpdate());
			// With no Update property nothing is downloaded, so the progress callback is never
			// called.
			Assert.Empty(reports);

			// Seed 7 makes the 10000 update bytes the same on every run.
			byte[] update = new byte[10000];
			new Random(7).NextBytes(update);
			string updateFile = Path.GetTempFileName();
			File.WriteAllBytes(updateFile, update);
			SdAppServicesFixture.WriteProperties("Update=" + updateFile);
			Assert.Equal(Result.Success, SdAppServicesInterop.ManualUpdateCheck(IntPtr.Zero));
			Assert.Equal(Result.Success, SdAppServicesInterop.DownloadUpdate(progress));
			// Progress must come as several reports: all but the last are incomplete, with
			// downloaded bytes rising strictly and the total fixed at 10000, then one complete
			// report of 10000 of 10000.
			Assert.True(reports.Count > 2);
			Assert.Equal(Tuple.Create(true, 10000UL, 10000UL), reports.Last());
			for (int i = 0; i < reports.Count - 1; i++)
			{
				Assert.False(reports[i].Item1);
				Assert.True(i == 0 || reports[i].Item2 > reports[i - 1].Item2);
				Assert.Equal(10000UL, reports[i].Item3);
			}
			Assert.Equal(Result.Success, SdAppServicesInterop.InstallUpdate());
			// The second space-separated field of the last log line is the path of the installed
			// copy, which must match the update bytes.
			string installed = File.ReadAllLines(log).Last().Split(' ')[1];
			Assert.Equal(update, File.ReadAllBytes(installed));
		}
	}
}
