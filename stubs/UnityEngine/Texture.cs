// Stand-in for Unity's textures, sprites and fonts (UnityEngine.dll): pixels held as Color32, rows bottom-up.
using System;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
	public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum SpriteMeshType { FullRect, Tight }

	public class Texture : Object
	{
		internal Color32[] pixels;
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true)
		{
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
		}
		/// <summary>Cleared by Apply(…, true); the pixels can then be read only through a RenderTexture.</summary>
		public bool isReadable { get; private set; } = true;
		public Color32[] GetPixels32()
		{
			CheckReadable();
			return (Color32[])pixels.Clone();
		}
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			CheckReadable();
			var colors = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++)
				for (int column = 0; column < blockWidth; column++)
					colors[row * blockWidth + column] = pixels[(y + row) * width + x + column];
			return colors;
		}
		public void SetPixels32(Color32[] colors)
		{
			CheckReadable();
			if (colors.Length != pixels.Length) throw new UnityException("SetPixels32 called with invalid number of pixels in the array");
			colors.CopyTo(pixels, 0);
		}
		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
		{
			CheckReadable();
			if (x < 0 || y < 0 || x + blockWidth > width || y + blockHeight > height || colors.Length < blockWidth * blockHeight) throw new UnityException("Texture rectangle is out of bounds");
			for (int row = 0; row < blockHeight; row++)
				Array.Copy(colors, row * blockWidth, pixels, (y + row) * width + x, blockWidth);
		}
		/// <summary>
		/// Only the readability flag changes here. Unity's Apply also uploads the pixels to the
		/// GPU, whereas this stub's Blit reads the pixels straight away, applied or not.
		/// </summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
		{
			if (makeNoLongerReadable)
				isReadable = false;
		}
		/// <summary>Copies a block of RenderTexture.active into this texture.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			var rt = RenderTexture.active;
			int x = (int)source.x, y = (int)source.y;
			for (int row = 0; row < (int)source.height; row++)
				Array.Copy(rt.pixels, (y + row) * rt.width + x, pixels, (destY + row) * width + destX, (int)source.width);
		}
		private void CheckReadable()
		{
			if (!isReadable) throw new UnityException($"Texture '{name}' is not readable, the texture memory can not be accessed from scripts.");
		}
	}

	public sealed class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
		}
		public static RenderTexture active { get; set; }
		/// <summary>
		/// A new texture is made on every call; Unity hands out pooled render textures, which may
		/// still hold earlier contents.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
		public static void ReleaseTemporary(RenderTexture temp) => DestroyImmediate(temp);
	}

	public static class Graphics
	{
		/// <summary>Draws source over the whole of dest, nearest pixel; readable or not.</summary>
		public static void Blit(Texture source, RenderTexture dest)
		{
			// Unity's Blit leaves dest as RenderTexture.active afterwards; this stub doesn't touch
			// active, so ReadPixels still reads whatever was set before.
			for (int y = 0; y < dest.height; y++)
				for (int x = 0; x < dest.width; x++)
					dest.pixels[y * dest.width + x] = source.pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect textureRect { get; private set; }
		/// <summary>In pixels from the rect's corner.</summary>
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }
		public uint extrude { get; private set; }
		public SpriteMeshType meshType { get; private set; }
		public Vector4 border { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
			=> new Sprite { texture = texture, textureRect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, extrude = extrude, meshType = meshType, border = border };
	}

	public sealed class Font : Object
	{
		/// <summary>The families fontconfig knows; none where it isn't installed.</summary>
		public static string[] GetOSInstalledFontNames()
		{
			try
			{
				using (var process = Process.Start(new ProcessStartInfo("fc-list", ": family") { RedirectStandardOutput = true, UseShellExecute = false }))
					return process.StandardOutput.ReadToEnd().Split('\n', ',').Select(family => family.Trim()).Where(family => family.Length > 0).Distinct().ToArray();
			}
			catch (Exception)
			{
				return new string[0];
			}
		}
		/// <summary>
		/// The size argument is ignored and the font holds nothing but its name; Unity returns a
		/// dynamic font of that size.
		/// </summary>
		public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname };
	}
}
