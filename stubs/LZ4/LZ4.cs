// Stand-in for the "LZ4 for Unity" plugin's static LZ4 class (native library not here): hands on to K4os.Compression.LZ4.
// Real: a raw LZ4 block (level clamped to 1..9; 3 and above use the HC compressor), followed, when includeSize/useFooter
// is set, by the uncompressed length as a 4-byte little-endian int - the plugin's layout, so existing level files load.
using System;
using K4os.Compression.LZ4;

public static class LZ4
{
	public static bool compressBuffer(byte[] inBuffer, ref byte[] outBuffer, int levelOfCompression, bool includeSize = true)
	{
		if (inBuffer == null) return false;
		if (levelOfCompression < 1) levelOfCompression = 1;
		if (levelOfCompression > 9) levelOfCompression = 9;
		LZ4Level level = (levelOfCompression < 3) ? LZ4Level.L00_FAST : (LZ4Level)levelOfCompression;

		byte[] block = new byte[LZ4Codec.MaximumOutputSize(inBuffer.Length)];
		int size = LZ4Codec.Encode(inBuffer, 0, inBuffer.Length, block, 0, block.Length, level);
		if (inBuffer.Length == 0) size = 1; // an empty block is the single token 0
		if (size <= 0) return false;

		Array.Resize(ref outBuffer, includeSize ? size + 4 : size);
		Buffer.BlockCopy(block, 0, outBuffer, 0, size);
		if (includeSize)
		{
			int length = inBuffer.Length;
			outBuffer[size] = (byte)length;
			outBuffer[size + 1] = (byte)(length >> 8);
			outBuffer[size + 2] = (byte)(length >> 16);
			outBuffer[size + 3] = (byte)(length >> 24);
		}
		return true;
	}

	// Without the footer the uncompressed length must be given as customLength.
	public static bool decompressBuffer(byte[] inBuffer, ref byte[] outBuffer, bool useFooter = true, int customLength = 0)
	{
		if (inBuffer == null) return false;
		int blockLength = inBuffer.Length;
		int length = customLength;
		if (useFooter)
		{
			if (blockLength < 4) return false;
			blockLength -= 4;
			length = inBuffer[blockLength] | (inBuffer[blockLength + 1] << 8) | (inBuffer[blockLength + 2] << 16) | (inBuffer[blockLength + 3] << 24);
		}
		if (length < 0) return false;

		Array.Resize(ref outBuffer, length);
		if (length == 0) return blockLength == 1 && inBuffer[0] == 0;
		int decoded = LZ4Codec.Decode(inBuffer, 0, blockLength, outBuffer, 0, length);
		return decoded == length;
	}
}
