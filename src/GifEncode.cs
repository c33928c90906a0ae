using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing.Processors.Quantization;
using UnityEngine;

// Makes an animated GIF from the replay frames without stalling the game: EncodeGIFStaged starts the job and every
// EncodeNextFrame call (once a frame, from GifCapture) encodes one more frame, GifProgress telling how far it is. Each frame
// is quantised to its own palette and compressed by ImageSharp's GIF encoder; the frames are joined here into one looping
// GIF89a stream with their delay. When the last frame is in, the GIF is written to the file and kept in PreviousFileStream
// for uploading. The textures are read while the job runs and must live until CreatingGif is false again.
public static class GifEncode
{
	const byte ExtensionIntroducer = 0x21;
	const byte GraphicControlLabel = 0xF9;
	const byte ImageDescriptorIntroducer = 0x2C;
	const byte Trailer = 0x3B;

	public static bool CreatingGif { get; private set; }
	public static float GifProgress { get; private set; }
	public static MemoryStream PreviousFileStream { get; private set; }
	public static int LastGifWidth { get; private set; }
	public static int LastGifHeight { get; private set; }

	static Texture2D[] frames;
	static int nextFrame;
	static string fileName;
	static int gifWidth;
	static int gifHeight;
	static int delayHundredths;
	static int repeatCount;
	static GifEncoder frameEncoder;
	static MemoryStream gifStream;

	// repeat: 0 loops forever, n > 0 loops n more times. Each frame is quantised by the Wu quantiser to at most colours
	// colours; quality is not used.
	public static void EncodeGIFStaged(string file, Texture2D[] textures, int width, int height, float frameDelay, int repeat, int quality, int colours)
	{
		ClosePreviousFileStream();
		if (textures == null || textures.Length == 0 || width <= 0 || height <= 0)
		{
			Debug.LogError("GifEncode: nothing to encode");
			CreatingGif = false;
			return;
		}

		frames = textures;
		nextFrame = 0;
		fileName = file;
		gifWidth = Math.Min(width, ushort.MaxValue);
		gifHeight = Math.Min(height, ushort.MaxValue);
		delayHundredths = Mathf.Clamp(Mathf.RoundToInt(frameDelay * 100f), 0, ushort.MaxValue);
		repeatCount = repeat;

		WuQuantizer quantizer = new WuQuantizer(new QuantizerOptions { MaxColors = colours });
		frameEncoder = new GifEncoder { ColorTableMode = GifColorTableMode.Local, Quantizer = quantizer };

		gifStream = new MemoryStream();
		WriteHeader(gifStream);

		GifProgress = 0f;
		CreatingGif = true;
	}

	public static void EncodeNextFrame()
	{
		if (!CreatingGif)
		{
			return;
		}
		try
		{
			if (nextFrame < frames.Length)
			{
				Texture2D texture = frames[nextFrame];
				if (texture != null)
				{
					WriteFrame(texture);
				}
				nextFrame++;
				GifProgress = (float)nextFrame / (frames.Length + 1);
			}
			else
			{
				Finish();
			}
		}
		catch (Exception e)
		{
			Debug.LogError("GifEncode: could not create the GIF: " + e.Message);
			gifStream = null;
			EndJob();
		}
	}

	public static void ClosePreviousFileStream()
	{
		if (PreviousFileStream != null)
		{
			PreviousFileStream.Dispose();
			PreviousFileStream = null;
		}
	}

	static void Finish()
	{
		gifStream.WriteByte(Trailer);
		try
		{
			string directory = Path.GetDirectoryName(fileName);
			if (!string.IsNullOrEmpty(directory))
			{
				Directory.CreateDirectory(directory);
			}
			File.WriteAllBytes(fileName, gifStream.ToArray());
			Debug.Log("GIF created: " + fileName);
		}
		catch (Exception e)
		{
			Debug.LogError("GifEncode: could not write " + fileName + ": " + e.Message);
		}
		PreviousFileStream = gifStream;
		LastGifWidth = gifWidth;
		LastGifHeight = gifHeight;
		gifStream = null;
		GifProgress = 1f;
		EndJob();
	}

	static void EndJob()
	{
		frames = null;
		frameEncoder = null;
		CreatingGif = false;
	}

	// "GIF89a", the logical screen (no global palette: every frame has its own) and the looping extension.
	static void WriteHeader(Stream stream)
	{
		stream.Write(new byte[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a' }, 0, 6);
		WriteShort(stream, gifWidth);
		WriteShort(stream, gifHeight);
		stream.WriteByte(0x70);	// no global colour table, 8 bits colour resolution
		stream.WriteByte(0);	// background colour index
		stream.WriteByte(0);	// pixel aspect ratio
		stream.WriteByte(ExtensionIntroducer);
		stream.WriteByte(0xFF);
		stream.WriteByte(11);
		stream.Write(new byte[] { (byte)'N', (byte)'E', (byte)'T', (byte)'S', (byte)'C', (byte)'A', (byte)'P', (byte)'E', (byte)'2', (byte)'.', (byte)'0' }, 0, 11);
		stream.WriteByte(3);
		stream.WriteByte(1);
		WriteShort(stream, Math.Min(repeatCount, ushort.MaxValue));
		stream.WriteByte(0);
	}

	// One texture (rows bottom-up, as Unity keeps them) as an opaque top-down image, encoded by ImageSharp on its own, and
	// its image block (descriptor, local palette, compressed data) appended after a graphic control block with the delay.
	static void WriteFrame(Texture2D texture)
	{
		Color32[] source = texture.GetPixels32();
		int sourceWidth = texture.width;
		int sourceHeight = texture.height;
		Rgba32[] pixels = new Rgba32[gifWidth * gifHeight];
		for (int y = 0; y < gifHeight; y++)
		{
			int sourceRow = sourceHeight - 1 - y;
			for (int x = 0; x < gifWidth; x++)
			{
				Rgba32 pixel = new Rgba32(0, 0, 0, 255);
				if (sourceRow >= 0 && x < sourceWidth)
				{
					Color32 c = source[sourceRow * sourceWidth + x];
					pixel = new Rgba32(c.r, c.g, c.b, 255);
				}
				pixels[y * gifWidth + x] = pixel;
			}
		}

		byte[] encoded;
		using (Image<Rgba32> image = Image.LoadPixelData<Rgba32>(pixels, gifWidth, gifHeight))
		using (MemoryStream frameStream = new MemoryStream())
		{
			image.Save(frameStream, frameEncoder);
			encoded = frameStream.ToArray();
		}

		gifStream.WriteByte(ExtensionIntroducer);
		gifStream.WriteByte(GraphicControlLabel);
		gifStream.WriteByte(4);
		gifStream.WriteByte(0x04);	// leave the frame in place, no transparency
		WriteShort(gifStream, delayHundredths);
		gifStream.WriteByte(0);
		gifStream.WriteByte(0);

		CopyImageBlock(encoded, gifStream);
	}

	// Finds the image block in a one-frame GIF and copies it: descriptor with its local palette (a global palette, if the
	// encoder wrote one, becomes the local one), the LZW code size and the data sub-blocks.
	static void CopyImageBlock(byte[] gif, Stream output)
	{
		int position = 6;
		int screenFlags = gif[position + 4];
		position += 7;
		byte[] globalTable = null;
		if ((screenFlags & 0x80) != 0)
		{
			int size = 3 << ((screenFlags & 0x07) + 1);
			globalTable = new byte[size];
			Array.Copy(gif, position, globalTable, 0, size);
			position += size;
		}

		while (position < gif.Length)
		{
			byte introducer = gif[position];
			if (introducer == ExtensionIntroducer)
			{
				position = SkipSubBlocks(gif, position + 2);
			}
			else if (introducer == ImageDescriptorIntroducer)
			{
				byte flags = gif[position + 9];
				int end = position + 10;
				if ((flags & 0x80) != 0)
				{
					end += 3 << ((flags & 0x07) + 1);
					output.Write(gif, position, end - position);
				}
				else
				{
					if (globalTable == null)
					{
						throw new InvalidDataException("frame has no palette");
					}
					output.Write(gif, position, 9);
					output.WriteByte((byte)((flags & 0x40) | 0x80 | (screenFlags & 0x07)));
					output.Write(globalTable, 0, globalTable.Length);
				}
				int dataEnd = SkipSubBlocks(gif, end + 1);
				output.Write(gif, end, dataEnd - end);
				return;
			}
			else
			{
				break;
			}
		}
		throw new InvalidDataException("no image in the encoded frame");
	}

	// Position after the sub-blocks starting at position (each a length byte and its data, ended by a 0 length).
	static int SkipSubBlocks(byte[] gif, int position)
	{
		while (position < gif.Length)
		{
			int length = gif[position];
			position += 1 + length;
			if (length == 0)
			{
				return position;
			}
		}
		throw new InvalidDataException("GIF data ends early");
	}

	static void WriteShort(Stream stream, int value)
	{
		stream.WriteByte((byte)(value & 0xFF));
		stream.WriteByte((byte)((value >> 8) & 0xFF));
	}
}
