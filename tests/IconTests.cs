/*
 * Checks the icons of the studio's work and option bars, each scenario in its own Isolated.Run. At
 * 1080 the buttons get 64 × 64 sprites at pixelsPerUnit 200 that keep the old name, and the old
 * sprite is destroyed. At 720 the buttons keep their sprites at pixelsPerUnit 100. Option icons
 * are built from a base and an overlay read from the plugins folder, and a duplicate VNGE button
 * takes the earlier one's place.
 */
using Example;
using StandIns;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Python.Modules.Behaviors;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	[Collection("Language folder")]
	public class IconTests
	{
		private static Button[] Bar(string bar) => GameObject.Find(bar).GetComponentsInChildren<Button>();
		private static Sprite Icon(string bar, string name) => Bar(bar).Single(button => button.name == name).image.sprite;
		private static void AssertIcon(Sprite sprite, Sprite old)
		{
			Assert.Equal((64, 64, 200f, old.name), (sprite.texture.width, sprite.texture.height, sprite.pixelsPerUnit, sprite.name));
			// Assert.False(old) goes through Unity Object's bool conversion, so the sprite that
			// was replaced must have been destroyed, not merely swapped out.
			Assert.False(old);
		}

		[Fact]
		public void WorkBarButtons_GetSharpIconsAt2AndKeepThemAt1()
		{
			Isolated.Run(WorkBody);
			Isolated.Run(Scale1Body);
		}
		private static void WorkBody()
		{
			var icons = new Dictionary<Button, Sprite>();
			// The loaded callback snapshots the sprites before any replacement; the first three
			// buttons of the work bar are skipped.
			Program.Start(1080, loaded: () => icons = Bar(Bars.Work).Skip(3).ToDictionary(button => button, button => button.image.sprite));
			Assert.Equal(5, icons.Count);
			foreach (var pair in icons.Where(pair => pair.Key.name != "Button Unlisted"))
				AssertIcon(pair.Key.image.sprite, pair.Value);
			// Button Unlisted is the exception: it must still show the very sprite named unlisted
			// that it had at load.
			Assert.Same(icons.Keys.Single(button => button.name == "Button Unlisted").image.sprite, icons.Values.Single(sprite => sprite.name == "unlisted"));
			var later = Bars.Add(Bars.Work, "Button Accessories", Icons.WithHash("later", 99u));
			var laterIcon = later.image.sprite;
			Engine.RunFrames(2);
			AssertIcon(later.image.sprite, laterIcon);
		}
		private static void Scale1Body()
		{
			Program.Start(720);
			// At 720 nothing is sharpened: each sprite stays at pixelsPerUnit 100, and its texture
			// is either one of Scene.Atlases or 32 pixels wide.
			Assert.All(Bar(Bars.Work).Concat(Bar(Bars.Option)), button => Assert.True(button.image.sprite.pixelsPerUnit == 100f && (Manager.Scene.Atlases.Contains(button.image.sprite.texture) || button.image.sprite.texture.width == 32)));
		}

		[Fact]
		public void OptionBarButtons_GetTheirOverlayOnTheBaseOrAloneWhenTransparent() => Isolated.Run(OptionBody);
		private static void OptionBody()
		{
			// The base is red in the language folder; the overlays are blank but Listed's, half-transparent blue.
			var icons = new[] { "Button Object", "Button HSPE", "PoseLoaderToggle", "Button Listed", "Button Transparent" };
			LanguageTests.WriteWebP(Path.Combine("plugins", "IconBase32.webp"), 32, 32, new byte[] { 200, 0, 0, 255 });
			LanguageTests.WriteWebP(Path.Combine("plugins", "option", "x2", "B9D539DF.webp"), 64, 64, new byte[] { 0, 0, 255, 128 });
			try
			{
				LanguageTests.Start("en", 1080);
			}
			finally
			{
				// Deletes the parent of LanguageTests.folder recursively, even when Start throws.
				Directory.Delete(Path.GetDirectoryName(LanguageTests.folder), true);
			}
			var moveButton = Bar(Bars.Option).Last(button => button.name == "Button Object");
			var sprites = icons.Select(name => name == "Button Object" ? moveButton.image.sprite : Icon(Bars.Option, name)).ToArray();
			Assert.All(sprites, sprite => Assert.Equal((64, 200f), (sprite.texture.width, sprite.pixelsPerUnit)));
			Assert.Equal(new[] { "move", "hspe", "pose", "listed", "transparent" }, sprites.Select(sprite => sprite.name));
			// Listed's overlay has alpha 128, so it blends with the red base: the result is
			// opaque, with red 101 and blue 128.
			Assert.All(LanguageTests.Pixels(sprites[3].texture), pixel => Assert.Equal(new Color32(101, 0, 128, 255), pixel));
			Assert.All(sprites.Take(3), sprite => Assert.All(LanguageTests.Pixels(sprite.texture), pixel => Assert.Equal(new Color32(200, 0, 0, 255), pixel)));
			Assert.All(LanguageTests.Pixels(sprites[4].texture), pixel => Assert.Equal(default(Color32), pixel));
			Assert.Equal(32, Icon(Bars.Option, "Button Unlisted").texture.width);
		}

		[Fact]
		public void VngeDuplicate_TakesTheEarlierPlace_AndRemappedHashesGetAnIcon() => Isolated.Run(VngeBody);
		private static void VngeBody()
		{
			Program.Start(1080);
			Assert.Equal((64, "remapped"), (Icon(Bars.Option, "Button Remapped").texture.width, Icon(Bars.Option, "Button Remapped").name));
			var first = Bar(Bars.Option).Single(button => button.name == "Button VNGE");
			var place = first.transform.position;
			((GuiBehavior)Object.FindObjectOfType(typeof(GuiBehavior))).AddButton();
			var later = Bar(Bars.Option).Last();
			Assert.NotEqual(place, later.transform.position);
			Engine.RunFrames(2);
			Assert.False(first);
			Assert.Equal((later, place), (Bar(Bars.Option).Single(button => button.name == "Button VNGE"), later.transform.position));
			Assert.Equal(64, later.image.sprite.texture.width);
		}
	}
}
