using System;
using System.IO;
using System.IO.Compression;

namespace IxreRia.DBUtils
{
	/// <summary>
	/// Packs and unpacks the XML exports of DBUtils (gzip).
	/// </summary>
	public static class Compressor
	{
		public static byte[] compress(byte[] data, int level)
		{
			using (MemoryStream output = new MemoryStream())
			{
				using (GZipStream zip = new GZipStream(output, level <= 1 ? CompressionLevel.Fastest : CompressionLevel.Optimal))
				{
					zip.Write(data, 0, data.Length);
				}
				return output.ToArray();
			}
		}

		public static byte[] decompress(byte[] data)
		{
			using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
			using (MemoryStream output = new MemoryStream())
			{
				zip.CopyTo(output);
				return output.ToArray();
			}
		}
	}
}
