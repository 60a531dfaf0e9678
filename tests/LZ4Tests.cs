/*
 * Compresses a repetitive ASCII buffer with the LZ4 HC and default encoders and checks that the HC
 * block decodes byte for byte back to the source.
 */
using System.Text;
using LZ4 = FENRELIX.LZ4;
using Xunit;

namespace Tests
{
	public class LZ4Tests
	{
		[Fact]
		public unsafe void CompressedDataDecompressesToTheOriginalAndBadInputIsRefused()
		{
			// The source is 618 bytes: 300 'a', an 18-character middle and 300 'b'. The long runs
			// let HC bring it under a quarter of that, 154 bytes.
			byte[] source = Encoding.ASCII.GetBytes(new string('a', 300) + "Campaign map data " + new string('b', 300));
			byte[] compressed = new byte[LZ4.LZ4_compressBound(source.Length)];
			byte[] restored = new byte[source.Length];
			fixed (byte* src = source, dst = compressed, back = restored)
			{
				int size = LZ4.LZ4_compress_HC(src, dst, source.Length, compressed.Length, LZ4.LZ4HC_CLEVEL_DEFAULT);
				Assert.InRange(size, 1, source.Length / 4);
				Assert.Equal(source.Length, LZ4.LZ4_decompress_safe(dst, back, size, restored.Length));
				Assert.Equal(source, restored);
				// This overwrites dst with the default encoder's block, so the truncated decode
				// below reads the first three bytes of that block.
				Assert.True(LZ4.LZ4_compress_default(src, dst, source.Length, compressed.Length) > 0);
				// A block cut short cannot be decoded.
				Assert.True(LZ4.LZ4_decompress_safe(dst, back, 3, restored.Length) < 0);
			}
		}
	}
}
