/*
 * xUnit tests write gzip packages into a temp folder made per test instance and deleted by
 * Dispose, then check Decompress's extracted files and flags.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using CompressProject;
using Xunit;

public class GZipTests : IDisposable
{
	private readonly string folder = Directory.CreateTempSubdirectory().FullName;

	public void Dispose()
	{
		Directory.Delete(folder, true);
	}

	// Writes the gzip package "StreamFile" into the folder: the header given, then the bytes given.
	private void WritePackage(string header, byte[] bytes)
	{
		using (FileStream file = File.Create(Path.Combine(folder, "StreamFile")))
		using (GZipStream gzip = new GZipStream(file, CompressionMode.Compress))
		{
			byte[] headerBytes = Encoding.UTF8.GetBytes(header);
			gzip.Write(headerBytes, 0, headerBytes.Length);
			gzip.Write(bytes, 0, bytes.Length);
		}
	}

	[Fact]
	public void Decompress_WritesEveryFileUnderTheGameFolder_OverwritingAnOlderOne()
	{
		string gameFolder = Path.Combine(folder, "Game");
		// The header lists 3 bytes, then 2, so of the 5 payload bytes 1,2,3 go to GRUpdater.exe
		// and 4,5 to the non-ASCII name in a new Data subfolder.
		WritePackage("2\nGRUpdater.exe\t3\nData/遊戲.txt\t2\n", new byte[] { 1, 2, 3, 4, 5 });
		Directory.CreateDirectory(gameFolder);
		// The longer existing file checks that File.Create truncates it instead of leaving
		// trailing 9s.
		File.WriteAllBytes(Path.Combine(gameFolder, "GRUpdater.exe"), new byte[] { 9, 9, 9, 9, 9, 9 });

		GZipResult result = GZip.Decompress(folder, gameFolder, "StreamFile");

		Assert.False(result.Errors);
		Assert.Equal(2, result.FileCount);
		Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(gameFolder, "GRUpdater.exe")));
		Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(gameFolder, "Data", "遊戲.txt")));
		Assert.True(result.TempFileDeleted);
	}

	[Fact]
	public void Decompress_SetsErrors_ForAMissingPackageAFileThatIsNotGzipAndATruncatedPackage()
	{
		// No package exists yet, so reading its length fails before any temp file is made.
		Assert.True(GZip.Decompress(folder, folder, "StreamFile").Errors);

		File.WriteAllText(Path.Combine(folder, "StreamFile"), "not a gzip stream");
		Assert.True(GZip.Decompress(folder, folder, "StreamFile").Errors);

		// The header promises 10 bytes but only 3 follow, so CopyBytes reaches end of stream.
		WritePackage("1\nGRUpdater.exe\t10\n", new byte[] { 1, 2, 3 });
		Assert.True(GZip.Decompress(folder, folder, "StreamFile").Errors);
	}
}
