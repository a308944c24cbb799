// Stand-in for the WebP library for Unity (its Decode and Texture2DExt): decodes with Debian's libwebp by
// P/Invoke, so that without libwebp the first call throws DllNotFoundException as the real library does.
using System;
using UnityEngine;

namespace WebP
{
	public static class Decode
	{
		[System.Runtime.InteropServices.DllImport("libwebp")]
		public static extern int WebPGetInfo(byte[] data, UIntPtr data_size, out int width, out int height);
		[System.Runtime.InteropServices.DllImport("libwebp")]
		internal static extern IntPtr WebPDecodeRGBAInto(byte[] data, UIntPtr data_size, Color32[] output_buffer, UIntPtr output_buffer_size, int output_stride);
	}

	public static class Texture2DExt
	{
		public static Texture2D CreateTexture2DFromWebP(byte[] lData, bool lMipmaps, bool lLinear, bool makeNoLongerReadable)
		{
			if (Decode.WebPGetInfo(lData, (UIntPtr)lData.Length, out var width, out var height) == 0)
				throw new ArgumentException("The data is not a WebP image.");
			var pixels = new Color32[width * height];
			if (Decode.WebPDecodeRGBAInto(lData, (UIntPtr)lData.Length, pixels, (UIntPtr)(pixels.Length * 4), width * 4) == IntPtr.Zero)
				throw new ArgumentException("The WebP image could not be decoded.");
			// libwebp's rows run top-down, a texture's bottom-up.
			var row = new Color32[width];
			for (int top = 0, bottom = height - 1; top < bottom; top++, bottom--)
			{
				Array.Copy(pixels, top * width, row, 0, width);
				Array.Copy(pixels, bottom * width, pixels, top * width, width);
				Array.Copy(row, 0, pixels, bottom * width, width);
			}
			var texture = new Texture2D(width, height, TextureFormat.RGBA32, lMipmaps);
			texture.SetPixels32(pixels);
			texture.Apply(lMipmaps, makeNoLongerReadable);
			return texture;
		}
	}
}
