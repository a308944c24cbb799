using System;
using System.IO.Hashing;
using System.Runtime.InteropServices;
using UnityEngine;

namespace FixStudioToolbar
{
	internal static class TextureExtensions
	{
		/// <summary>
		/// A block of pixels, rows bottom-up like GetPixels32(). With fromGpu, a texture that is not readable is
		/// read through a temporary RenderTexture.
		/// </summary>
		public static Color32[] GetPixels32(this Texture2D texture, int x, int y, int width, int height, bool fromGpu = false)
		{
			if (fromGpu && !texture.isReadable)
			{
				var renderTexture = RenderTexture.GetTemporary(texture.width, texture.height);
				var active = RenderTexture.active;
				var block = new Texture2D(width, height, TextureFormat.ARGB32, false);
				try
				{
					Graphics.Blit(texture, renderTexture);
					RenderTexture.active = renderTexture;
					block.ReadPixels(new Rect(x, y, width, height), 0, 0);
					return block.GetPixels32();
				}
				finally
				{
					RenderTexture.active = active;
					RenderTexture.ReleaseTemporary(renderTexture);
					UnityEngine.Object.Destroy(block);
				}
			}
			return Array.ConvertAll(texture.GetPixels(x, y, width, height), color => (Color32)color);
		}

		/// <summary>
		/// The texture resampled to width × height, sampling pixel centres: nearest pixel for Point, else
		/// bilinear with edges clamped.
		/// </summary>
		public static Color32[] GetScaledPixels(this Texture2D texture, int width, int height, FilterMode filterMode)
		{
			var source = texture.GetPixels32();
			var result = new Color32[width * height];
			for (int y = 0; y < height; y++)
			{
				var v = Math.Max(0f, Math.Min(texture.height - 1f, (y + 0.5f) * texture.height / height - 0.5f));
				for (int x = 0; x < width; x++)
				{
					var u = Math.Max(0f, Math.Min(texture.width - 1f, (x + 0.5f) * texture.width / width - 0.5f));
					if (filterMode == FilterMode.Point)
					{
						result[y * width + x] = source[(int)Math.Round(v) * texture.width + (int)Math.Round(u)];
						continue;
					}
					int x0 = (int)u, y0 = (int)v, x1 = Math.Min(x0 + 1, texture.width - 1), y1 = Math.Min(y0 + 1, texture.height - 1);
					float fx = u - x0, fy = v - y0;
					byte Lerp(Func<Color32, byte> channel)
					{
						var bottom = channel(source[y0 * texture.width + x0]) * (1 - fx) + channel(source[y0 * texture.width + x1]) * fx;
						var top = channel(source[y1 * texture.width + x0]) * (1 - fx) + channel(source[y1 * texture.width + x1]) * fx;
						return (byte)Math.Round(bottom * (1 - fy) + top * fy);
					}
					result[y * width + x] = new Color32(Lerp(c => c.r), Lerp(c => c.g), Lerp(c => c.b), Lerp(c => c.a));
				}
			}
			return result;
		}

		/// <summary>
		/// CRC-32 of the pixels' RGBA bytes, rows bottom-up, whether or not the texture is readable.
		/// </summary>
		public static uint GetImageContentsHash(this Texture2D texture)
		{
			var pixels = texture.GetPixels32(0, 0, texture.width, texture.height, true);
			return Crc32.HashToUInt32(MemoryMarshal.AsBytes(pixels.AsSpan()));
		}

		public static void Fill<T>(this T[] array, T value, int startIndex, int count)
		{
			for (int i = startIndex; i < startIndex + count; i++)
				array[i] = value;
		}
	}
}
