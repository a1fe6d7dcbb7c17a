/*
 * Holds the outcome of one decompression run: extracted file entries, sizes, temp and archive
 * paths, and an error flag.
 */
using System.IO.Compression;




namespace CompressProject
{
	public class GZipResult
	{

		public GZipFileInfo[] Files;

		public int FileCount;
		public long TempFileSize;
		public long ZipFileSize;
		public int CompressionPercent;

		public string TempFile;
		public string ZipFile;

		public bool TempFileDeleted;

		public bool Errors;

	}

}
