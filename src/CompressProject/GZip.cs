/*
 * Unpacks a gzip package into a folder tree by first inflating all of it into a temp file. The
 * header is then parsed with ReadLine, and each listed file's bytes are copied out with CopyBytes.
 * Both helpers read the same stream in sequence, so the whole header must be read before any file
 * body. Sizes, entries and the failure flag go into a GZipResult, and the temp file is deleted
 * afterwards even after a failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;




namespace CompressProject
{
	public class GZip
	{

		/// <summary>
		/// Unpacks the gzip package sourceFolder\zipFileName into destFolder. Unpacked, a package is a
		/// header of UTF-8 lines ending with '\n' (the file count, then "relative/path\tlength" for each file)
		/// followed by the bytes of every file in the header's order. Never throws: a failure sets Errors.
		/// </summary>
		public static GZipResult Decompress(string sourceFolder, string destFolder, string zipFileName)
		{
			GZipResult result = new GZipResult();

			try
			{
				result.ZipFile = Path.Combine(sourceFolder, zipFileName);
				result.ZipFileSize = new FileInfo(result.ZipFile).Length;
				result.TempFile = Path.GetTempFileName();

				using (FileStream zipStream = File.OpenRead(result.ZipFile))
				using (GZipStream gzipStream = new GZipStream(zipStream, CompressionMode.Decompress))
				using (FileStream tempStream = File.Create(result.TempFile))
				{
					gzipStream.CopyTo(tempStream);
				}

				result.TempFileSize = new FileInfo(result.TempFile).Length;
				// The guard avoids dividing by zero for an empty inflated package; a 30-byte
				// package that inflates to 120 bytes gives 100 - 3000 / 120 = 75 percent.
				if (result.TempFileSize > 0)
					result.CompressionPercent = (int)(100 - result.ZipFileSize * 100 / result.TempFileSize);

				// The header and the file bodies share this one stream position.
				using (FileStream tempStream = File.OpenRead(result.TempFile))
				{
					result.FileCount = int.Parse(ReadLine(tempStream));
					result.Files = new GZipFileInfo[result.FileCount];

					for (int i = 0; i < result.FileCount; i++)
					{
						string[] fields = ReadLine(tempStream).Split('\t');
						result.Files[i] = new GZipFileInfo();
						result.Files[i].RelativePath = fields[0];
						result.Files[i].Length = long.Parse(fields[1]);
					}

					foreach (GZipFileInfo file in result.Files)
					{
						string destFile = Path.Combine(destFolder, file.RelativePath);
						Directory.CreateDirectory(Path.GetDirectoryName(destFile));

						using (FileStream destStream = File.Create(destFile))
						{
							// Exactly Length bytes are taken, so the next file starts right after
							// this one.
							CopyBytes(tempStream, destStream, file.Length);
						}
					}
				}
			}
			catch (Exception)
			{
				// A bad header, a truncated body or an IO failure ends up here, and files already
				// written are left in place.
				result.Errors = true;
			}

			try
			{
				// TempFile stays null when the failure came before GetTempFileName, for example a
				// missing package.
				if (result.TempFile != null)
				{
					File.Delete(result.TempFile);
					result.TempFileDeleted = true;
				}
			}
			catch (Exception)
			{
			}

			return result;
		}

		private static string ReadLine(Stream stream)
		{
			List<byte> line = new List<byte>();
			int b;

			// ReadByte returns an int, so -1 (end of stream) can be told apart from the byte 10
			// ('\n').
			while ((b = stream.ReadByte()) != '\n')
			{
				if (b == -1)
					throw new EndOfStreamException();

				line.Add((byte)b);
			}

			// The bytes are decoded only once the line is whole, so multi-byte UTF-8 characters in
			// paths are not split.
			return Encoding.UTF8.GetString(line.ToArray());
		}

		private static void CopyBytes(Stream source, Stream dest, long length)
		{
			byte[] buffer = new byte[81920];

			while (length > 0)
			{
				// The read is capped at the bytes still owed, so nothing of the next file is
				// consumed, and the int cast cannot overflow because the value is at most 81920.
				int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
				if (read == 0)
					throw new EndOfStreamException();

				dest.Write(buffer, 0, read);
				length -= read;
			}
		}

	}

}
