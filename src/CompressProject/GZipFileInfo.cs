/*
 * Holds one header entry: a path under destFolder and its byte length.
 */
namespace CompressProject
{
	public class GZipFileInfo
	{

		public string RelativePath;
		public long Length;

	}

}
