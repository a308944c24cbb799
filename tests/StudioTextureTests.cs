/*
 * Checks how the plug-in replaces the studio's atlas sprites at scale 1 and 2, and what happens
 * when libwebp cannot be loaded. Program.Start returns a map from each image to the sprite it had
 * before the plug-in ran, and the bodies compare that map with the current sprites. The libwebp
 * test copies the test binaries to a temp directory, adds a Mono dllmap that points libwebp at a
 * library that does not exist, runs the body from that copy, and deletes it afterwards. Image
 * finds an Image by path under StudioScene and is shared with the other test classes.
 */
using BepInEx.Bootstrap;
using Example;
using FixStudioToolbar;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Scene = Manager.Scene;

namespace Tests
{
	public class StudioTextureTests
	{
		[Fact]
		public void Start_LoadedByTheLoader_FinishesStartAndTheFirstLayoutPass() => Isolated.Run(StartBody);
		private static void StartBody()
		{
			Program.Start(1080);
			// The instance Chainloader registered is the same object the plug-in stores in
			// Instance.
			Assert.Same(Chainloader.PluginInfos[FixStudioToolbarPlugin.GUID].Instance, FixStudioToolbarPlugin.Instance);
			Assert.Empty(Chainloader.DependencyErrors);
			Assert.Equal(11, FixStudioToolbarPlugin.DefaultOptionButtons.Length);
			// 51 is the span between option buttons used by the grid tests.
			Assert.Equal(51f, FixStudioToolbarPlugin.OptionSpan);
		}
		[Fact]
		public void Start_WithoutLibwebp_LeavesThePluginUnregisteredWithADependencyError()
		{
			// A copy of bin/ whose game assembly maps libwebp to a library that does not exist.
			var copy = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bin" + Guid.NewGuid())).FullName;
			try
			{
				// Copies only the files directly beside the test assembly, not subdirectories.
				foreach (var file in Directory.GetFiles(Path.GetDirectoryName(typeof(Isolated).Assembly.Location)))
					File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
				File.WriteAllText(Path.Combine(copy, "Assembly-CSharp.dll.config"), "<configuration><dllmap dll=\"libwebp\" target=\"libwebp-missing.so\" /></configuration>");
				// Running from the copied Tests.exe makes the isolated run load the copied
				// assemblies and config.
				Isolated.Run(NoWebPBody, location: Path.Combine(copy, "Tests.exe"));
			}
			finally
			{
				Directory.Delete(copy, true);
			}
		}
		private static void NoWebPBody()
		{
			var before = Program.Start(1080);
			Assert.False(Chainloader.PluginInfos.ContainsKey(FixStudioToolbarPlugin.GUID));
			// Exactly one dependency error, naming the plug-in and its version.
			Assert.StartsWith("Could not load [FixStudioToolbarPlugin 0.4.66] because it has missing dependencies: ", Assert.Single(Chainloader.DependencyErrors));
			Assert.Equal(1, FixStudioToolbarPlugin.TextureScale);
			// Buttons under 01_Button keep the exact sprites they had before the start.
			Assert.All(before.Where(pair => pair.Key.transform.parent.name == "01_Button"), pair => Assert.Same(pair.Value, pair.Key.sprite));
		}

		internal static Image Image(string path) => GameObject.Find("StudioScene/" + path).GetComponent<Image>();

		[Fact]
		public void Scale2_RecutsEveryAtlasSpriteFromTheLoadedTextures() => Isolated.Run(Scale2Body);
		private static void Scale2Body()
		{
			var before = Program.Start(1080);
			Assert.Equal(2, FixStudioToolbarPlugin.TextureScale);
			// A fractional rect: x 10.25 → 20.5 scaled, so the block starts at 20 and the rect keeps x 0.5.
			var map = Image("Canvas System Menu/01_Button/Button Map").sprite;
			// The block is 41 pixels square, while the rect inside it is 40 wide.
			Assert.Equal(("sp_sn_13_00_01", 41, 41), (map.texture.name, map.texture.width, map.texture.height));
			Assert.Equal(new Rect(0.5f, 0f, 40f, 41f), map.textureRect);
			Assert.Equal(200f, map.pixelsPerUnit);
			Assert.Equal(new Vector4(8f, 8f, 8f, 8f), Image("Canvas System Menu/01_Button/Button Center").sprite.border);
			// Sprites of the single-sprite atlases use the loaded texture itself, which stays alive.
			var camera = Image("Canvas System Menu/01_Button/Button Camera").sprite;
			// The camera sprite's texture is the 64-wide loaded texture, not embedded atlas 4.
			Assert.True(camera.texture && camera.texture.width == 64 && camera.texture != Scene.Atlases[4]);
			Assert.Same(camera, Image("Canvas System Menu/01_Button/Button Camera").overrideSprite);
			var liquid = Image("Canvas Main Menu/02_Manipulate/00_Chara/01_State/Viewport/Content/Image Liquid");
			// sprite keeps the sp_sn_09 texture, while overrideSprite is cut from sp_sn_18 at 200
			// pixels per unit.
			Assert.Equal(("sp_sn_09_00_03", "sp_sn_18_00_00", 200f), (liquid.sprite.texture.name, liquid.overrideSprite.texture.name, liquid.overrideSprite.pixelsPerUnit));
			// One sprite shared by two images is cut once.
			Assert.Same(Image("Canvas Main Menu/00_Command/Button Menu 0").sprite, Image("Canvas Main Menu/00_Command/Button Menu 1").sprite);
			// Apart from the camera sprite's shared texture, each cut sprite has a texture of its
			// own named after it.
			Assert.All(before.Keys.Where(image => image.sprite.texture != camera.texture), image => Assert.Equal(image.sprite.name, image.sprite.texture.name));
			Assert.Equal(new[] { "sp_sn_39_00_00", "sp_sn_39_00_01", "sp_sn_46_00_00" }, new[] { "00_Female", "01_Male", "05_Costume" }.Select(list => Image("Canvas Main Menu/01_Add/" + list + "/Scroll View").sprite.name));
			Assert.Equal(256, Image("Canvas Main Menu/01_Add/00_Female/Scroll View").sprite.texture.width);
			// The holders' arrays hold the new sprites; those of the draw, move and option passes lose the old ones.
			var old = Scene.Sprites["sp_sn_02_00_00"];
			// The old sprite compares as false, so it has been destroyed.
			Assert.False(old);
			Assert.Equal(2, StudioScene.Instance.drawInfo.spriteMenu.Count(sprite => sprite && sprite.pixelsPerUnit == 200f));
			Assert.Equal(200f, global::Studio.Studio.Instance.manipulatePanelCtrl.charaPanelInfo.mpCharCtrl.voiceControl.spriteRepeat[0].pixelsPerUnit);
			var logoList = global::Studio.Studio.Instance.logoList;
			Assert.All(logoList.spriteLogo, logo => Assert.Equal((656, 304), (logo.texture.width, logo.texture.height)));
			Assert.Same(logoList.spriteLogo[0], logoList.imageLogo.sprite);
			// The loaded atlases are gone at the end of the frame, but for the single-sprite ones.
			Assert.Equal(new[] { "sp_sn_60_00_00", "sp_sn_62_00_00" }, Resources.FindObjectsOfTypeAll<Texture2D>().Where(texture => Scene.AtlasNames.Contains(texture.name) && !Scene.Atlases.Contains(texture)).Select(texture => texture.name).OrderBy(name => name));
		}

		[Fact]
		public void Scale1_Japanese_LoadsNothingAndChangesNoAtlasSprite() => Isolated.Run(Scale1Body);
		private static void Scale1Body()
		{
			var before = Program.Start(720);
			Assert.Equal(1, FixStudioToolbarPlugin.TextureScale);
			Assert.Equal("ja", FixStudioToolbarPlugin.Language);
			// At scale 1, only 00_FK's sprite differs from before the start.
			Assert.Equal(new[] { "00_FK" }, before.Where(pair => pair.Key.sprite != pair.Value).Select(pair => pair.Key.name));
			// Every texture with an atlas name is one of the embedded atlases.
			Assert.All(Resources.FindObjectsOfTypeAll<Texture2D>().Where(texture => Scene.AtlasNames.Contains(texture.name)), texture => Assert.Contains(texture, Scene.Atlases));
		}
	}
}
