/*
 * Checks the sprites shown by studio dialogs opened with Scene.Open after Program.Start, in two
 * separate Isolated.Run bodies, one at 1080 and one at 720. At 1080 sliced game sprites must come
 * back rebuilt with larger textures and pixelsPerUnit 200, and be shared by every dialog that
 * shows the same one. At 720 each dialog must show the Scene.Sprites entry itself.
 */
using Example;
using Studio;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Scene = Manager.Scene;

namespace Tests
{
	public class DialogTests
	{
		/// <summary>
		/// With no path the component's own Image is read; otherwise it is the child found by
		/// Transform.Find, which must exist.
		/// </summary>
		private static Sprite Sprite(Component dialog, string path = null) => (path == null ? dialog : dialog.transform.Find(path)).GetComponent<Image>().sprite;

		[Fact]
		public void Dialogs_ShowTheSpritesStartBuilt()
		{
			Isolated.Run(Scale2Body);
			Isolated.Run(Scale1Body);
		}
		private static void Scale2Body()
		{
			Program.Start(1080);
			var background = Scene.Open<BackgroundList>();
			var pause = Scene.Open<PauseRegistrationList>();
			var check = Scene.Open<CheckScene>();
			var exit = Scene.Open<ExitScene>();
			var load = Scene.Open<SceneLoadScene>();
			var help = Scene.Open<ShortcutMenuScene>();
			Engine.RunFrame();
			// FrameList opens only after a frame has run, and it must show the very sprite object
			// BackgroundList shows, not an equal copy.
			var frame = Scene.Open<FrameList>();
			Engine.RunFrame();
			// A sliced sprite of the game is rebuilt with its border and pivot at twice the scale, and kept.
			var list = Sprite(background);
			// The pivot 168, 116 is half of the 336 × 232 texture: a centred pivot, stored in
			// pixels the way Sprite.Create keeps it.
			Assert.Equal(("sp_sn_55_00_00", 336, 232, new Vector4(16f, 16f, 16f, 16f), 200f, new Vector2(168f, 116f)), (list.name, list.texture.width, list.texture.height, list.border, list.pixelsPerUnit, list.pivot));
			Assert.Same(list, Sprite(frame));
			Assert.Equal(("sp_sn_23_00_06", 24f), (Sprite(pause).name, Sprite(pause).border.x));
			Assert.Equal(("sp_sn_36_00_00", "sp_sn_36_00_01", 176, 16f), (Sprite(check.buttonYes).name, Sprite(check.buttonNo).name, Sprite(check.buttonYes).texture.width, Sprite(check.buttonNo).border.w));
			Assert.Same(Sprite(check.buttonYes), Sprite(exit.yes));
			Assert.Equal(("sp_sn_35_00_02", 32f), (Sprite(exit, "Canvas/Panel/Image").name, Sprite(exit, "Canvas/Panel/Image").border.y));
			// Plain sprites stay as Start cut them.
			Assert.Equal((48, 100f, new Vector4()), (Sprite(load.buttonClose).texture.width, Sprite(load.buttonClose).pixelsPerUnit, Sprite(load.buttonClose).border));
			Assert.Equal(new[] { "sp_sn_38_00_00", "sp_sn_38_00_01", "sp_sn_38_00_02", "sp_sn_38_00_03" }, new[] { load.buttonCancel, load.buttonLoad, load.buttonImport, load.buttonDelete }.Select(button => Sprite(button).texture.name));
			Assert.Equal((832, 832, 832), (load.spriteLoad.texture.width, load.spriteImport.texture.width, load.spriteDelete.texture.width));
			Assert.Equal(("sp_sn_50_00_00", 2560), (Sprite(help, "Canvas/Panel").name, Sprite(help, "Canvas/Panel").texture.width));
		}
		private static void Scale1Body()
		{
			Program.Start(720);
			var check = Scene.Open<CheckScene>();
			var load = Scene.Open<SceneLoadScene>();
			var help = Scene.Open<ShortcutMenuScene>();
			Engine.RunFrame();
			// At 720 no rebuilt copy is made: the check and load scenes and the close button show
			// the Scene.Sprites entries themselves.
			Assert.Equal((Scene.Sprites["sp_sn_36_00_00"], Scene.Sprites["sp_sn_09_00_01"], Scene.Sprites["sp_sn_34_00_01"]), (Sprite(check.buttonYes), Sprite(load.buttonClose), load.spriteLoad));
			// The help sprite's scale comes from the canvas: 1 × 1.5 rounds up to 2.
			Assert.Equal(2560, Sprite(help, "Canvas/Panel").texture.width);
		}
	}
}
