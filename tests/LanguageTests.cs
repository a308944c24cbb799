/*
 * Checks how the plug-in picks its language and texture scale from the translator's ini and from a
 * language folder beside its assembly. Each body runs under Isolated.Run and writes WebP atlases
 * or empty folders under `folder`. It then calls Start, which gives the run a new config directory
 * holding only that ini before starting Program. The folder is deleted in a finally before any
 * assert, so a failed start leaves nothing for the next test. Pixels reads a texture back through
 * a render texture so the asserts can compare its colours.
 */
using BepInEx;
using BepInEx.Bootstrap;
using Example;
using FixStudioToolbar;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;
using XUnity.AutoTranslator.Plugin.Core;
using Scene = Manager.Scene;

namespace Tests
{
	/// <summary>Tests that write the language folder beside the plug-in take turns.</summary>
	[Collection("Language folder")]
	public class LanguageTests
	{
		/// <summary>
		/// libwebp's lossless encoder returns the encoded length and an unmanaged buffer, which
		/// must be released with WebPFree.
		/// </summary>
		[DllImport("libwebp")]
		private static extern UIntPtr WebPEncodeLosslessRGBA(byte[] rgba, int width, int height, int stride, out IntPtr output);
		[DllImport("libwebp")]
		private static extern void WebPFree(IntPtr pointer);

		/// <summary>
		/// The en folder under FixStudioToolbar.Resources beside the plug-in's assembly; the bodies
		/// delete its parent, so the whole Resources directory goes.
		/// </summary>
		internal static readonly string folder = Path.Combine(Path.GetDirectoryName(typeof(FixStudioToolbarPlugin).Assembly.Location), "FixStudioToolbar.Resources", "en");

		/// <summary>The ini in a config folder of its own, then the start.</summary>
		internal static void Start(string language, int height)
		{
			// A new GUID-named directory on each call, so the start reads only the ini written
			// next.
			Paths.ConfigPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "config" + Guid.NewGuid())).FullName;
			// Language=de goes under [Service] and the given language under [General]; the asserts
			// show the plug-in following the [General] value.
			File.WriteAllText(Path.Combine(Paths.ConfigPath, "AutoTranslatorConfig.ini"), $"[Service]\nLanguage=de\n[General]\nLanguage={language}\n");
			Program.Start(height);
		}
		/// <summary>A one-colour image at this path of the en folder.</summary>
		internal static void WriteWebP(string path, int width, int height, byte[] rgba)
		{
			// Repeats the 4-byte pixel width × height times into one RGBA buffer with a stride of
			// width × 4, e.g. 64 × 32 gives 8192 bytes in rows of 256.
			var size = WebPEncodeLosslessRGBA(Enumerable.Repeat(rgba, width * height).SelectMany(pixel => pixel).ToArray(), width, height, width * 4, out var output);
			var webp = new byte[(int)size];
			// The encoded bytes are copied out of native memory before the buffer is freed.
			Marshal.Copy(output, webp, 0, webp.Length);
			WebPFree(output);
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, path)));
			File.WriteAllBytes(Path.Combine(folder, path), webp);
		}
		internal static Color32[] Pixels(Texture texture)
		{
			// Blitting into a temporary render texture and reading it back into a new Texture2D
			// gives readable pixels even when the source texture is not readable.
			var renderTexture = RenderTexture.GetTemporary(texture.width, texture.height);
			Graphics.Blit(texture, renderTexture);
			RenderTexture.active = renderTexture;
			var copy = new Texture2D(texture.width, texture.height);
			copy.ReadPixels(new Rect(0f, 0f, texture.width, texture.height), 0, 0);
			return copy.GetPixels32();
		}

		[Fact]
		public void LanguageFolder_GivesTheStudioItsAtlasesAtScale1() => Isolated.Run(FolderBody);
		private static void FolderBody()
		{
			// Each atlas of the folder is filled with one colour, where the embedded ones are blank.
			try
			{
				// Pairs each atlas name with the width and height at its index; the arrays have
				// six entries, so a seventh name would throw.
				foreach (var atlas in Scene.AtlasNames.Select((name, i) => (name, width: new[] { 512, 2048, 512, 64, 32, 64 }[i], height: new[] { 512, 2048, 512, 32, 32, 32 }[i])))
					WriteWebP(Path.Combine("Texture", "x1", atlas.name + ".webp"), atlas.width, atlas.height, new byte[] { 10, 20, 30, 255 });
				// At height 720 the scale is 1, so the atlases are read from the x1 folder.
				Start("en", 720);
			}
			finally
			{
				Directory.Delete(Path.GetDirectoryName(folder), true);
			}
			Assert.Equal(("en", 1), (FixStudioToolbarPlugin.Language, FixStudioToolbarPlugin.TextureScale));
			var sprite = StudioTextureTests.Image("Canvas System Menu/01_Button/Button Object").sprite;
			Assert.Equal(("sp_sn_13_00_00", 100f), (sprite.texture.name, sprite.pixelsPerUnit));
			// Every pixel must be the written colour, which shows the sprite was cut from the
			// folder's atlas.
			Assert.All(Pixels(sprite.texture), pixel => Assert.Equal((10, 20, 30), (pixel.r, pixel.g, pixel.b)));
		}

		[Fact]
		public void LanguageFolder_WithABrokenGroup1Atlas_StillFinishesStart() => Isolated.Run(BrokenAtlasBody);
		private static void BrokenAtlasBody()
		{
			// The group 1 atlas in x2, the folder read at height 1080; its contents cannot be
			// decoded.
			var atlas = Path.Combine(folder, "Texture", "x2", Scene.AtlasNames[1] + ".webp");
			Directory.CreateDirectory(Path.GetDirectoryName(atlas));
			File.WriteAllText(atlas, "not a WebP image");
			try
			{
				Start("en", 1080);
			}
			finally
			{
				Directory.Delete(Path.GetDirectoryName(folder), true);
			}
			// Group 0 sprites are cut from the loaded atlas; the list backgrounds, cut from group 1, stay as they were.
			Assert.Equal(("sp_sn_13_00_00", "list_bg 00_Female"), (StudioTextureTests.Image("Canvas System Menu/01_Button/Button Object").sprite.texture.name, StudioTextureTests.Image("Canvas Main Menu/01_Add/00_Female/Scroll View").sprite.texture.name));
		}

		[Fact]
		public void JapaneseOrAMissingFolder_KeepsJa()
		{
			Isolated.Run(JpBody);
			Isolated.Run(NoFolderBody);
		}
		private static void JpBody()
		{
			// A jp folder exists, yet the asserts show the language staying "ja".
			Directory.CreateDirectory(folder.Replace("en", "jp"));
			try
			{
				Start("jp", 720);
			}
			finally
			{
				// Non-recursive delete, which works because the folder was left empty.
				Directory.Delete(folder.Replace("en", "jp"));
			}
			Assert.Equal("ja", FixStudioToolbarPlugin.Language);
			Assert.Equal(Scene.Atlases[0], StudioTextureTests.Image("Canvas System Menu/01_Button/Button Object").sprite.texture);
		}
		private static void NoFolderBody()
		{
			// There is no fr folder, so the language falls back to "ja" and atlas 0 stays
			// embedded.
			Start("fr", 720);
			Assert.Equal("ja", FixStudioToolbarPlugin.Language);
			Assert.Equal(Scene.Atlases[0], StudioTextureTests.Image("Canvas System Menu/01_Button/Button Object").sprite.texture);
		}

		[Fact]
		public void TranslateTexture_LeavesTexturesThePluginLoadedAlone() => Isolated.Run(TranslateBody);
		private static void TranslateBody()
		{
			Program.Start(1080);
			var translator = (AutoTranslationPlugin)Chainloader.PluginInfos["gravydevsupreme.xunity.autotranslator"].Instance;
			var translated = new[] { new Color32(1, 2, 3, 4) };
			foreach (var name in new[] { "sp_sn_50_00_00", "other" })
			{
				// Both names get translated pixels. The plug-in's atlas name sp_sn_50_00_00 must
				// keep the default Color32 of a new 1 × 1 texture, while "other" gets the
				// registered pixels.
				AutoTranslationPlugin.TranslatedImages[name] = translated;
				var texture = new Texture2D(1, 1) { name = name };
				translator.TranslateTexture(ref texture);
				Assert.Equal(name == "other" ? translated : new[] { default(Color32) }, texture.GetPixels32());
			}
		}
	}
}
