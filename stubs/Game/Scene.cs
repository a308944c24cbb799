// Stand-in for the game's scene loading (Assembly-CSharp.dll): builds the studio scene as the plug-in finds it
// (the three bars, the panels it fixes, the sprite holders, sprites on the studio atlases) and the maker's
// sidebar, and opens the studio's dialogs as the game does. The atlases are unreadable, as the game's are, and
// each pixel tells its place: (x, y, x >> 8 | y >> 8 << 4, 255) in the low bits.
using Studio;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Manager
{
	public static class Scene
	{
		public static readonly string[] AtlasNames = { "SpriteAtlasTexture-studio (Group 0)-512x512-fmt3", "SpriteAtlasTexture-studio (Group 1)-2048x2048-fmt4", "SpriteAtlasTexture-studio (Group 2)-512x512-fmt12", "SpriteAtlasTexture-studio (Group 3)-64x32-fmt10", "sp_sn_60_00_00", "sp_sn_62_00_00" };
		public static Texture2D[] Atlases { get; private set; }
		/// <summary>The game's sprites by name.</summary>
		public static readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();
		private static int next;

		public static T Open<T>() where T : MonoBehaviour => new GameObject(typeof(T).Name, typeof(RectTransform)).AddComponent<T>();

		public static void LoadStudio()
		{
			var scale = Screen.height / 720f;
			Atlases = new[] { Atlas(0, 512, 512), Atlas(1, 2048, 2048), Atlas(2, 512, 512), Atlas(3, 64, 32), Atlas(4, 32, 32), Atlas(5, 64, 32) };
			AddSprite("sp_sn_09_00_01", 1, 875, 1229, 24, 24);
			AddSprite("sp_sn_09_00_03", 1, 683, 1201, 52, 48);
			AddSprite("sp_sn_23_00_06", 1, 1584, 447, 128, 181, 12);
			AddSprite("sp_sn_34_00_01", 1, 1104, 941, 416, 48);
			AddSprite("sp_sn_34_00_02", 1, 758, 991, 416, 48);
			AddSprite("sp_sn_35_00_00", 1, 0, 790, 416, 160);
			AddSprite("sp_sn_35_00_02", 1, 354, 324, 416, 160, 16);
			AddSprite("sp_sn_35_00_03", 1, 0, 628, 416, 160);
			AddSprite("sp_sn_35_00_04", 1, 226, 0, 416, 160);
			AddSprite("sp_sn_55_00_00", 1, 0, 952, 168, 116, 8);
			AddSprite("sp_sn_36_00_00", 0, 260, 200, 88, 40, 8);
			AddSprite("sp_sn_36_00_01", 0, 170, 200, 88, 40, 8);
			AddSprite("sp_sn_38_00_00", 0, 326, 42, 64, 24);
			AddSprite("sp_sn_38_00_01", 0, 438, 0, 64, 24);
			AddSprite("sp_sn_38_00_02", 0, 324, 260, 64, 24);
			AddSprite("sp_sn_38_00_03", 0, 242, 424, 64, 24);
			var help = new Texture2D(1280, 720, TextureFormat.ARGB32, false) { name = "sp_sn_50_00_00" };
			Sprites[help.name] = Sprite.Create(help, new Rect(0f, 0f, 1280f, 720f), new Vector2(0.5f, 0.5f));
			Sprites[help.name].name = help.name;

			var root = new GameObject("StudioScene", typeof(RectTransform));
			var studioScene = root.AddComponent<StudioScene>();
			var studio = root.AddComponent<global::Studio.Studio>();
			Transform Canvas(string name)
			{
				var canvas = Child(root.transform, name);
				canvas.AddComponent<Canvas>();
				canvas.transform.localScale = new Vector3(scale, scale, 1f);
				return canvas.transform;
			}
			var main = Canvas("Canvas Main Menu");
			var objectList = Canvas("Canvas Object List");
			var system = Canvas("Canvas System Menu");

			// The menu bar: two rows of four, two buttons sharing one sprite.
			for (int i = 0; i < 8; i++)
				AddButton(main, $"00_Command/Button Menu {i}", i < 2 ? "sp_sn_01_00_00" : $"sp_sn_01_00_0{i}", 20 + 34 * (i % 4), 700 + 24 * (i / 4));
			// The option bar: the eleven stock buttons in two columns rising from the bar's foot, on the other atlases.
			AddSprite("sp_sn_13_00_00", 0, 0, 0, 32, 32);
			AddSprite("sp_sn_13_00_01", 0, 10.25f, 300.5f, 20, 20.5f);
			AddSprite("sp_sn_13_00_02", 2, 0, 0, 32, 32, 4);
			AddSprite("sp_sn_13_00_03", 3, 0, 0, 16, 16);
			AddSprite("sp_sn_60_00_00", 4, 0, 0, 32, 32);
			AddSprite("sp_sn_62_00_00", 5, 0, 0, 64, 32);
			for (int i = 6; i < 11; i++)
				AddSprite($"sp_sn_13_00_{i:00}", i % 2 * 2, 32 * i, 64, 32, 32);
			var optionButtonNames = new[] { "Button Object", "Button Map", "Button Center", "Button Axis", "Button Camera", "Button Target", "Button Gimmick", "Button Axis Trans", "Button Axis Center", "Button Undo", "Button Redo" };
			for (int i = 0; i < optionButtonNames.Length; i++)
				AddButton(system, "01_Button/" + optionButtonNames[i], i == 4 || i == 5 ? Atlases[i].name : $"sp_sn_13_00_{i:00}", 20 + 34 * (i % 2), 20 + 34 * (i / 2));
			// The work bar.
			var workButtonNames = new[] { "Button Route", "Button Folder", "Button Delete" };
			for (int i = 0; i < workButtonNames.Length; i++)
				AddButton(objectList, "Image Bar/" + workButtonNames[i], $"sp_sn_20_00_0{i}", 20 + 34 * i, 0);

			// The lists' scroll views, on no atlas.
			foreach (var list in new[] { "00_Female", "01_Male", "05_Costume" })
			{
				var texture = new Texture2D(16, 16, TextureFormat.ARGB32, false) { name = "list_bg " + list };
				Sprites[texture.name] = Sprite.Create(texture, new Rect(0f, 0f, 16f, 16f), new Vector2(0.5f, 0.5f));
				AddImage(Child(main, "01_Add/" + list + "/Scroll View"), texture.name);
			}
			// The state panel, where KKAPI adds its rows after Etc.
			foreach (var row in new[] { "Image State", "State", "Image Etc", "Etc", "Image Liquid", "Liquid" })
				AddImage(Child(main, "02_Manipulate/00_Chara/01_State/Viewport/Content/" + row), "sp_sn_09_00_03");
			AddButton(main, "02_Manipulate/00_Chara/01_State/Viewport/Content/Image Etc/Button", "sp_sn_09_00_03");
			main.Find("02_Manipulate/00_Chara/01_State/Viewport/Content/Image Liquid").GetComponent<Image>().overrideSprite = Get("sp_sn_18_00_00")[0];
			// The kinematic panels.
			AddImage(Child(main, "02_Manipulate/00_Chara/02_Kinematic/00_FK"), "sp_sn_14_00_00");
			foreach (var name in new[] { "Text Function", "Text Draw", "Text All", "Text Body", "Text Right Hand", "Text Left Hand", "Text Right Leg", "Text Left Leg", "Text Size" })
				Child(main, "02_Manipulate/00_Chara/02_Kinematic/01_IK/" + name).AddComponent<Text>().text = name.Substring(5);
			Child(main, "02_Manipulate/00_Chara/02_Kinematic/02_LookAt");
			// The screen effect groups, each under its header; the game toggles Sun itself.
			const string effects = "04_System/01_Screen Effect/Screen Effect/Viewport/Content/";
			foreach (var group in new[] { "Fog", "Sun", "Grain" })
			{
				AddButton(main, effects + "Image " + group + "/Button", "sp_sn_09_00_03");
				Child(main, effects + group + "/Toggle " + group).AddComponent<Toggle>();
			}
			var sun = main.Find(effects + "Sun").gameObject;
			main.Find(effects + "Image Sun/Button").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => sun.SetActive(!sun.activeSelf));

			// The sprite holders.
			var logoList = studio.logoList;
			logoList.spriteLogo = Enumerable.Range(0, 10).Select(i => AddSprite($"sp_sn_58_00_{i:00}", 1, i % 5 * 300, 1600 + i / 5 * 110, 280, 100)).ToArray();
			logoList.imageLogo = AddImage(Child(main, "Image Logo", 600, 20), "sp_sn_58_00_00");
			logoList.UpdateLogo();
			studio.m_TreeNodeCtrl = Child(objectList, "TreeNodeCtrl").AddComponent<TreeNodeCtrl>();
			studio.m_WorkspaceCtrl.studioScene = studioScene;
			var chara = studio.manipulatePanelCtrl.charaPanelInfo.mpCharCtrl;
			chara.voiceControl.spriteRepeat = Get("sp_sn_16_00_00", "sp_sn_16_00_01");
			chara.voiceControl.spriteExpansion = Get("sp_sn_16_00_02", "sp_sn_16_00_03");
			chara.voiceControl.voiceRegistrationList.spriteDelete = Sprites["sp_sn_35_00_03"];
			chara.stateInfo.spriteVisible = Get("sp_sn_16_00_04", "sp_sn_16_00_05");
			chara.costumeInfo.fileSort.spriteSort = Get("sp_sn_16_00_06", "sp_sn_16_00_07");
			var light = studio.manipulatePanelCtrl.lightPanelInfo.mpLightCtrl;
			light.backgroundInfoDirectional.sprit = light.backgroundInfoPoint.sprit = light.backgroundInfoSpot.sprit = Get("sp_sn_17_00_00", "sp_sn_17_00_01");
			studio.systemButtonCtrl.spriteExpansion = Get("sp_sn_17_00_02", "sp_sn_17_00_03");
			studio.systemButtonCtrl.spriteSave = Get("sp_sn_17_00_04")[0];
			studio.systemButtonCtrl.spriteInit = Get("sp_sn_17_00_05")[0];
			studio.routeControl.spritePlay = Get("sp_sn_17_00_06", "sp_sn_17_00_07");
			studioScene.optionCtrl.spriteActive = Get("sp_sn_17_00_08", "sp_sn_17_00_09");
			var draw = studioScene.drawInfo;
			draw.spriteMenu = Get("sp_sn_02_00_00", "sp_sn_02_00_01");
			draw.spriteWork = Get("sp_sn_02_00_02", "sp_sn_02_00_03");
			draw.spriteMove = Get("sp_sn_02_00_04", "sp_sn_02_00_05");
			draw.spriteColor = Get("sp_sn_02_00_06", "sp_sn_02_00_07");
			draw.spriteOption = Get("sp_sn_02_00_08", "sp_sn_02_00_09");
			draw.spriteCamera = Get("sp_sn_02_00_10", "sp_sn_02_00_11");
			studioScene.modeInfo.spriteModeMove = Get("sp_sn_03_00_00", "sp_sn_03_00_01");
			studioScene.modeInfo.spriteModeRotate = Get("sp_sn_03_00_02", "sp_sn_03_00_03");
			studioScene.modeInfo.spriteModeScale = Get("sp_sn_03_00_04", "sp_sn_03_00_05");
			studioScene.cameraInfo.spriteCamera = Get("sp_sn_04_00_00", "sp_sn_04_00_01");
			for (int i = 0; i < 2; i++)
			{
				var node = Child(objectList, "TreeNodeCtrl/Node " + i).AddComponent<TreeNodeObject>();
				node.m_SpriteState = Get("sp_sn_05_00_00", "sp_sn_05_00_01");
				node.m_SpriteVisible = Get("sp_sn_05_00_02", "sp_sn_05_00_03");
			}
			var outsideSound = Child(main, "03_Sound/Outside").AddComponent<OutsideSoundControl>();
			var bgm = Child(main, "03_Sound/BGM").AddComponent<BGMControl>();
			var env = Child(main, "03_Sound/ENV").AddComponent<ENVControl>();
			outsideSound.spriteRepeat = bgm.spriteRepeat = env.spriteRepeat = Get("sp_sn_06_00_00", "sp_sn_06_00_01");
			outsideSound.spriteExpansion = bgm.spriteExpansion = env.spriteExpansion = Get("sp_sn_06_00_02", "sp_sn_06_00_03");
			Child(main, "01_Add/00_Female").AddComponent<CharaList>().charaFileSort.spriteSort = Get("sp_sn_07_00_00", "sp_sn_07_00_01");
			Child(main, "02_Manipulate/00_Chara/05_Pause").AddComponent<PauseRegistrationList>();
		}

		/// <summary>
		/// The maker's sidebar: the KKAPI window with its toggles in a four-column grid.
		/// </summary>
		public static void LoadMaker(int toggles)
		{
			var drawWindow = Child(new GameObject("CharaCustom", typeof(RectTransform)).transform, "CustomControl/Canvas_AIAPI_Sidebar/DrawWindow");
			var dwMain = Child(drawWindow.transform, "dwMain_AIAPI");
			((RectTransform)drawWindow.transform).offsetMin = new Vector2(-120f, -240f);
			((RectTransform)dwMain.transform).offsetMin = new Vector2(-110f, -230f);
			var items = Child(dwMain.transform, "dwInner_AIAPI/items");
			var grid = items.AddComponent<GridLayoutGroup>();
			grid.constraintCount = 4;
			grid.cellSize = new Vector2(100f, 24f);
			grid.spacing = new Vector2(4f, 2f);
			for (int i = 0; i < toggles; i++)
			{
				var toggle = new GameObject("plugTgl_AIAPI(Clone)(MakerAPI)", typeof(RectTransform), typeof(Toggle));
				toggle.transform.SetParent(items.transform, false);
			}
		}

		private static Texture2D Atlas(int index, int width, int height)
		{
			var texture = new Texture2D(width, height, TextureFormat.ARGB32, false) { name = AtlasNames[index] };
			texture.SetPixels32(Enumerable.Range(0, width * height).Select(i => new Color32((byte)(i % width), (byte)(i / width), (byte)(i % width >> 8 | i / width >> 8 << 4), 255)).ToArray());
			texture.Apply(false, true);
			return texture;
		}
		private static Sprite AddSprite(string name, int atlas, float x, float y, float width, float height, float border = 0f)
		{
			var sprite = Sprite.Create(Atlases[atlas], new Rect(x, y, width, height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.Tight, new Vector4(border, border, border, border));
			sprite.name = name;
			return Sprites[name] = sprite;
		}
		/// <summary>The game's sprites of these names; a name not made yet gets a 32 × 32 place in the group 1 atlas.</summary>
		private static Sprite[] Get(params string[] names) => names.Select(name => Sprites.TryGetValue(name, out var sprite) ? sprite : AddSprite(name, 1, 4 + next % 40 * 48, 1820 + next++ / 40 * 40, 32, 32)).ToArray();

		/// <summary>The object at this path below parent, made where missing, at (x, y) in its parent.</summary>
		public static GameObject Child(Component parent, string path, float x = 0f, float y = 0f)
		{
			var transform = parent.transform;
			foreach (var part in path.Split('/'))
			{
				var child = transform.Find(part);
				if (child == null)
				{
					child = new GameObject(part, typeof(RectTransform)).transform;
					child.SetParent(transform, false);
				}
				transform = child;
			}
			transform.localPosition = new Vector3(x, y, 0f);
			return transform.gameObject;
		}
		public static Image AddImage(GameObject gameObject, string sprite)
		{
			var image = gameObject.AddComponent<Image>();
			image.sprite = Get(sprite)[0];
			((RectTransform)gameObject.transform).sizeDelta = new Vector2(32f, 32f);
			return image;
		}
		public static UnityEngine.UI.Button AddButton(Component parent, string path, string sprite, float x = 0f, float y = 0f)
		{
			var gameObject = Child(parent, path, x, y);
			AddImage(gameObject, sprite);
			return gameObject.AddComponent<UnityEngine.UI.Button>();
		}
	}
}
