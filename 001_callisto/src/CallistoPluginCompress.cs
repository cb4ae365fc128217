/*
 * Implements the host's compression interface by passing byte arrays straight to the Zip helper's
 * Compress and Decompress.
 */
namespace callisto
{
	using ICSharpCode.SharpZipLib.Zip;
	using ICSharpCode.SharpZipLib.Zip.Compression;
	using callisto;

	class CallistoPluginCompress : ICallisto.ICompress
	{
		public byte[] Compress(byte[] data)
		{
		   return Zip.Compress(data);
		}

		public byte[] Uncompress(byte[] data)
		{
			return Zip.Decompress(data);
		}
   }
}
