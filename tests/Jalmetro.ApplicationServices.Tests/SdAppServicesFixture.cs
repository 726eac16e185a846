using System;
using System.IO;
using Xunit;
namespace Jalmetro.ApplicationServices.Tests
{
	/// <summary>
	/// The native library's state is one per process: it is initialized once, and its tests run
	/// one at a time in one collection.
	/// </summary>
	public class SdAppServicesFixture
	{
		public Result InitializeResult = SdAppServicesInterop.Initialize(1234, "Jalmetro Test", "Jalmetro", "2.1.0.0");

		/// <summary>
		/// A file in the package folder beside the stand-in library, its folder created.
		/// </summary>
		public static string Package(string file)
		{
			string path = Path.Combine(AppContext.BaseDirectory, "dlo_sas", file);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			return path;
		}

		public static void WriteProperties(params string[] lines)
		{
			File.WriteAllLines(Package("properties"), lines);
		}

		/// <summary>
		/// Points the file log at a new file and returns its path.
		/// </summary>
		public static string NewLog()
		{
			string path = Path.GetTempFileName();
			Assert.Equal(Result.Success, SdAppServicesInterop.AddFileLog(path));
			return path;
		}
	}

	[CollectionDefinition("SdAppServices")]
	public class SdAppServicesCollection : ICollectionFixture<SdAppServicesFixture>
	{
	}
}
