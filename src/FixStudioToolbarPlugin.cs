/*
 * Rebuilds Studio's toolbar and dialog sprites at 2x or 4x, or from a per-language resource
 * folder, and rearranges and redraws the option and work toolbar buttons that other plugins add.
 * Awake checks that the WebP decoder loads. The Start coroutine then waits for the three toolbar
 * roots, picks Language and TextureScale, cuts replacement sprites through one
 * original-to-replacement table, applies the Harmony patches and starts both toolbar coroutines.
 * Scene postfixes later hand out the sprites cached in static fields. The Instantiate postfix
 * reschedules a toolbar coroutine when a new object appears under a toolbar root. Outside Studio
 * the plugin only widens the maker sidebar.
 */
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using Illusion.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BitOperations = System.Numerics.BitOperations;

namespace FixStudioToolbar
{
	/// <summary>
	/// All three listed processes load the plugin, but only the one whose productName is
	/// StudioNEOV2 runs the sprite and toolbar work. In the others, Start only subscribes to the
	/// maker's loading event.
	/// </summary>
	[BepInPlugin(GUID, PluginName, Version)]
	[BepInProcess("HoneySelect2")]
	[BepInProcess("HoneySelect2VR")]
	[BepInProcess("StudioNEOV2")]
	[Browsable(false)]
	public class FixStudioToolbarPlugin : BaseUnityPlugin
	{
		public const string GUID = "SolmeRix.FixStudioToolbarPlugin";
		public const string PluginName = "FixStudioToolbarPlugin";
		public const string Version = "0.4.66";

		/// <summary>
		/// Covers instance and static, public and private members, because most reflection here
		/// reaches private fields and methods of other plugins' types.
		/// </summary>
		private const BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// Evaluated once, when the class initialises. It is false in the other two processes,
		/// which take the maker branch of Start and skip Awake's setup and OnGUI.
		/// </summary>
		private static readonly bool InsideStudio = Application.productName == "StudioNEOV2";

		/// <summary>
		/// Textures whose sprites get replaced. Start keeps this order when it resolves them and
		/// drops any name that no Image uses. CreateSprite uses the last two whole, which is why
		/// the cleanup after cutting keeps those two alive.
		/// </summary>
		private static readonly string[] targetTextureNames = new string[] { "SpriteAtlasTexture-studio (Group 0)-512x512-fmt3", "SpriteAtlasTexture-studio (Group 1)-2048x2048-fmt4", "SpriteAtlasTexture-studio (Group 2)-512x512-fmt12", "SpriteAtlasTexture-studio (Group 3)-64x32-fmt10", "sp_sn_60_00_00", "sp_sn_62_00_00" };
		/// <summary>
		/// Studio's own system-menu buttons. InitializeOption keeps only those whose sprite still
		/// comes from a target texture as DefaultOptionButtons, and these anchor the rearranged
		/// option grid.
		/// </summary>
		private static readonly string[] optionButtonNames = new string[] { "Button Object", "Button Map", "Button Center", "Button Axis", "Button Camera", "Button Target", "Button Gimmick", "Button Axis Trans", "Button Axis Center", "Button Undo", "Button Redo" };
		/// <summary>
		/// Work-bar icon hashes that have replacement files under plugins\work.
		/// SetWorkPluginTexture assigns the first two from the namespace of a route button's click
		/// listener and the fourth from the button name; the others are matched against texture
		/// content hashes.
		/// </summary>
		private static readonly uint[] workPluginButtonHashes = new uint[] {
			190485488u  /* MaterialEditor */, 1471215988u /* StudioCustomMasking */,
			2977329113u, 1551795286u
		};
		/// <summary>
		/// Option-bar hashes for which GetOptionButtonAndHash keeps only the newest button. A later
		/// button with the same hash takes the earlier one's position, and the earlier one is
		/// destroyed.
		/// </summary>
		private static readonly uint[] optionVNGEButtonHashes = new uint[] {
			2041851861u, 3543265582u, 3826232256u,
			232591870u, 1393540143u,
			869297566u, 1671468786u,
			3860340869u, 2297455282u
		};
		/// <summary>
		/// Every option-bar hash that has an overlay file, named by the hash as eight uppercase hex
		/// digits under plugins\option\x{scale}. The Concat appends the hashes above so that those
		/// buttons are redrawn too.
		/// </summary>
		private static readonly uint[] optionPluginButtonHashes = new uint[] {
			2672297999u /* Button Object */, 3117758943u, 3503752782u, 2107264167u,
			527163394u, 3557439995u, 2800454938u, 1110173823u,
			2073823124u, 3042702204u, 3572529500u, 7080014u,
			818052036u, 2641045088u, 4044015122u, 1268914885u,
			3923396805u, 4275240386u, 3989662169u, 2722014460u,
			724190089u, 1508929907u, 3684382932u, 2957524388u,
			2119777744u, 866776194u, 3253503605u, 3773440843u,
			3484946103u, 1076745312u, 718515573u, 2267885952u,
			2084070177u, 3468185403u, 1972318018u, 3497453746u,
			4237173250u, 404002649u, 2797528343u, 3741502927u,
			283461900u, 2845000722u, 105614726u, 3229743223u
		}.Concat(optionVNGEButtonHashes).ToArray();
		/// <summary>
		/// Subset of the option hashes whose overlay SetOptionPluginTexture uses alone, without the
		/// IconBase32 background.
		/// </summary>
		private static readonly uint[] transparentButtonHashes = new uint[] {
			527163394u, 3557439995u, 2800454938u,
			1110173823u, 1508929907u, 3484946103u,
			1076745312u, 718515573u, 2267885952u,
			2084070177u, 3468185403u, 283461900u
		};
		/// <summary>
		/// Label objects under the IK panel that FixIK indents by one leading space.
		/// </summary>
		private static readonly string[] ikTextNames = new string[] { "Text Function", "Text Draw", "Text All", "Text Body", "Text Right Hand", "Text Left Hand", "Text Right Leg", "Text Left Leg", "Text Size" };

		/// <summary>
		/// Backing delegate of a UnityEvent runtime listener. It is read through reflection to
		/// learn which namespace registered a button's click handler, which is how buttons added by
		/// KKAPI, MoveController and the two KK_Plugins namespaces are recognised.
		/// </summary>
		private static readonly FieldInfo buttonDelegateField = typeof(InvokableCall).GetField("Delegate", bindingAttr);
		/// <summary>
		/// Same field for a toggle's bool listener, checked by FixKKAPIHorizontalRuleButtons.
		/// </summary>
		private static readonly FieldInfo toggleDelegateField = typeof(InvokableCall<bool>).GetField("Delegate", bindingAttr);

		/// <summary>
		/// This one instance serves the KKAPI hook in Awake, the attribute patches applied by
		/// PatchAll in Start, and the manual patches on other plugins' methods.
		/// </summary>
		private static readonly Harmony harmony = new Harmony(GUID);

		/// <summary>
		/// The main menu, work bar and option bar roots. Start assigns all three before PatchAll
		/// runs, so the Instantiate postfix and the toolbar coroutines can dereference them.
		/// </summary>
		private static GameObject menuGameObject;
		private static GameObject workGameObject;
		private static GameObject optionGameObject;

		/// <summary>
		/// Per-language folder next to the plugin assembly, set only when the configured language
		/// is not ja and the folder exists. LoadTexture reads from it first and falls back to the
		/// embedded resources when it is null or a file is missing.
		/// </summary>
		private static string resourcesPath = null;

		/// <summary>
		/// Names given to textures this plugin created. The TranslateTexture prefix matches by name
		/// only, so a game texture that carries the same name is skipped as well.
		/// </summary>
		private static readonly List<string> textureNames = new List<string>();

		/// <summary>
		/// Sprites built in Start and handed to dialogs by the scene postfixes. Each stays null
		/// when its source texture was not loaded, and SetSprite, or the null checks in the
		/// SceneLoadScene postfix, then leave the dialog unchanged.
		/// </summary>
		private static Sprite sp_sn_09_00_01; // SceneLoadScene Close
		private static Sprite sp_sn_09_00_03;
		private static Sprite sp_sn_09_00_05;
		private static Sprite sp_sn_23_00_06;
		private static Sprite sp_sn_34_00_01; // SceneLoadScene Load(small)
		private static Sprite sp_sn_34_00_02; // SceneLoadScene Import(small)
		private static Sprite sp_sn_35_00_00;
		private static Sprite sp_sn_35_00_02;
		private static Sprite sp_sn_36_00_00; // Yes(small)
		private static Sprite sp_sn_36_00_01; // No(small)
		private static Sprite sp_sn_38_00_00; // SceneLoadScene Cancel
		private static Sprite sp_sn_38_00_01; // SceneLoadScene Load
		private static Sprite sp_sn_38_00_02; // SceneLoadScene Import
		private static Sprite sp_sn_38_00_03; // SceneLoadScene Delete
		private static Sprite sp_sn_50_00_00;
		private static Sprite sp_sn_55_00_00; // Background and camera frame/Frame list

		/// <summary>
		/// Raised from the option coroutine's finally block when a run ends with more rows (or
		/// columns) than it started with, passing the new count and OptionRect. Each handler is
		/// invoked on its own and its exceptions are swallowed, so one failing subscriber does not
		/// stop the rest.
		/// </summary>
		public static event Action<int, Rect> AddOptionRows;
		public static event Action<int, Rect> AddOptionColumns;

		public static FixStudioToolbarPlugin Instance { get; private set; }
		/// <summary>
		/// Stays ja unless the AutoTranslator config names another language that has a matching
		/// resource folder.
		/// </summary>
		public static string Language { get; private set; } = "ja";
		/// <summary>
		/// Either 1, 2 or 4, chosen from the on-screen width of the default option buttons. Every
		/// replacement sprite multiplies its pixels per unit and border by this value, so a larger
		/// bitmap keeps the original's on-screen size.
		/// </summary>
		public static int TextureScale { get; private set; } = 1;

		/// <summary>
		/// Option grid state, written by InitializeOption and the option coroutine and read by the
		/// window-position fixes and by event subscribers. OptionRect's x comes from the lowest,
		/// leftmost button, and its y is that button's y lowered by one button size.
		/// </summary>
		public static UnityEngine.UI.Button[] DefaultOptionButtons { get; private set; }
		public static UnityEngine.UI.Button[] OptionButtons { get; private set; }
		public static float OptionButtonSize { get; private set; }
		public static float OptionSpan { get; private set; }
		public static float OptionMargin { get; private set; }
		public static Rect OptionRect { get; private set; }
		public static int NumberOfOptionRows { get; private set; }
		public static int NumberOfOptionCols { get; private set; }
		public static int NumberOfOptionButtons { get; private set; }

		/// <summary>
		/// Each Fix*Position method clears its own flag when first called, so a window is moved at
		/// most once. Setting a flag to false beforehand skips that move.
		/// </summary>
		public static bool DoFixHSPEPosition = true;
		public static bool DoFixAnimationControllerPosition = true;
		public static bool DoFixCharacterRandomizerPosition = true;
		public static bool DoFixOutfitPainterPosition = true;
		public static bool DoFixMoveControllerPosition = true;

		/// <summary>
		/// Win32 INI reader, used to read the language from AutoTranslator's config file.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern uint GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, StringBuilder lpReturnedstring, uint nSize, string lpFileName);
		/// <summary>
		/// The API returns the buffer size minus one, here 32767, when the value did not fit, so
		/// such a length returns null. A missing key gives lpDefault, which means the caller's
		/// empty default comes back as an empty string.
		/// </summary>
		private static string GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, string lpFileName)
		{
			var sb = new StringBuilder(32768);
			var len = GetPrivateProfileString(lpApplicationName, lpKeyName, lpDefault, sb, 32768U, lpFileName);
			if (len >= 32767U) return null;
			return sb.ToString(0, (int)len);
		}
		/// <summary>
		/// Instance is set in every process. In Studio, calling WebPGetInfo with a null buffer
		/// forces the decoder's native library to load. If the library is missing, the plugin
		/// removes itself from the chainloader's list, records a dependency error and destroys
		/// itself before any patch is applied.
		/// </summary>
		private void Awake()
		{
			Instance = this;
			if (!InsideStudio) return;

			try
			{
				WebP.Decode.WebPGetInfo(null, UIntPtr.Zero, out var width, out var height);
			}
			catch (DllNotFoundException ex)
			{
				Chainloader.PluginInfos.Remove(GUID);
				var msg = "Could not load [" + PluginName + " " + Version + "] because it has missing dependencies: " + ex.Message;
				Chainloader.DependencyErrors.Add(msg);
				Logger.LogError(msg);
				Destroy(this);
				return;
			}
			// The KKAPI toolbar hook is applied here in Awake, earlier than the patches made in
			// Start, using the same Harmony instance.
			if (Chainloader.PluginInfos.TryGetValue("marco.kkapi", out var plugin))
				KKAPI.Studio.UI.Toolbars.FixToolbarDataStorage.Hook(plugin, harmony);
			StartCoroutine(Awaked());
		}
		/// <summary>
		/// Defers the FashionLine icon fix to the end of the frame in which Awake ran.
		/// </summary>
		private IEnumerator Awaked()
		{
			yield return new WaitForEndOfFrame();
			FashionLineAwaked();
		}
		/// <summary>
		/// Polls once per frame until each toolbar root exists, in order, then waits for the end of
		/// the frame. Everything after that runs in a single frame with no further yield. This
		/// matters because textures destroyed in the finally block below stay readable until the
		/// frame ends.
		/// </summary>
		private IEnumerator Start()
		{
			if (InsideStudio)
			{
				while ((menuGameObject = GameObject.Find("StudioScene/Canvas Main Menu/00_Command")) == null)
					yield return null;
				while ((workGameObject = GameObject.Find("StudioScene/Canvas Object List/Image Bar")) == null)
					yield return null;
				while ((optionGameObject = GameObject.Find("StudioScene/Canvas System Menu/01_Button")) == null)
					yield return null;
				yield return new WaitForEndOfFrame();

				// Language is read from AutoTranslator's config only when that plugin is loaded,
				// and jp is accepted as another spelling of ja.
				if (Chainloader.PluginInfos.ContainsKey("gravydevsupreme.xunity.autotranslator"))
				{
					var lang = GetPrivateProfileString("General", "Language", "", Path.Combine(Paths.ConfigPath, "AutoTranslatorConfig.ini"));
					if (!NullCheck.IsNullOrEmpty(lang))
					{
						if (lang == "jp") lang = "ja";
						if (lang != "ja")
						{
							// The local variable shadows the static field. The field is assigned
							// only when the folder exists, so an unsupported language leaves both
							// Language and resourcesPath at their defaults.
							var resourcesPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FixStudioToolbar.Resources\\" + lang);
							if (Directory.Exists(resourcesPath))
							{
								FixStudioToolbarPlugin.resourcesPath = resourcesPath;
								Language = lang;
							}
						}
					}
				}

				// TextureScale must be set before any sprite is cut, because every size below is
				// multiplied by it.
				TextureScale = InitializeOption();
				// FindObjectsOfTypeAll also returns inactive Images, so panels not yet shown are
				// covered. Each target name resolves to the texture of the first Image that uses
				// it, and the Unity bool check drops names with no match.
				var images = Resources.FindObjectsOfTypeAll<UnityEngine.UI.Image>();
				var textures = targetTextureNames.Select(name => images.FirstOrDefault(image => image.sprite?.texture.name == name)?.sprite.texture).Where(texture => texture).ToArray();
				// At scale 1 in Japanese the game's textures are kept and nothing in this block
				// runs.
				if (TextureScale > 1 || Language != "ja")
				{
					// Swaps each found texture for the decoded WebP of the same name from
					// Texture\x{scale}. The name is kept so that CreateSprite can match a sprite's
					// texture by name; failed loads drop out.
					textures = textures.Select(texture => LoadTexture($"Texture\\x{TextureScale}\\{texture.name}.webp", texture.name)).Where(texture => texture).ToArray();
					textureNames.AddRange(textures.Select(texture => texture.name));
					try
					{
						// Maps each original sprite to its replacement. A sprite shared by many
						// Images or arrays is therefore cut once, and every user ends up holding
						// the same new object.
						var table = new Dictionary<Sprite, Sprite>();

						// The group 1 replacement texture, which is also the source for the list
						// backgrounds, the dialog parts and the delete sprites cut in
						// SetBehaviourTexture.
						var texture10 = textures.FirstOrDefault(texture => texture.name == "SpriteAtlasTexture-studio (Group 1)-2048x2048-fmt4");
						// The logo Image is skipped here because ReplaceLogoSprite rebuilds its
						// sprites separately.
						foreach (var image in images.Except(new[] { Studio.Studio.Instance.logoList.imageLogo }))
						{
							// When neither sprite came from a replaced texture, a Scroll View
							// directly under one of three list panels gets a background cut from
							// fixed group 1 coordinates. The coordinates are unscaled pixels, and
							// Clipping multiplies them by TextureScale.
							if (!ReplaceSprite(image, textures, table))
							{
								if (texture10)
								{
									var transform = image.transform;
									if (transform.name == "Scroll View")
									{
										transform = transform.parent;
										if (transform != null)
										{
											switch (transform.name)
											{
												case "00_Female":
													image.sprite = Clipping(texture10, "sp_sn_39_00_00", 1704, 0, 128, 256, image.sprite, table);
													break;
												case "01_Male":
													image.sprite = Clipping(texture10, "sp_sn_39_00_01", 1146, 532, 128, 256, image.sprite, table);
													break;
												case "05_Costume":
													image.sprite = Clipping(texture10, "sp_sn_46_00_00", 1300, 404, 128, 256, image.sprite, table);
													break;
											}
										}
									}
								}
							}
						}
						// The Studio scripts keep their own sprite arrays to swap icons at
						// runtime. Mapping those arrays through the same table gives them the same
						// new sprites the Images received.
						SetDrawTexture(textures, table);
						SetMoveTexture(textures, table);
						SetOptionTexture(textures, table);
						SetBehaviourTexture(textures, table, texture10);
						// A live view of the table's values. The Clipping overload below looks up
						// an existing sprite by name here but does not add the sprites it creates.
						var sprites = table.Values;
						if (texture10)
						{
							// Dialog sprites cut from unscaled atlas coordinates. They get a
							// centre pivot and no border until SetSprite adapts each one to the
							// Image it lands on.
							sp_sn_09_00_01 = Clipping(texture10, "sp_sn_09_00_01", 875, 1229, 24, 24, sprites);
							sp_sn_09_00_03 = Clipping(texture10, "sp_sn_09_00_03", 683, 1201, 52, 48, sprites);
							sp_sn_09_00_05 = Clipping(texture10, "sp_sn_09_00_05", 360, 1120, 52, 48, sprites);
							sp_sn_23_00_06 = Clipping(texture10, "sp_sn_23_00_06", 1584, 447, 128, 181, sprites);
							sp_sn_34_00_01 = Clipping(texture10, "sp_sn_34_00_01", 1104, 941, 416, 48, sprites);
							sp_sn_34_00_02 = Clipping(texture10, "sp_sn_34_00_02", 758, 991, 416, 48, sprites);
							sp_sn_35_00_00 = Clipping(texture10, "sp_sn_35_00_00", 0, 790, 416, 160, sprites);
							sp_sn_35_00_02 = Clipping(texture10, "sp_sn_35_00_02", 354, 324, 416, 160, sprites);
							sp_sn_55_00_00 = Clipping(texture10, "sp_sn_55_00_00", 0, 952, 168, 116, sprites);
						}
						var texture00 = textures.FirstOrDefault(texture => texture.name == "SpriteAtlasTexture-studio (Group 0)-512x512-fmt3");
						if (texture00)
						{
							sp_sn_36_00_00 = Clipping(texture00, "sp_sn_36_00_00", 260, 200, 88, 40, sprites);
							sp_sn_36_00_01 = Clipping(texture00, "sp_sn_36_00_01", 170, 200, 88, 40, sprites);
							sp_sn_38_00_00 = Clipping(texture00, "sp_sn_38_00_00", 326, 42, 64, 24, sprites);
							sp_sn_38_00_01 = Clipping(texture00, "sp_sn_38_00_01", 438, 0, 64, 24, sprites);
							sp_sn_38_00_02 = Clipping(texture00, "sp_sn_38_00_02", 324, 260, 64, 24, sprites);
							sp_sn_38_00_03 = Clipping(texture00, "sp_sn_38_00_03", 242, 424, 64, 24, sprites);
						}
					}
					finally
					{
						foreach (var texture in textures)
						{
							switch (texture.name)
							{
								case "sp_sn_60_00_00":
								case "sp_sn_62_00_00":
									break;
								default:
									Destroy(texture);
									break;
							}
						}
					}
				}

				var scale = Studio.Studio.Instance.m_TreeNodeCtrl.transform.lossyScale;
				// Takes the largest power of two not above the clamped value by shifting 2^31
				// right by its leading-zero count. Example: a tree-node lossy scale of 1.5 gives
				// 1.5 * 1.5 = 2.25, ceiling 3, and 2147483648 >> 30 = 2, so the x2 help image is
				// used.
				var helpScale = 2147483648u >> BitOperations.LeadingZeroCount((uint)Mathf.Clamp(Mathf.CeilToInt(Math.Min(scale.x, scale.y) * 1.5f), 1, 4));
				var texture50 = LoadTexture($"Texture\\x{helpScale}\\sp_sn_50_00_00.webp", "sp_sn_50_00_00");
				if (texture50)
				{
					// The rectangle is 1280x720 times helpScale, so Sprite.Create needs the
					// decoded file to be at least that size.
					sp_sn_50_00_00 = Sprite.Create(texture50, new Rect(0, 0, 1280u * helpScale, 720u * helpScale), new Vector2(0.5f, 0.5f));
					sp_sn_50_00_00.name = "sp_sn_50_00_00";
					textureNames.Add("sp_sn_50_00_00");
				}

				// These two fixes run at any scale and in any language.
				FixFKHeightAdjustUI();
				FixIK();

				// PatchAll runs after the toolbar roots are set, because the Instantiate postfix
				// dereferences them on every instantiation.
				harmony.PatchAll(typeof(FixStudioToolbarPlugin));
				// Looked up by name with throwOnError false, so type is null when AutoTranslator
				// is absent. Among the TranslateTexture overloads, the one with a ref Texture2D
				// parameter named texture and the most parameters is chosen.
				var type = Type.GetType("XUnity.AutoTranslator.Plugin.Core.AutoTranslationPlugin, XUnity.AutoTranslator.Plugin.Core", false);
				if (type != null)
				{
					var method = type.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
						.Where(method => method.Name == "TranslateTexture")
						.Select(method => new { method, parameters = method.GetParameters() })
						.Where(pair => pair.parameters.Any(parameter => parameter.ParameterType == typeof(Texture2D).MakeByRefType() && parameter.Name == "texture"))
						.OrderByDescending(pair => pair.parameters.Length)
						.FirstOrDefault()?.method;
					if (method != null)
						harmony.Patch(method, prefix: new HarmonyMethod(typeof(FixStudioToolbarPlugin).GetMethod("AutoTranslationPlugin_TranslateTexture_Prefix", bindingAttr)));
				}
				// Resolves the reflection handles IsPoseLoader needs: KKAPI's ControlObject getter
				// and PoseLoader's toolbar toggle field. If any lookup fails, IsPoseLoader returns
				// false.
				if (Chainloader.PluginInfos.TryGetValue("marco.kkapi", out var plugin))
				{
					type = plugin.Instance.GetType().Assembly.GetType("KKAPI.Maker.UI.BaseGuiEntry");
					if (type != null)
					{
						BaseGuiEntry_get_ControlObject = type.GetMethod("get_ControlObject", bindingAttr);
						if (BaseGuiEntry_get_ControlObject != null && Chainloader.PluginInfos.TryGetValue("com.toppac.PoseLoader", out plugin))
						{
							PoseLoaderPlugin = plugin.Instance;
							type = PoseLoaderPlugin.GetType().Assembly.GetType("PoseLoader.PoseLoaderPlugin");
							if (type != null)
								PoseLoaderPlugin_toolBarToggle = type.GetField("_toolBarToggle", bindingAttr);
						}
					}
				}
				if (Chainloader.PluginInfos.TryGetValue("orange.spork.moarcamzplugin", out plugin))
					FixMoarCamz(plugin.Instance);
				if (Chainloader.PluginInfos.TryGetValue("orange.spork.eyelookadjuster", out plugin))
				{
					type = plugin.Instance.GetType().Assembly.GetType("EyeLookAdjuster.EyeLookAdjusterUI");
					if (type != null)
					{
						var method = type.GetMethod("InitUI", bindingAttr);
						if (method != null)
						{
							// textures may hold a texture destroyed in the finally block above.
							// Destroy takes effect only at the end of the frame, so its pixels can
							// still be read here.
							var texture10 = textures.FirstOrDefault(texture => texture.name == "SpriteAtlasTexture-studio (Group 1)-2048x2048-fmt4");
							if (texture10)
							{
								// At scale 1 the output is 192 pixels wide and 29 high (the Height
								// variable is the width). The source region is 152 by 112 pixels,
								// read from atlas pixel (142, 1183).
								var eyeLookAdjusterWidth = 26 * TextureScale;
								var eyeLookAdjusterMargin = 2 * TextureScale;
								var eyeLookAdjusterHeight = 192 * TextureScale;
								var eyeLookAdjusterWidthWithMargin = eyeLookAdjusterWidth + 1 + eyeLookAdjusterMargin;
								var eyeLookAdjusterPixels = new Color32[eyeLookAdjusterHeight * eyeLookAdjusterWidthWithMargin];
								var eyeLookAdjusterLeftWidth = 152 * TextureScale;
								var eyeLookAdjusterLeftHeight = 112 * TextureScale;
								var eyeLookAdjusterLeftPixels = texture10.GetPixels32(142 * TextureScale, 1183 * TextureScale, eyeLookAdjusterLeftWidth, eyeLookAdjusterLeftHeight, true);
								// At scale 1 these come to heightDiff 19, repeatCount 146,
								// repeatSkipI 1, repeatSkipJ 146, repeatWidth 23, loopHeight 302
								// and skipInLoop 12618.
								var heightDiff = Math.Max((eyeLookAdjusterHeight - eyeLookAdjusterLeftWidth) / 2 - 2, 0) + 1;
								var heightDiffLow = Math.Max(eyeLookAdjusterLeftWidth - eyeLookAdjusterHeight, 0);
								var repeatCount = Math.Min(eyeLookAdjusterLeftWidth, eyeLookAdjusterHeight) - eyeLookAdjusterMargin * 2 - 2;
								var repeatSkipJ = heightDiffLow;
								heightDiffLow /= 2;
								repeatSkipJ += repeatCount - heightDiffLow++;
								var repeatSkipI = heightDiffLow;
								var repeatWidth = eyeLookAdjusterHeight - eyeLookAdjusterMargin * 2 - heightDiff - repeatCount;
								var loopHeight = eyeLookAdjusterMargin * (eyeLookAdjusterLeftWidth - 1);
								var skipInLoop = eyeLookAdjusterMargin + (eyeLookAdjusterLeftHeight - eyeLookAdjusterWidthWithMargin) * eyeLookAdjusterLeftWidth;
								var i = 0;
								var j = 0;
								// Each pass writes one 192-pixel output row: 2 edge pixels, 19
								// copies of source pixel 2, source pixels 3 to 148, 23 copies of
								// pixel 149, then pixels 150 and 151. This widens 152 to 192.
								// After source rows 0 and 1, i equals loopHeight and jumps by
								// skipInLoop to row 85, so rows 85 to 111 follow, 29 rows in all.
								do
								{
									Array.Copy(eyeLookAdjusterLeftPixels, i, eyeLookAdjusterPixels, j, eyeLookAdjusterMargin);
									eyeLookAdjusterPixels.Fill(eyeLookAdjusterLeftPixels[i += eyeLookAdjusterMargin], j += eyeLookAdjusterMargin, heightDiff);
									Array.Copy(eyeLookAdjusterLeftPixels, i += repeatSkipI, eyeLookAdjusterPixels, j += heightDiff, repeatCount);
									eyeLookAdjusterPixels.Fill(eyeLookAdjusterLeftPixels[i += repeatSkipJ], j += repeatCount, repeatWidth);
									Array.Copy(eyeLookAdjusterLeftPixels, i += 1, eyeLookAdjusterPixels, j += repeatWidth, eyeLookAdjusterMargin);
									i += i != loopHeight ? eyeLookAdjusterMargin : skipInLoop;
									j += eyeLookAdjusterMargin;
								}
								while (i < eyeLookAdjusterLeftPixels.Length);
								var eyeLookAdjusterTexture = new Texture2D(eyeLookAdjusterHeight, eyeLookAdjusterWidthWithMargin, TextureFormat.ARGB32, false);
								eyeLookAdjusterTexture.SetPixels32(eyeLookAdjusterPixels);
								eyeLookAdjusterTexture.Apply(false, true);
								eyeLookAdjusterTexture.name = "EyeLookAdjuster";
								// The sprite is sliced with a border of 2 on the left, bottom and
								// right and 26 on the top, at 80 pixels per unit, all multiplied
								// by the scale. This is the same slicing FixFKHeightAdjustUI gives
								// the FK panel.
								eyeLookAdjuster = Sprite.Create(eyeLookAdjusterTexture, new Rect(0, 0, eyeLookAdjusterHeight, eyeLookAdjusterWidthWithMargin), new Vector2(0.5f, 0.5f), 80f * TextureScale, 0, SpriteMeshType.Tight, new Vector4(eyeLookAdjusterMargin, eyeLookAdjusterMargin, eyeLookAdjusterMargin, eyeLookAdjusterWidth));
								eyeLookAdjuster.name = "EyeLookAdjuster";
								// Patched only when the sprite was built. FixEyeLookAdjuster then
								// assigns it after each InitUI call.
								harmony.Patch(method, postfix: new HarmonyMethod(typeof(FixStudioToolbarPlugin).GetMethod("FixEyeLookAdjuster", bindingAttr)));
							}
						}
					}
				}
				if (Chainloader.PluginInfos.TryGetValue("orange.spork.advikplugin", out plugin))
				{
					type = plugin.Instance.GetType().Assembly.GetType("AdvIKPlugin.AdvIKPlugin+AdvIKGUI");
					if (type != null)
					{
						var method = type.GetMethod("InitUI", bindingAttr);
						if (method != null)
						{
							// The AdvIK and FKIK panels get file sprites with the FK panel's 80
							// pixels per unit and border. LoadSprite multiplies both by
							// TextureScale.
							advIk = LoadSprite($"plugins\\kinematic\\x{TextureScale}\\AdvIK.webp", 80f, new Vector4(2, 2, 2, 26));
							harmony.Patch(method, postfix: new HarmonyMethod(typeof(FixStudioToolbarPlugin).GetMethod("FixAdvIK", bindingAttr)));
						}
					}
				}
				if (Chainloader.PluginInfos.TryGetValue("com.deathweasel.bepinex.fkik", out plugin))
				{
					type = plugin.Instance.GetType().Assembly.GetType("KK_Plugins.FKIK+UI");
					if (type != null)
					{
						var method = type.GetMethod("InitUI", bindingAttr);
						if (method != null)
						{
							fkik = LoadSprite($"plugins\\kinematic\\x{TextureScale}\\FKIK.webp", 80f, new Vector4(2, 2, 2, 26));
							harmony.Patch(method, postfix: new HarmonyMethod(typeof(FixStudioToolbarPlugin).GetMethod("FixFKIK", bindingAttr)));
						}
					}
				}
				if (Chainloader.PluginInfos.TryGetValue("com.liu85.xrcap", out plugin))
					FixXRCapSprite(plugin.Instance);
				// These two add header click handlers for the groups KKAPI adds, at any scale.
				FixKKAPIManipulateStateEtcButtons();
				FixKKAPIHorizontalRuleButtons("StudioScene/Canvas Main Menu/04_System/01_Screen Effect/Screen Effect/Viewport/Content");
				// The handles are kept so that the Instantiate postfix does not start a second run
				// while one is pending.
				setWorkPluginTextureRoutine = StartCoroutine(SetWorkPluginTextureCoroutine());
				setOptionPluginTextureRoutine = StartCoroutine(SetOptionPluginTextureCoroutine());
			}
			else
			{
				// Maker branch: appends a handler to KKAPI's static MakerFinishedLoading event by
				// reading and writing its backing field. If the field holds no subscribers, its
				// value is null and nothing is added.
				if (!Chainloader.PluginInfos.TryGetValue("marco.kkapi", out var plugin)) yield break;
				var type = plugin.Instance.GetType().Assembly.GetType("KKAPI.Maker.MakerAPI");
				if (type == null) yield break;
				var field = type.GetField("MakerFinishedLoading", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				if (field == null) yield break;
				var handler = field.GetValue(null) as EventHandler;
				if (handler == null) yield break;
				// Delegate += builds a new combined delegate, so the result must be written back
				// with SetValue.
				handler += (sender, e) => StartCoroutine(FixMakerSidebar());
				field.SetValue(null, handler);
			}
		}
		/// <summary>
		/// Waits a frame, then acts only if the sidebar grid still has a constraint count of 4. It
		/// raises the count to half the number of KKAPI toggles, rounded up, and grows the window
		/// and its inner panel downward by the extra rows. Because the count then no longer equals
		/// 4, later maker loads leave the grid alone.
		/// </summary>
		private static IEnumerator FixMakerSidebar()
		{
			yield return null;

			var parent = GameObject.Find("CharaCustom/CustomControl/Canvas_AIAPI_Sidebar/DrawWindow");
			if (!parent) yield break;
			var child = parent.transform.Find("dwMain_AIAPI");
			if (!child) yield break;
			var itemsTransform = child.Find("dwInner_AIAPI/items");
			if (!itemsTransform) yield break;
			var grid = itemsTransform.GetComponent<GridLayoutGroup>();
			if (!grid || grid.constraintCount != 4) yield break;

			// (n + 1) >> 1 is n / 2 rounded up. Example: 11 toggles give 6, diff is 2, and both
			// panels' bottoms move down by 2 * (cell height + spacing).
			var count = (Enumerable.Range(0, itemsTransform.childCount).Where(i => itemsTransform.GetChild(i).name == "plugTgl_AIAPI(Clone)(MakerAPI)").Count() + 1) >> 1;
			var diff = count - 4;
			if (diff <= 0) yield break;

			var height = diff * (grid.cellSize.y + grid.spacing.y);

			var rectTransform = parent.GetComponent<RectTransform>();
			var offsetMin = rectTransform.offsetMin;
			offsetMin.y -= height;
			rectTransform.offsetMin = offsetMin;

			var rectTransform2 = child.GetComponent<RectTransform>();
			offsetMin = rectTransform2.offsetMin;
			offsetMin.y -= height;
			rectTransform2.offsetMin = offsetMin;

			grid.constraintCount = count;
		}
		/// <summary>
		/// Width times lossy scale gives the on-screen size of the first default option button:
		/// above 64 picks 4, above 32 picks 2, anything else 1. Example: a 32-wide button at lossy
		/// scale 1.5 measures 48, giving 2. With no default button, OptionButtonSize stays 0 and
		/// the scale is 1.
		/// </summary>
		private static int InitializeOption()
		{
			OptionButtons = optionGameObject.GetComponentsInChildren<UnityEngine.UI.Button>();
			DefaultOptionButtons = OptionButtons.Where(btn => optionButtonNames.Contains(btn.name) && btn.image?.sprite?.texture is Texture2D texture && targetTextureNames.Contains(texture.name)).ToArray();
			var rectTransform = DefaultOptionButtons.FirstOrDefault()?.GetComponent<RectTransform>();
			if (rectTransform != null)
			{
				OptionButtonSize = rectTransform.sizeDelta.x * rectTransform.lossyScale.x;
				if (OptionButtonSize > 32f)
					return OptionButtonSize > 64f ? 4 : 2;
			}
			return 1;
		}
		/// <summary>
		/// Replaces both sprite and overrideSprite through the shared table. It returns false only
		/// when neither came from a replaced texture, which lets Start try the Scroll View
		/// clipping.
		/// </summary>
		private static bool ReplaceSprite(UnityEngine.UI.Image image, Texture2D[] textures, Dictionary<Sprite, Sprite> spriteTable)
		{
			var sprite = CreateSprite(image.sprite, textures, spriteTable);
			if (sprite != null)
				image.sprite = sprite;
			// Without an override, overrideSprite gives the sprite just set, which is not cut again.
			var overrideSprite = image.overrideSprite != sprite ? CreateSprite(image.overrideSprite, textures, spriteTable) : null;
			if (overrideSprite != null)
				image.overrideSprite = overrideSprite;
			return sprite != null || overrideSprite != null;
		}
		/// <summary>
		/// Writes into the array in place, so the owning component's field sees the new sprites.
		/// Null and unmatched entries are kept, and the old sprites are not destroyed.
		/// </summary>
		private static void ReplaceSprite(Sprite[] sprites, Texture2D[] textures, Dictionary<Sprite, Sprite> spriteTable)
		{
			if (sprites == null) return;
			for (int i = 0; i < sprites.Length; i++)
			{
				var sprite = CreateSprite(sprites[i], textures, spriteTable);
				if (sprite != null)
					sprites[i] = sprite;
			}
		}
		/// <summary>
		/// Same replacement for a single sprite field passed by ref.
		/// </summary>
		private static void ReplaceSprite(ref Sprite sprite, Texture2D[] textures, Dictionary<Sprite, Sprite> spriteTable)
		{
			var r = CreateSprite(sprite, textures, spriteTable);
			if (r != null)
				sprite = r;
		}
		/// <summary>
		/// Reuses a replacement that already has this name, so several Scroll Views share one cut.
		/// Otherwise it copies the scaled block into its own texture and takes the original's pivot
		/// (normalised by its rect size), with pixels per unit and border scaled by TextureScale.
		/// It records original to new, so CreateSprite later returns this sprite for that original.
		/// </summary>
		private static Sprite Clipping(Texture2D source, string name, int x, int y, int width, int height, Sprite original, Dictionary<Sprite, Sprite> spriteTable)
		{
			var sprite = spriteTable.Values.FirstOrDefault(sprite => sprite.name == name);
			if (sprite != null) return sprite;

			var texture = new Texture2D(width * TextureScale, height * TextureScale, TextureFormat.ARGB32, false);
			texture.SetPixels32(source.GetPixels32(x * TextureScale, y * TextureScale, texture.width, texture.height));
			texture.Apply(false, true);
			texture.name = name;
			sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), original.pivot / original.textureRect.size, original.pixelsPerUnit * TextureScale, 0, SpriteMeshType.Tight, original.border * TextureScale);
			sprite.name = name;

			spriteTable.Add(original, sprite);
			return sprite;
		}
		/// <summary>
		/// Unlike the overload above, this sprite gets a centre pivot, Unity's default pixels per
		/// unit and no border, and is added to no table. SetSprite supplies the border when the
		/// sprite is first assigned to an Image.
		/// </summary>
		private static Sprite Clipping(Texture2D source, string name, int x, int y, int width, int height, ICollection<Sprite> sprites)
		{
			var sprite = sprites.FirstOrDefault(sprite => sprite.name == name);
			if (sprite != null) return sprite;

			var texture = new Texture2D(width * TextureScale, height * TextureScale, TextureFormat.ARGB32, false);
			texture.SetPixels32(source.GetPixels32(x * TextureScale, y * TextureScale, texture.width, texture.height));
			texture.Apply(false, true);
			texture.name = name;
			sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			sprite.name = name;

			return sprite;
		}
		/// <summary>
		/// Returns null for a null or destroyed sprite, or for one whose texture has no
		/// replacement. A sprite seen before gets its cached result.
		/// </summary>
		private static Sprite CreateSprite(Sprite sprite, Texture2D[] textures, Dictionary<Sprite, Sprite> spriteTable)
		{
			if (!sprite) return null;
			if (spriteTable.TryGetValue(sprite, out var existing)) return existing;

			var texture = sprite.texture;
			if (!texture) return null;
			var textureName = texture.name;
			var updateTexture = textures.FirstOrDefault(texture => texture.name == textureName);
			if (!updateTexture) return null;

			var name = sprite.name;
			Rect rect;
			switch (name)
			{
				// These two sprites use the whole texture, so the new sprite points straight at
				// the replacement texture, which the cleanup in Start keeps.
				case "sp_sn_60_00_00":
				case "sp_sn_62_00_00":
					texture = updateTexture;
					rect = new Rect(0f, 0f, texture.width, texture.height);
					break;
				default:
					// Scales the rect, copies the enclosing whole-pixel block and keeps the
					// fractional offset inside it. Example at scale 2: x 10.25 and width 20.5
					// become 20.5 and 41. The block starts at 20 and ends at ceil(61.5) = 62, so
					// it is 42 wide, and the sprite rect is x 0.5, width min(41, 41.5) = 41.
					rect = sprite.textureRect;
					rect.x *= TextureScale;
					rect.y *= TextureScale;
					rect.width *= TextureScale;
					rect.height *= TextureScale;
					var x = Mathf.FloorToInt(rect.x);
					var y = Mathf.FloorToInt(rect.y);
					var width = Mathf.CeilToInt(rect.xMax) - x;
					var height = Mathf.CeilToInt(rect.yMax) - y;
					rect.x -= x;
					rect.y -= y;
					rect.width = Math.Min(rect.width, width - rect.x);
					rect.height = Math.Min(rect.height, height - rect.y);

					texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
					texture.SetPixels32(updateTexture.GetPixels32(x, y, width, height));
					texture.Apply(false, true);
					texture.name = name;
					break;
			}

			// The pivot is converted from pixels to the normalised form Sprite.Create expects.
			// Pixels per unit and border are multiplied by TextureScale, so the larger sprite
			// keeps the original's on-screen size and slicing.
			var s = Sprite.Create(texture, rect, sprite.pivot / sprite.textureRect.size, sprite.pixelsPerUnit * TextureScale, 0, SpriteMeshType.Tight, sprite.border * TextureScale);
			s.name = name;

			spriteTable.Add(sprite, s);
			return s;
		}
		/// <summary>
		/// StudioScene's toolbar sprite arrays. Each replaced entry's original is destroyed at
		/// once, after Start has already switched the Images to the replacements.
		/// </summary>
		private static void SetDrawTexture(Texture2D[] textures, Dictionary<Sprite, Sprite> spriteTable)
		{
			var instance = StudioScene.Instance;
			var spriteArrays = new[] { instance.drawInfo.spriteMenu, instance.drawInfo.spriteWork, instance.drawInfo.spriteMove, instance.drawInfo.spriteColor, instance.drawInfo.spriteOption, instance.drawInfo.spriteCamera };
			foreach (var spriteArray in spriteArrays)
			{
				if (spriteArray != null)
				{
					for (int i = 0; i < spriteArray.Length; i++)
					{
						var sprite = spriteArray[i];
						var sprite2 = CreateSprite(sprite, textures, spriteTable);
						if (sprite2)
						{
							spriteArray[i] = sprite2;
							DestroyImmediate(sprite);
						}
					}
				}
			}
		}
		/// <summary>
		/// Same handling for the move, rotate and scale mode icons.
		/// </summary>
		private static void SetMoveTexture(Texture2D[] textures, Dictionary<Sprite, Sprite> spriteTable)
		{
			var instance = StudioScene.Instance;
			var spriteArrays = new[] { instance.modeInfo.spriteModeMove, instance.modeInfo.spriteModeRotate, instance.modeInfo.spriteModeScale };
			foreach (var spriteArray in spriteArrays)
			{
				if (spriteArray != null)
				{
					for (int i = 0; i < spriteArray.Length; i++)
					{
						var sprite = spriteArray[i];
						var sprite2 = CreateSprite(sprite, textures, spriteTable);
						if (sprite2)
						{
							spriteArray[i] = sprite2;
							DestroyImmediate(sprite);
						}
					}
				}
			}
		}
		/// <summary>
		/// Same handling for the option panel's camera icons.
		/// </summary>
		private static void SetOptionTexture(Texture2D[] textures, Dictionary<Sprite, Sprite> spriteTable)
		{
			var instance = StudioScene.Instance;
			var cameraInfo = instance.cameraInfo;
			var spriteArray = cameraInfo.spriteCamera;
			for (int i = 0; i < spriteArray.Length; i++)
			{
				var sprite = spriteArray[i];
				var sprite2 = CreateSprite(sprite, textures, spriteTable);
				if (sprite2)
				{
					spriteArray[i] = sprite2;
					DestroyImmediate(sprite);
				}
			}
		}
		/// <summary>
		/// Collects sprite arrays from Studio components, including inactive instances found
		/// through FindObjectsOfTypeAll, and replaces their entries in place without destroying the
		/// originals.
		/// </summary>
		private static void SetBehaviourTexture(Texture2D[] textures, Dictionary<Sprite, Sprite> spriteTable, Texture2D texture)
		{
			var instance = Studio.Studio.Instance;

			var manipulatePanelCtrl = instance.manipulatePanelCtrl;
			var charaCtrl = manipulatePanelCtrl.charaPanelInfo.mpCharCtrl;
			var lightCtrl = manipulatePanelCtrl.lightPanelInfo.mpLightCtrl;

			var systemButtonCtrl = instance.systemButtonCtrl;

			var spriteArrays = Enumerable.Concat(
				Enumerable.Concat(Enumerable.Concat(Enumerable.Concat(Enumerable.Concat(
				new Sprite[][]
				{
					charaCtrl.voiceControl.spriteRepeat,
					charaCtrl.voiceControl.spriteExpansion,
					charaCtrl.stateInfo.spriteVisible,
					charaCtrl.costumeInfo.fileSort.spriteSort,
					lightCtrl.backgroundInfoDirectional.sprit,
					lightCtrl.backgroundInfoPoint.sprit,
					lightCtrl.backgroundInfoSpot.sprit,
					systemButtonCtrl.spriteExpansion,
					instance.routeControl.spritePlay,
					instance.m_WorkspaceCtrl.studioScene.optionCtrl.spriteActive
				},
				Resources.FindObjectsOfTypeAll<Studio.TreeNodeObject>().SelectMany(treeNodeObject => new Sprite[][]
				{
					treeNodeObject.m_SpriteState,
					treeNodeObject.m_SpriteVisible
				})),
				Resources.FindObjectsOfTypeAll<Studio.OutsideSoundControl>().SelectMany(outsideSoundControl => new Sprite[][]
				{
					outsideSoundControl.spriteRepeat,
					outsideSoundControl.spriteExpansion
				})),
				Resources.FindObjectsOfTypeAll<Studio.BGMControl>().SelectMany(bgmControl => new Sprite[][]
				{
					bgmControl.spriteRepeat,
					bgmControl.spriteExpansion
				})),
				Resources.FindObjectsOfTypeAll<Studio.CharaList>().Select(charaList => charaList.charaFileSort.spriteSort)),
				Resources.FindObjectsOfTypeAll<Studio.ENVControl>().SelectMany(envControl => new Sprite[][]
				{
					envControl.spriteRepeat,
					envControl.spriteExpansion
				}))
				.ToArray();

			foreach (var sprites in spriteArrays)
				ReplaceSprite(sprites, textures, spriteTable);
			ReplaceSprite(ref systemButtonCtrl.spriteSave, textures, spriteTable);
			ReplaceSprite(ref systemButtonCtrl.spriteInit, textures, spriteTable);

			// The voice and pause-list delete sprites are cut from the group 1 texture passed in,
			// and every PauseRegistrationList receives the same instance.
			if (texture)
			{
				var sprites = spriteTable.Values;
				var voiceDelete = Clipping(texture, "sp_sn_35_00_03", 0, 628, 416, 160, sprites);
				var pauseListDelete = Clipping(texture, "sp_sn_35_00_04", 226, 0, 416, 160, sprites);
				charaCtrl.voiceControl.voiceRegistrationList.spriteDelete = voiceDelete;
				foreach (var pauseRegistrationList in Resources.FindObjectsOfTypeAll<Studio.PauseRegistrationList>())
					pauseRegistrationList.spriteDelete = pauseListDelete;
			}

			var scale = Studio.Studio.Instance.m_TreeNodeCtrl.transform.lossyScale;
			// The logo uses its own scale, taken from the tree-node lossy scale without the 1.5
			// factor used for the help image. Example: 2.6 gives ceiling 3 and power of two 2.
			// When this differs from TextureScale, the group 1 texture is decoded again at that
			// scale and destroyed after use.
			var textureScale = (int)(2147483648u >> BitOperations.LeadingZeroCount((uint)Mathf.Clamp(Mathf.CeilToInt(Math.Min(scale.x, scale.y)), 1, 4)));
			if (textureScale != TextureScale)
				texture = LoadTexture($"Texture\\x{textureScale}\\SpriteAtlasTexture-studio (Group 1)-2048x2048-fmt4.webp", "SpriteAtlasTexture-studio (Group 1)-2048x2048-fmt4");
			if (texture)
			{
				var logoList = instance.logoList;
				var spriteLogo = logoList.spriteLogo;
				for (int i = 0; i < spriteLogo.Length; i++)
					ReplaceLogoSprite(ref spriteLogo[i], texture, textureScale, spriteTable);
				logoList.UpdateLogo();
				if (textureScale != TextureScale)
					Destroy(texture);
			}
		}
		/// <summary>
		/// Builds a 328x152 canvas (times scale) cleared to transparent and copies the scaled
		/// source block into it, right-aligned at the bottom. It then shifts the block by a fixed
		/// offset for each name; unlisted names stay right-aligned at the bottom. The result is
		/// cached in the table and the original destroyed, and in either case the ref slot receives
		/// the replacement.
		/// </summary>
		private static void ReplaceLogoSprite(ref Sprite sprite, Texture2D source, int scale, Dictionary<Sprite, Sprite> spriteTable)
		{
			if (!spriteTable.TryGetValue(sprite, out var s))
			{
				var sourceRect = sprite.textureRect;
				var texture = new Texture2D(328 * scale, 152 * scale, TextureFormat.ARGB32, false);
				texture.SetPixels32(Enumerable.Repeat(default(Color32), texture.width * texture.height).ToArray());
				var sourceX = Mathf.FloorToInt(sourceRect.x * scale);
				var sourceY = Mathf.FloorToInt(sourceRect.y * scale);
				var width = Mathf.CeilToInt(sourceRect.xMax * scale) - sourceX;
				var height = Mathf.CeilToInt(sourceRect.yMax * scale) - sourceY;
				var pixels = source.GetPixels32(sourceX, sourceY, width, height);
				sourceX = texture.width - width;
				sourceY = 0;

				var name = sprite.name;
				switch (name)
				{
					case "sp_sn_58_00_00":
						sourceX -= 15 * scale;
						sourceY = 11 * scale;
						break;
					case "sp_sn_58_00_01":
					case "sp_sn_58_00_02":
						sourceX -= 14 * scale;
						sourceY = 2 * scale;
						break;
					case "sp_sn_58_00_03":
					case "sp_sn_58_00_04":
						sourceX -= 16 * scale;
						sourceY = 13 * scale;
						break;
					case "sp_sn_58_00_05":
					case "sp_sn_58_00_06":
						sourceX -= scale;
						sourceY = 39 * scale;
						break;
					case "sp_sn_58_00_07":
						sourceX -= 13 * scale;
						sourceY = 6 * scale;
						break;
					case "sp_sn_58_00_08":
					case "sp_sn_58_00_09":
						sourceX -= 7 * scale;
						sourceY = 20 * scale;
						break;
				}
				texture.SetPixels32(sourceX, sourceY, width, height, pixels);
				texture.Apply(false, true);
				texture.name = name;
				s = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), sprite.pixelsPerUnit * scale, 0, SpriteMeshType.Tight, sprite.border * scale);
				s.name = name;

				spriteTable.Add(sprite, s);
				DestroyImmediate(sprite);
			}
			sprite = s;
		}
		/// <summary>
		/// At scale 1 the camera plugin is left untouched. Replacing the image on the prefab means
		/// clones made from it afterwards copy the new sprite.
		/// </summary>
		private static void FixMoarCamz(BaseUnityPlugin moarCamz)
		{
			if (TextureScale <= 1) return;

			if (moarCamz.GetType().GetField("blankCameraPrefab", bindingAttr)?.GetValue(moarCamz) is GameObject prefab)
			{
				MoarCamzReplaceSprite(prefab.GetComponent<UnityEngine.UI.Image>(), "blank_cam");
				// When the OS font checked by name is installed, the number label switches to it,
				// is shrunk to half width and 0.42 height, and is re-anchored.
				if (Font.GetOSInstalledFontNames().Contains("MS Gothic"))
				{
					if (prefab.transform.Find("CamNumText")?.GetComponent<UnityEngine.UI.Text>() is UnityEngine.UI.Text text)
					{
						text.font = Font.CreateDynamicFontFromOSFont("MS Gothic", 14);
						text.color = new Color(0, 0, 0, 0.94f);
						var rectTransform = text.GetComponent<RectTransform>();
						rectTransform.localScale = new Vector3(0.5f, 0.42f, 1f);
						rectTransform.offsetMin = new Vector2(-20, -20.9f);
						rectTransform.offsetMax = new Vector2(20, 9.1f);
					}
				}
			}
			// The sprite returned for the centre button is reused for the lock-on button, so both
			// buttons share one instance and the lock-on button's own sprite is destroyed.
			var targetSmall = MoarCamzReplaceButtonSprite(moarCamz, "ToggleCenterButton", "TargetSmall");
			MoarCamzReplaceButtonSprite(moarCamz, "LockOnButton", targetSmall);
			MoarCamzReplaceButtonSprite(moarCamz, "ToggleUIButton", "eye_small");
			MoarCamzReplaceImageSprite(moarCamz, "XZScroll", "XZScroller");
			MoarCamzReplaceImageSprite(moarCamz, "XScroll", "XScroller");
			MoarCamzReplaceImageSprite(moarCamz, "YScroll", "YScroller");
			MoarCamzReplaceImageSprite(moarCamz, "ZScroll", "ZScroller");
			MoarCamzReplaceImageSprite(moarCamz, "DScroll", "DScroller");
			MoarCamzReplaceButtonSprite(moarCamz, "PositionLockButton", "PosLock");
		}
		private static Sprite MoarCamzReplaceButtonSprite(BaseUnityPlugin moarCamz, string fieldName, string resourceName)
		{
			return MoarCamzReplaceSprite((moarCamz.GetType().GetField(fieldName, bindingAttr)?.GetValue(moarCamz) as UnityEngine.UI.Button)?.image, resourceName);
		}
		private static Sprite MoarCamzReplaceButtonSprite(BaseUnityPlugin moarCamz, string fieldName, Sprite sprite)
		{
			return MoarCamzReplaceSprite((moarCamz.GetType().GetField(fieldName, bindingAttr)?.GetValue(moarCamz) as UnityEngine.UI.Button)?.image, sprite, null);
		}
		private static Sprite MoarCamzReplaceImageSprite(BaseUnityPlugin moarCamz, string fieldName, string resourceName)
		{
			return MoarCamzReplaceSprite(moarCamz.GetType().GetField(fieldName, bindingAttr)?.GetValue(moarCamz) as UnityEngine.UI.Image, resourceName);
		}
		/// <summary>
		/// The new sprite takes the old one's pixels per unit and border (both scaled by
		/// LoadSprite), its texture name and its sprite name. The old sprite is then destroyed.
		/// </summary>
		private static Sprite MoarCamzReplaceSprite(UnityEngine.UI.Image image, string resourceName)
		{
			if (image == null) return null;
			var sprite = image.sprite;
			if (image.sprite == null) return null;
			var newSprite = LoadSprite($"plugins\\camera\\x{TextureScale}\\{resourceName}.webp", sprite.pixelsPerUnit, sprite.border, sprite.texture.name);
			newSprite.name = sprite.name;
			return MoarCamzReplaceSprite(image, newSprite, sprite);
		}
		/// <summary>
		/// The old sprite defaults to the image's current sprite when none is passed. The method
		/// returns null and changes nothing when the image, the new sprite or the old sprite is
		/// missing.
		/// </summary>
		private static Sprite MoarCamzReplaceSprite(UnityEngine.UI.Image image, Sprite newSprite, Sprite sprite = null)
		{
			if (image == null || newSprite == null || (sprite != null ? sprite : (sprite = image.sprite)) == null) return null;
			image.sprite = newSprite;
			Destroy(sprite);
			return newSprite;
		}
		/// <summary>
		/// Keeps the FK panel's texture and rect but makes it a sliced sprite with borders 2, 2, 2
		/// and 26 at 80 pixels per unit, all times TextureScale. The panel can then change height
		/// without stretching its edges.
		/// </summary>
		private static void FixFKHeightAdjustUI()
		{
			var gameObject = GameObject.Find("StudioScene/Canvas Main Menu/02_Manipulate/00_Chara/02_Kinematic/00_FK");
			if (gameObject == null) return;
			var image = gameObject.GetComponent<UnityEngine.UI.Image>();
			if (image == null) return;
			var sprite = image.sprite;
			if (!sprite) return;
			image.type = UnityEngine.UI.Image.Type.Sliced;
			var rect = sprite.textureRect;
			var sprite2 = Sprite.Create(sprite.texture, rect, sprite.pivot / rect.size, 80f * TextureScale, 0, SpriteMeshType.Tight, new Vector4(2 * TextureScale, 2 * TextureScale, 2 * TextureScale, 26 * TextureScale));
			sprite2.name = sprite.name;
			image.sprite = sprite2;
			Destroy(sprite);
		}
		/// <summary>
		/// Adds one leading space to each IK label found that does not already start with one.
		/// Empty labels are left alone, and repeated calls change nothing.
		/// </summary>
		private static void FixIK()
		{
			var parent = GameObject.Find("StudioScene/Canvas Main Menu/02_Manipulate/00_Chara/02_Kinematic/01_IK")?.transform;
			if (parent == null) return;
			foreach (var text in ikTextNames.Select(name => parent.Find(name)?.GetComponent<UnityEngine.UI.Text>()).Where(text => text))
			{
				switch (text.text)
				{
					case var label when label.Length > 0 && label[0] != ' ':
						text.text = ' ' + label;
						break;
				}
			}
		}
		/// <summary>
		/// Built in Start from the atlas. When it is not built, FixEyeLookAdjuster is never patched
		/// in.
		/// </summary>
		private static Sprite eyeLookAdjuster;
		/// <summary>
		/// Postfix on EyeLookAdjuster's InitUI. The equality check makes repeated calls harmless,
		/// and the shared sprite takes the replaced sprite's name before that sprite is destroyed.
		/// </summary>
		private static void FixEyeLookAdjuster()
		{
			var gameObject = GameObject.Find("StudioScene/Canvas Main Menu/02_Manipulate/00_Chara/02_Kinematic/02_LookAt/Gaze Detail Details Panel");
			if (gameObject == null) return;
			var image = gameObject.GetComponent<UnityEngine.UI.Image>();
			if (image == null) return;
			var sprite = image.sprite;
			if (sprite == eyeLookAdjuster) return;
			eyeLookAdjuster.name = sprite.name;
			image.type = UnityEngine.UI.Image.Type.Sliced;
			image.sprite = eyeLookAdjuster;
			DestroyImmediate(sprite);
		}
		private static Sprite advIk;
		/// <summary>
		/// Postfix on AdvIK's InitUI. A panel already showing advIk is skipped, so each panel is
		/// moved and shrunk only once. A panel with an Opts child has all its children moved up by
		/// 20 units times its vertical lossy scale and loses 25 in height.
		/// </summary>
		private static void FixAdvIK()
		{
			var instance = GameObject.Find("StudioScene/Canvas Main Menu/02_Manipulate/00_Chara/02_Kinematic");
			if (instance == null) return;
			foreach (var gameObject in instance.Children().Where(go => go.name == "AdvIK"))
			{
				var image = gameObject.GetComponent<UnityEngine.UI.Image>();
				if (image == null) continue;
				var sprite = image.sprite;
				if (sprite == advIk) continue;
				advIk.name = sprite.name;
				image.type = UnityEngine.UI.Image.Type.Sliced;
				image.sprite = advIk;
				DestroyImmediate(sprite);
				var transform = gameObject.transform;
				var children = transform.Children();
				if (children.Any(go => go.name.EndsWith(" Opts")))
				{
					var y = 20f * transform.lossyScale.y;
					foreach (var child in children)
					{
						var xy = child.position;
						xy.y += y;
						child.position = xy;
					}
					var rectTransform = gameObject.GetComponent<RectTransform>();
					var rectXY = rectTransform.sizeDelta;
					rectXY.y -= 25;
					rectTransform.sizeDelta = rectXY;
				}
			}
		}
		private static Sprite fkik;
		/// <summary>
		/// Postfix on FKIK's InitUI. It indents labels the way FixIK does on every call, then swaps
		/// the panel sprite once.
		/// </summary>
		private static void FixFKIK()
		{
			var gameObject = GameObject.Find("StudioScene/Canvas Main Menu/02_Manipulate/00_Chara/02_Kinematic/FK & IK");
			if (gameObject == null) return;
			foreach (var text in gameObject.GetComponentsInChildren<UnityEngine.UI.Text>())
			{
				switch (text.text)
				{
					case var label when label.Length > 0 && label[0] != ' ':
						text.text = ' ' + label;
						break;
				}
			}
			var image = gameObject.GetComponent<UnityEngine.UI.Image>();
			if (image == null) return;
			var sprite = image.sprite;
			if (sprite == fkik) return;
			fkik.name = sprite.name;
			image.type = UnityEngine.UI.Image.Type.Sliced;
			image.sprite = fkik;
			DestroyImmediate(sprite);
		}
		/// <summary>
		/// The Etc header's click handler toggles every sibling that follows the child named Etc,
		/// up to the next Image header. The first of those siblings decides the outcome: its
		/// inverted activeSelf is stored in etc, and the same value goes to the rest, so a mixed
		/// group ends up uniform.
		/// </summary>
		private static void FixKKAPIManipulateStateEtcButtons()
		{
			var button = GameObject.Find("StudioScene/Canvas Main Menu/02_Manipulate/00_Chara/01_State/Viewport/Content/Image Etc/Button")?.GetComponent<UnityEngine.UI.Button>();
			if (button == null) return;
			button.onClick.AddListener(() =>
			{
				var transform = GameObject.Find("StudioScene/Canvas Main Menu/02_Manipulate/00_Chara/01_State/Viewport/Content")?.transform;
				if (!transform) return;
				var first = true;
				bool? etc = null;
				foreach (Transform child in transform)
				{
					// first stays true until the child named Etc has been passed.
					if (first)
						first = child.name != "Etc";
					else if (child.name.StartsWith("Image "))
						break;
					else
						child.gameObject.SetActive(etc ?? (etc = !child.gameObject.activeSelf) == true);
				}
			});
		}
		/// <summary>
		/// Finds every Button or Toggle under the content whose runtime listener comes from the
		/// KKAPI.Studio.UI namespace and climbs to its ancestor directly under the content. Each
		/// such group is collected once, and Image headers themselves are skipped. Every group
		/// whose header Image &lt;group name&gt;/Button has no runtime listener gets a click
		/// handler that shows or hides the group and swaps the arrow sprite.
		/// </summary>
		private static void FixKKAPIHorizontalRuleButtons(string contentPath)
		{
			var content = GameObject.Find(contentPath);
			if (!content) return;
			var horizontalRules = new List<Transform>();
			var contentTransform = content.transform;
			foreach (var selectable in content.GetComponentsInChildren<Selectable>())
			{
				switch (selectable)
				{
					case UnityEngine.UI.Button btn when btn.onClick.m_Calls.m_RuntimeCalls.Any(call =>
						call is InvokableCall &&
						(buttonDelegateField.GetValue(call) as Delegate).Method.ReflectedType.Namespace == "KKAPI.Studio.UI"):
						break;
					case UnityEngine.UI.Toggle toggle when toggle.onValueChanged.m_Calls.m_RuntimeCalls.Any(call =>
						call is InvokableCall<bool> &&
						(toggleDelegateField.GetValue(call) as Delegate).Method.ReflectedType.Namespace == "KKAPI.Studio.UI"):
						break;
					default:
						continue;
				}
				var parent = selectable.transform;
				var child = parent.parent;
				// Climbs until parent is the content's direct child.
				while (child != null && child != contentTransform)
					child = (parent = child).parent;
				if (!parent.name.StartsWith("Image ") && !horizontalRules.Contains(parent))
					horizontalRules.Add(parent);
			}
			foreach (var horizontalRule in horizontalRules)
			{
				var button = contentTransform.Find("Image " + horizontalRule.name + "/Button")?.GetComponent<UnityEngine.UI.Button>();
				// A header that already has a runtime listener is left alone, so running this
				// twice does not add a second toggle.
				if (button && NullCheck.IsNullOrEmpty(button.onClick.m_Calls.m_RuntimeCalls))
				{
					button.onClick.AddListener(() =>
					{
						// GameObject.Find finds no inactive object, so a hidden group is held directly.
						var content = horizontalRule.gameObject;
						if (!content) return;
						var flag = !content.activeSelf;
						content.SetActive(flag);
						var image = button.GetComponent<UnityEngine.UI.Image>();
						// Where Start built no arrow sprites, the header keeps the one it has.
						var sprite = flag ? sp_sn_09_00_03 : sp_sn_09_00_05;
						if (!image || !sprite) return;
						image.sprite = sprite;
					});
				}
			}
		}

		/// <summary>
		/// Newest option button seen for each hash in optionVNGEButtonHashes. The dictionary
		/// persists across option coroutine runs.
		/// </summary>
		private static readonly Dictionary<uint, UnityEngine.UI.Button> vngeButtons = new Dictionary<uint, UnityEngine.UI.Button>();

		/// <summary>
		/// Returning false makes Harmony skip TranslateTexture for textures named in textureNames.
		/// A null texture passes null to Contains, which lets the original run.
		/// </summary>
		private static bool AutoTranslationPlugin_TranslateTexture_Prefix(ref Texture2D texture) => !textureNames.Contains(texture?.name);

		/// <summary>
		/// Scene postfixes assign the sprites cached in Start. SetSprite does nothing while a
		/// cached sprite is null.
		/// </summary>
		[HarmonyPostfix]
		[HarmonyPatch(typeof(Studio.BackgroundList), "Start")]
		[HarmonyPatch(typeof(Studio.FrameList), "Start")]
		private static void BackgroundList_Start_Postfix(MonoBehaviour __instance) => SetSprite(__instance, ref sp_sn_55_00_00);
		[HarmonyPostfix]
		[HarmonyPatch(typeof(Studio.PauseRegistrationList), "Awake")]
		private static void PauseRegistrationList_Awake_Postfix(Studio.PauseRegistrationList __instance) => SetSprite(__instance, ref sp_sn_23_00_06);
		[HarmonyPostfix]
		[HarmonyPatch(typeof(Studio.CheckScene), "Start")]
		private static void CheckScene_Start_Postfix(Studio.CheckScene __instance)
		{
			SetSprite(__instance.buttonYes, ref sp_sn_36_00_00);
			SetSprite(__instance.buttonNo, ref sp_sn_36_00_01);
		}
		[HarmonyPostfix]
		[HarmonyPatch(typeof(Studio.ExitScene), "Start")]
		private static void ExitScene_Start_Postfix(Studio.ExitScene __instance)
		{
			SetSprite(__instance.transform.Find("Canvas/Panel/Image"), ref sp_sn_35_00_02);
			SetSprite(__instance.yes, ref sp_sn_36_00_00);
			SetSprite(__instance.no, ref sp_sn_36_00_01);
		}
		[HarmonyPostfix]
		[HarmonyPatch(typeof(Studio.SceneLoadScene), "Awake")]
		private static void SceneLoadScene_Awake_Postfix(Studio.SceneLoadScene __instance)
		{
			SetSprite(__instance.buttonClose, ref sp_sn_09_00_01);
			SetSprite(__instance.buttonCancel, ref sp_sn_38_00_00);
			SetSprite(__instance.buttonLoad, ref sp_sn_38_00_01);
			SetSprite(__instance.buttonImport, ref sp_sn_38_00_02);
			SetSprite(__instance.buttonDelete, ref sp_sn_38_00_03);
			// These are plain field assignments rather than Image sprites, so they are set only
			// when the cached sprite exists and get no border handling from SetSprite.
			if (sp_sn_34_00_01) __instance.spriteLoad = sp_sn_34_00_01;
			if (sp_sn_34_00_02) __instance.spriteImport = sp_sn_34_00_02;
			if (sp_sn_35_00_00) __instance.spriteDelete = sp_sn_35_00_00;
		}
		[HarmonyPostfix]
		[HarmonyPatch(typeof(Studio.ShortcutMenuScene), "Awake")]
		private static void ShortcutMenuScene_Awake_Postfix(Studio.ShortcutMenuScene __instance) => SetSprite(__instance.transform.Find("Canvas/Panel"), ref sp_sn_50_00_00);
		/// <summary>
		/// If the Image's current sprite has a border and the cached one does not, the cached
		/// sprite is rebuilt over the same texture and rect. It takes the current sprite's pivot
		/// and name, with pixels per unit and border times TextureScale, and is written back
		/// through ref, so later scenes find a bordered sprite and assign it directly.
		/// </summary>
		private static void SetSprite(UnityEngine.Component component, ref Sprite sprite)
		{
			if (!component || !sprite) return;
			var image = component.GetComponent<UnityEngine.UI.Image>();
			if (!image) return;
			var originalSprite = image.sprite;
			if (originalSprite && originalSprite.border != default(Vector4) && sprite.border == default(Vector4))
			{
				var texture = sprite.texture;
				var rect = sprite.textureRect;
				Destroy(sprite);
				sprite = Sprite.Create(texture, rect, originalSprite.pivot / originalSprite.textureRect.size,
					originalSprite.pixelsPerUnit * TextureScale, 0, SpriteMeshType.Tight, originalSprite.border * TextureScale);
				sprite.name = originalSprite.name;
			}
			image.sprite = sprite;
		}

		/// <summary>
		/// Non-null while a run is queued. The Instantiate postfix checks them, so many
		/// instantiations in one frame share one run.
		/// </summary>
		private static Coroutine setWorkPluginTextureRoutine;
		private static Coroutine setOptionPluginTextureRoutine;
		/// <summary>
		/// Postfix on the internal clone and instantiate calls behind Object.Instantiate. The
		/// parent is read right after cloning, so only objects created directly under the work or
		/// option root trigger a redraw.
		/// </summary>
		[HarmonyPostfix]
		[HarmonyPatch(typeof(UnityEngine.Object), "Internal_CloneSingle")]
		[HarmonyPatch(typeof(UnityEngine.Object), "Internal_CloneSingleWithParent")]
		[HarmonyPatch(typeof(UnityEngine.Object), "Internal_InstantiateSingle_Injected")]
		[HarmonyPatch(typeof(UnityEngine.Object), "Internal_InstantiateSingleWithParent_Injected")]
		private static void Object_Instantiate_Postfix(UnityEngine.Object __result)
		{
			if (__result is GameObject gameObject)
			{
				var parent = gameObject.transform.parent;
				if (parent == workGameObject.transform)
				{
					if (setWorkPluginTextureRoutine == null)
						setWorkPluginTextureRoutine = Instance.StartCoroutine(SetWorkPluginTextureCoroutine());
				}
				else if (parent == optionGameObject.transform && setOptionPluginTextureRoutine == null)
					setOptionPluginTextureRoutine = Instance.StartCoroutine(SetOptionPluginTextureCoroutine());
			}
		}
		/// <summary>
		/// Waits until the end of the frame, after the creating code has run. It clears the handle
		/// before redrawing, so an instantiation from then on schedules a new run.
		/// </summary>
		private static IEnumerator SetWorkPluginTextureCoroutine()
		{
			yield return new WaitForEndOfFrame();
			setWorkPluginTextureRoutine = null;
			SetWorkPluginTexture();
		}
		/// <summary>
		/// Redraws work-bar plugin icons at TextureScale by compositing a per-hash overlay over a
		/// base icon; both are 32 pixels square times the scale. At scale 1 the icons are left as
		/// they are.
		/// </summary>
		private static void SetWorkPluginTexture()
		{
			if (TextureScale <= 1) return;
			var textureWidth = 32 * TextureScale;
			var textureHeight = textureWidth;
			Color32[] base32 = null;
			Color32[] baseKK32 = null;
			Color32[] baseWork32 = null;
			var resourcePath = $"plugins\\work\\x{TextureScale}\\";
			foreach (var button in workGameObject.GetComponentsInChildren<UnityEngine.UI.Button>())
			{
				if (button.image is UnityEngine.UI.Image image && image.sprite is Sprite sprite && sprite.texture is Texture2D texture)
				{
					uint imageContentsHash = 0;
					switch (button.name)
					{
						// Route button clones are told apart by the namespace of their click
						// listeners. The loop keeps scanning, so a later matching listener
						// overrides an earlier one.
						case "Button Route(Clone)":
							foreach (var call in button.onClick.m_Calls.m_RuntimeCalls)
							{
								if (call is InvokableCall)
								{
									switch ((buttonDelegateField.GetValue(call) as Delegate).Method.ReflectedType.Namespace)
									{
										case "KK_Plugins.MaterialEditor":
											imageContentsHash = 190485488u;
											break;
										case "KK_Plugins.StudioCustomMasking":
											imageContentsHash = 1471215988u;
											break;
										default:
											continue;
									}
								}
							}
							break;
						case "Button Accessories":
							imageContentsHash = 1551795286u;
							break;
					}
					// A button still at 0 is identified by its texture's content hash and is
					// skipped unless that hash is listed.
					if (imageContentsHash == 0 && !workPluginButtonHashes.Contains(imageContentsHash = texture.GetImageContentsHash()))
						continue;

					Color32[] baseN32;
					// Base icons are decoded and scaled on first use and shared by the rest of
					// this run. If a base fails to load, the method stops and the remaining
					// buttons keep their icons.
					switch (imageContentsHash)
					{
						case 190485488u:
						case 1471215988u:
							if (baseKK32 == null && (baseKK32 = GetScaledPixels32("plugins\\IconBase32 KKPlugins.webp", textureWidth, textureHeight)) == null) return;
							baseN32 = baseKK32;
							break;
						case 2977329113u:
							if (baseWork32 == null && (baseWork32 = GetScaledPixels32("plugins\\IconBase32 Work.webp", textureWidth, textureHeight)) == null) return;
							baseN32 = baseWork32;
							break;
						default:
							if (base32 == null && (base32 = GetScaledPixels32("plugins\\IconBase32.webp", textureWidth, textureHeight)) == null) return;
							baseN32 = base32;
							break;
					}
					// The overlay file name is the hash as eight uppercase hex digits. A missing
					// file leaves that button unchanged.
					var overlay32 = GetPixels32($"{resourcePath}{imageContentsHash:X8}.webp");
					if (overlay32 != null)
					{
						var texture2 = CreateTexture(texture.name, textureWidth, textureHeight, baseN32, overlay32);
						var sprite2 = Sprite.Create(texture2, new Rect(0f, 0f, textureWidth, textureHeight), sprite.pivot / sprite.textureRect.size, sprite.pixelsPerUnit * TextureScale, 0, SpriteMeshType.Tight, sprite.border * TextureScale);
						sprite2.name = sprite.name;
						image.sprite = sprite2;
						// The old sprite is destroyed at once, and the new texture keeps the old
						// texture's name.
						DestroyImmediate(sprite);
					}
				}
			}
		}

		/// <summary>
		/// Returns the option buttons and fills hashes in parallel, one entry per button. At scale
		/// 1, hashes stays null, which tells SetOptionPluginTexture to do nothing.
		/// </summary>
		private static UnityEngine.UI.Button[] GetOptionButtonAndHash(ref uint[] hashes)
		{
			var buttons = optionGameObject.GetComponentsInChildren<UnityEngine.UI.Button>();
			if (TextureScale > 1)
			{
				hashes = new uint[buttons.Length];
				// Walks backwards. When an earlier duplicate at iprev below ib is removed, ib is
				// decremented so that the loop's own decrement lands on the element that was just
				// before the current one.
				for (int ib = buttons.Length - 1; ib >= 0; ib--)
				{
					var button = buttons[ib];
					// Two buttons get fixed hashes without reading their texture: a Button Object
					// whose listener comes from MoveController, and Button HSPE.
					switch (button.name)
					{
						case "Button Object":
							if (button.onClick.m_Calls.m_RuntimeCalls.Any(call => call is InvokableCall && (buttonDelegateField.GetValue(call) as Delegate).Method.ReflectedType.Namespace == "MoveController"))
							{
								hashes[ib] = 2672297999u;
								continue;
							}
							break;
						case "Button HSPE":
							hashes[ib] = 404002649u;
							continue;
					}
					var texture = button.image?.sprite?.texture;
					if (texture != null)
					{
						var contentsHash = texture.GetImageContentsHash();
						// Unlisted hashes are mapped onto listed ones, so those buttons share an
						// existing overlay. A button that IsPoseLoader recognises is mapped the
						// same way.
						if (!optionPluginButtonHashes.Contains(contentsHash))
						{
							if (contentsHash == 2197261340u)
								contentsHash = 2845000722u;
							else if (contentsHash == 2822328689u || contentsHash == 3340630162u)
								contentsHash = 404002649u;
							else if (contentsHash == 2971031507u || IsPoseLoader(button))
								contentsHash = 3923396805u;
						}
						hashes[ib] = contentsHash;
						// The first button with a hash from optionVNGEButtonHashes is only
						// recorded. A later one with the same hash takes the earlier button's
						// position, the earlier object is destroyed and removed from both arrays,
						// and the new button becomes the recorded one.
						if (!vngeButtons.TryGetValue(contentsHash, out var prev))
						{
							if (optionVNGEButtonHashes.Contains(contentsHash))
								vngeButtons[contentsHash] = button;
						}
						else
						{
							vngeButtons[contentsHash] = button;
							if (prev)
							{
								button.transform.position = prev.transform.position;
								DestroyImmediate(prev.transform.gameObject);
							}
							var iprev = Array.IndexOf(buttons, prev);
							if (iprev >= 0)
							{
								ArrayExtentions.RemoveAt(ref buttons, iprev);
								ArrayExtentions.RemoveAt(ref hashes, iprev);
								if (ib > iprev) ib--;
							}
						}
					}
				}
			}
			return buttons;
		}
		/// <summary>
		/// Set in Start only when the KKAPI getter and the PoseLoader plugin are both found.
		/// </summary>
		private static MethodInfo BaseGuiEntry_get_ControlObject;
		private static BaseUnityPlugin PoseLoaderPlugin;
		private static FieldInfo PoseLoaderPlugin_toolBarToggle;
		private static bool PoseLoaderLoaded = false;
		/// <summary>
		/// True for at most one button: the Button inside PoseLoader's toolbar entry control. After
		/// one match, the PoseLoaderLoaded latch makes every later call return false.
		/// </summary>
		private static bool IsPoseLoader(UnityEngine.UI.Button btn)
		{
			if (PoseLoaderLoaded || PoseLoaderPlugin_toolBarToggle == null) return false;
			var value = PoseLoaderPlugin_toolBarToggle.GetValue(PoseLoaderPlugin);
			if (value == null) return false;
			var gameObject = BaseGuiEntry_get_ControlObject.Invoke(value, null) as GameObject;
			if (gameObject is null) return false;
			if (gameObject.GetComponentInChildren<UnityEngine.UI.Button>() != btn) return false;
			PoseLoaderLoaded = true;
			return true;
		}

		/// <summary>
		/// Lays out the option buttons in more columns when they do not fit one screen height, then
		/// redraws their icons and notifies subscribers. Every yield break inside the try still
		/// runs the finally block, so the icons are redrawn and the handle is cleared even when the
		/// layout is left unchanged.
		/// </summary>
		private static IEnumerator SetOptionPluginTextureCoroutine()
		{
			var prevRows = NumberOfOptionRows;
			var prevCols = NumberOfOptionCols;
			uint[] optionHashes = null;
			try
			{
				yield return new WaitForEndOfFrame();
				// The lowest main-menu button and the next higher row give screenHeight = yMin -
				// (yMax - yMin). Example: rows at 900 and 960 give 840.
				var menuRectTransforms = menuGameObject.GetComponentsInChildren<UnityEngine.UI.Button>().Select(btn => btn.GetComponent<RectTransform>()).Where(rt => rt != null).OrderBy(rt => rt.position.y).ToArray();
				if (menuRectTransforms.Length < 2) yield break;
				var yMin = menuRectTransforms[0].position.y;
				var yMax = menuRectTransforms.Skip(1).Select(rt => rt.position.y).Where(y => y > yMin).FirstOrDefault();
				if (yMax == 0) yield break;
				var screenHeight = (int)(yMin * 2 - yMax);
				if (screenHeight <= 0) yield break;
				var buttons = GetOptionButtonAndHash(ref optionHashes);
				OptionButtons = buttons;
				var rectTransforms = buttons.Select(btn => btn.GetComponent<RectTransform>()).Where(rt => rt != null).OrderBy(rt => rt.position.y).ThenBy(rt => rt.position.x).ToArray();
				// Option buttons are sorted by y, then x. The first one gives the grid origin, and
				// the next higher y gives OptionSpan, one row step including the margin.
				var optionX = rectTransforms[0].position.x;
				yMin = rectTransforms[0].position.y;
				yMax = rectTransforms.Skip(1).Select(rt => rt.position.y).Where(y => y > yMin).FirstOrDefault();
				if (yMax == 0) yield break;
				OptionSpan = yMax - yMin;
				OptionMargin = OptionSpan - OptionButtonSize;
				if (OptionSpan <= 0) yield break;
				// Counts occupied positions rather than buttons: buttons stacked on one spot count
				// once and later move together.
				var xCount = rectTransforms.Select(rt => (Vector2)rt.position).Distinct().Count();
				// Computes the rows that fit, then the columns needed, rounded up. Example:
				// screenHeight 840, yMin 40, button size 32 and span 40 give (840 - 8) / 40 = 20
				// rows, so 45 positions need 3 columns. Two columns or fewer stop the layout.
				var rowsPerColumn = (int)((screenHeight - (yMin - OptionButtonSize)) / OptionSpan);
				NumberOfOptionCols = (xCount + rowsPerColumn - 1) / rowsPerColumn;
				if (NumberOfOptionCols <= 2) yield break;
				// The default Studio buttons' positions come first in arrangement, so they take
				// indices 0 to addWidth - 1 and plugin buttons follow.
				var pivotRTs = rectTransforms.Where(rt => DefaultOptionButtons.Contains(rt.GetComponent<UnityEngine.UI.Button>())).ToArray();
				var pivotArrangement = pivotRTs.Select(rt => (Vector2)rt.position).Distinct().ToArray();
				var addWidth = pivotArrangement.Length;
				var arrangement = pivotArrangement.Concat(rectTransforms.Except(pivotRTs).Select(rt => (Vector2)rt.position)).Distinct().ToArray();
				var buttonCount = arrangement.Length;
				NumberOfOptionButtons = buttonCount;
				NumberOfOptionRows = (buttonCount + NumberOfOptionCols - 1) / NumberOfOptionCols;

				// Positions are moved only when the KKAPI plugin is absent or older than 1.43.
				// Otherwise only the counts and OptionRect are updated.
				if (!Chainloader.PluginInfos.TryGetValue("marco.kkapi", out var plugin) || plugin.Metadata.Version < new System.Version(1, 43))
				{
					var optionArrangement = new Vector2[buttonCount];
					// Fills rows from yMin upward and columns left to right. A slot in one of the
					// two rightmost columns goes to the next default button while r * 2 plus its
					// index among those two columns is below addWidth; every other slot goes to
					// the next plugin button. Example: 4 columns and 11 defaults put defaults in
					// columns 2 and 3 of rows 0 to 4 and in column 2 of row 5.
					for (int r = 0, ib = 0, ip = 0, ifx = addWidth; r < NumberOfOptionRows; r++)
					{
						for (int c = 0; c < NumberOfOptionCols && ib < buttonCount; c++, ib++)
							optionArrangement[c < NumberOfOptionCols - 2 || r * 2 + c - NumberOfOptionCols + 2 >= addWidth ? ifx++ : ip++] = new Vector2(c * OptionSpan + optionX, r * OptionSpan + yMin);
					}
					// Maps each old position to its new one by index, then moves every button by
					// its current position, so stacked buttons move as a group. Positions are
					// matched as exact floats.
					var newPoss = arrangement.Zip(optionArrangement, (key, value) => new { key, value }).ToDictionary(pair => pair.key, pair => pair.value);
					foreach (var rt in rectTransforms)
					{
						if (newPoss.TryGetValue(rt.position, out var newPos))
							rt.position = newPos;
					}
				}
				// Bounding rectangle of the full grid. Example: 3 columns at span 40 and size 32
				// give a width of 2 * 40 + 32 = 112.
				OptionRect = new Rect(optionX, yMin - OptionButtonSize, (NumberOfOptionCols - 1) * OptionSpan + OptionButtonSize, (NumberOfOptionRows - 1) * OptionSpan + OptionButtonSize);

				// Each window fix runs once, because its flag is cleared inside the method.
				if (DoFixHSPEPosition)
					FixHSPEPosition();
				if (DoFixAnimationControllerPosition)
					FixAnimationControllerPosition();
				if (DoFixCharacterRandomizerPosition)
					FixCharacterRandomizerPosition();
				if (DoFixOutfitPainterPosition)
					FixOutfitPainterPosition();
				if (DoFixMoveControllerPosition)
					FixMoveControllerPosition();
			}
			finally
			{
				setOptionPluginTextureRoutine = null;
				SetOptionPluginTexture(optionHashes);
				// The events fire only when this run raised the count above the value it started
				// with.
				if (NumberOfOptionRows > prevRows && AddOptionRows != null)
				{
					foreach (var action in AddOptionRows.GetInvocationList())
					{
						try
						{
							((Action<int, Rect>)action)(NumberOfOptionRows, OptionRect);
						}
						catch
						{
						}
					}
				}
				if (NumberOfOptionCols > prevCols && AddOptionColumns != null)
				{
					foreach (var action in AddOptionColumns.GetInvocationList())
					{
						try
						{
							((Action<int, Rect>)action)(NumberOfOptionCols, OptionRect);
						}
						catch
						{
						}
					}
				}
			}
		}
		/// <summary>
		/// hashes lines up with OptionButtons, since both come from GetOptionButtonAndHash in the
		/// same run. A button with a listed hash gets its overlay composited over the scaled base
		/// icon, or used alone for transparent hashes, and its old sprite is destroyed.
		/// </summary>
		private static void SetOptionPluginTexture(uint[] hashes)
		{
			if (TextureScale <= 1 || hashes == null) return;
			var textureWidth = 32 * TextureScale;
			var textureHeight = textureWidth;
			Color32[] base32 = null;
			var resourcePath = $"plugins\\option\\x{TextureScale}\\";
			for (int i = 0; i < OptionButtons.Length; i++)
			{
				if (!optionPluginButtonHashes.Contains(hashes[i])) continue;
				if (OptionButtons[i].image is UnityEngine.UI.Image image && image.sprite is Sprite sprite && sprite.texture is Texture2D texture)
				{
					if (base32 == null && (base32 = GetScaledPixels32("plugins\\IconBase32.webp", textureWidth, textureHeight)) == null) return;
					var overlay32 = GetPixels32($"{resourcePath}{hashes[i]:X8}.webp");
					if (overlay32 != null)
					{
						var texture2 = CreateTexture(texture.name, textureWidth, textureHeight, transparentButtonHashes.Contains(hashes[i]) ? null : base32, overlay32);
						var sprite2 = Sprite.Create(texture2, new Rect(0f, 0f, textureWidth, textureHeight), sprite.pivot / sprite.textureRect.size, sprite.pixelsPerUnit * TextureScale, 0, SpriteMeshType.Tight, sprite.border * TextureScale);
						sprite2.name = sprite.name;
						image.sprite = sprite2;
						DestroyImmediate(sprite);
					}
				}
			}
		}
		/// <summary>
		/// Moves the pose editor's BG panel to the right of the option grid when it overlaps, and
		/// shifts its Options Window by the same amount. OptionRect is divided by Screen.height /
		/// 1080 first. Example: at 1440 lines the factor is 1.333, so an xMax of 160 becomes 120.
		/// </summary>
		public static void FixHSPEPosition()
		{
			DoFixHSPEPosition = false;
			if (!Chainloader.PluginInfos.TryGetValue("com.joan6694.illusionplugins.poseeditor", out var plugin)) return;
			var instance = plugin.Instance;
			var type = instance.GetType().Assembly.GetType("HSPE.MainWindow");
			if (type == null) return;
			var uiField = type.GetField("_ui", bindingAttr);
			if (uiField == null || uiField.FieldType.Name != "Canvas") return;
			var component = instance.GetComponent(type);
			if (component == null) return;
			var canvas = uiField.GetValue(component) as Behaviour;
			if (canvas == null) return;
			var poseEditorTransform = canvas.transform;
			var screenScale = Screen.height / 1080f;
			var optionXMax = OptionRect.xMax / screenScale;
			var transform = poseEditorTransform.Find("BG");
			if (transform == null) return;
			var xyz = transform.position;
			if (xyz.x >= optionXMax) return;
			xyz.x = optionXMax + OptionMargin / screenScale;
			var width = xyz.x - transform.position.x;
			transform.position = xyz;
			transform = poseEditorTransform.Find("Options Window");
			if (transform == null) return;
			xyz = transform.position;
			xyz.x += width;
			transform.position = xyz;
		}
		/// <summary>
		/// Acts only when the window's x is left of the grid's right edge. The new y is
		/// Screen.height minus OptionRect.y, less the window height and a fixed 71.
		/// </summary>
		public static void FixAnimationControllerPosition()
		{
			DoFixAnimationControllerPosition = false;
			if (!Chainloader.PluginInfos.TryGetValue("com.deathweasel.bepinex.animationcontroller", out var plugin)) return;
			var instance = plugin.Instance;
			var field = instance.GetType().GetField("AnimGUI", bindingAttr);
			if (field == null || field.FieldType != typeof(Rect)) return;
			var rect = (Rect)field.GetValue(instance);
			var optionXMax = OptionRect.xMax;
			if (rect.x >= optionXMax) return;
			rect.x = optionXMax + OptionMargin;
			rect.y = Screen.height - OptionRect.y - (rect.height + 71f);
			field.SetValue(instance, rect);
		}
		/// <summary>
		/// Moves the window to the right of the grid with a gap of two margins, only when its x is
		/// left of the grid's right edge.
		/// </summary>
		public static void FixCharacterRandomizerPosition()
		{
			DoFixCharacterRandomizerPosition = false;
			if (!Chainloader.PluginInfos.TryGetValue("orange.spork.characterrandomizer", out var plugin)) return;
			var instance = plugin.Instance;
			var type = instance.GetType().Assembly.GetType("CharacterRandomizer.CharacterRandomizerStudioGUI");
			if (type == null) return;
			var field = type.GetField("windowRect", bindingAttr);
			if (field == null || field.FieldType != typeof(Rect)) return;
			var component = instance.GetComponent(type);
			if (component == null) return;
			var optionXMax = OptionRect.xMax;
			var rect = (Rect)field.GetValue(component);
			if (rect.x >= optionXMax) return;
			rect.x = optionXMax + OptionMargin * 2;
			field.SetValue(component, rect);
		}
		/// <summary>
		/// Same rule as FixCharacterRandomizerPosition, applied to OutfitPainter's window.
		/// </summary>
		public static void FixOutfitPainterPosition()
		{
			DoFixOutfitPainterPosition = false;
			if (!Chainloader.PluginInfos.TryGetValue("orange.spork.outfitpainter", out var plugin)) return;
			var instance = plugin.Instance;
			var type = instance.GetType().Assembly.GetType("OutfitPainter.OutfitPainterStudioGUI");
			if (type == null) return;
			var field = type.GetField("windowRect", bindingAttr);
			if (field == null || field.FieldType != typeof(Rect)) return;
			var component = instance.GetComponent(type);
			if (component == null) return;
			var optionXMax = OptionRect.xMax;
			var rect = (Rect)field.GetValue(component);
			if (rect.x >= optionXMax) return;
			rect.x = optionXMax + OptionMargin * 2;
			field.SetValue(component, rect);
		}
		/// <summary>
		/// Uses FindObjectOfType, which returns only active objects. The threshold adds half the
		/// MovePanel's scaled width to OptionRect.xMax, and the panel is then placed one margin
		/// past that threshold.
		/// </summary>
		public static void FixMoveControllerPosition()
		{
			DoFixMoveControllerPosition = false;
			if (!Chainloader.PluginInfos.TryGetValue("mikke.MoveControllerAI", out var plugin)) return;
			var instance = plugin.Instance;
			var type = instance.GetType().Assembly.GetType("MoveController.MoveCtrlWindow");
			if (type == null) return;
			var guiField = type.GetField("GUI", bindingAttr);
			if (guiField == null || guiField.FieldType.Name != "Canvas") return;
			var component = FindObjectOfType(type);
			if (component == null) return;
			var canvas = guiField.GetValue(component) as Behaviour;
			if (canvas == null) return;
			var rectTransform = (RectTransform)canvas.transform.Find("MovePanel");
			if (rectTransform == null) return;
			var optionXMax = OptionRect.xMax + rectTransform.sizeDelta.x * rectTransform.lossyScale.x / 2;
			var xyz = rectTransform.position;
			if (xyz.x >= optionXMax) return;
			xyz.x = optionXMax + OptionMargin;
			rectTransform.position = xyz;
		}

		/// <summary>
		/// Tracks the SSS Builder window. sssbCounter goes 0, 1, then jumps to 3: on the first two
		/// draws the window's x is kept at or right of the option grid, and after that its
		/// rectangle is only recorded. sssbFrame holds the frame of the last draw.
		/// </summary>
		private const int sssbInit = 2;
		private static int sssbCounter = 0;
		private static int onGuiFrame = 0;
		private static int? sssbFrame = null;
		private static Rect sssbRect;
		private static float sssbScaleX;
		/// <summary>
		/// Reads the frame stored by the previous OnGUI call before overwriting it. If the window
		/// was not drawn in that frame and the first two draws are over, the counter is set back to
		/// 2, so the window's next draw is forced back to the last recorded rectangle.
		/// </summary>
		private void OnGUI()
		{
			if (!InsideStudio) return;

			var currentOnGuiFrame = onGuiFrame;
			onGuiFrame = Time.frameCount;
			if (sssbFrame == currentOnGuiFrame || sssbCounter < sssbInit) return;

			sssbCounter = sssbInit;
			sssbFrame = null;
		}
		/// <summary>
		/// At counter 0 the requested x is clamped to OptionRect.xMax in unscaled GUI units, and at
		/// counter 2 sssbRect is restored. While the counter is at most 2, the window function is
		/// wrapped so that it captures GUI.matrix.m00, the horizontal GUI scale, when it runs.
		/// </summary>
		[HarmonyPrefix]
		[HarmonyPatch(typeof(GUI), nameof(GUI.Window), typeof(int), typeof(Rect), typeof(GUI.WindowFunction), typeof(string), typeof(GUIStyle))]
		private static void GUI_Window_Prefix(ref Rect clientRect, ref GUI.WindowFunction func, string text)
		{
			if (!IsSSSB(text)) return;

			if (sssbCounter <= sssbInit)
			{
				if (sssbCounter == sssbInit)
					clientRect = sssbRect;
				else if (sssbCounter == 0)
					clientRect.x = Math.Max(clientRect.x, OptionRect.xMax);

				var _func = func;
				func = id =>
				{
					sssbScaleX = GUI.matrix.m00;
					_func.Invoke(id);
				};
			}
		}
		/// <summary>
		/// The first two draws clamp the returned x to OptionRect.xMax times the captured scale.
		/// Both counter 1 and counter 2 end at 3 here, and every draw records its rectangle and the
		/// frame.
		/// </summary>
		[HarmonyPostfix]
		[HarmonyPatch(typeof(GUI), nameof(GUI.Window), typeof(int), typeof(Rect), typeof(GUI.WindowFunction), typeof(string), typeof(GUIStyle))]
		private static void GUI_Window_Postfix(ref Rect __result, string text)
		{
			if (!IsSSSB(text)) return;

			if (sssbCounter <= sssbInit)
			{
				if (sssbCounter < sssbInit)
					__result.x = Math.Max(__result.x, OptionRect.xMax * sssbScaleX);
				if (++sssbCounter == sssbInit)
					sssbCounter++;
			}
			sssbRect = __result;
			sssbFrame = onGuiFrame;
		}
		/// <summary>
		/// A window counts only when its title starts with SSS Builder v and the outermost frame of
		/// the call stack is OnGUI of the named Python GUI behaviour type. StackTrace(2) skips the
		/// two innermost frames, and only the last frame is inspected.
		/// </summary>
		private static bool IsSSSB(string text)
		{
			if (text == null || !text.StartsWith("SSS Builder v")) return false;

			var stackTrace = new StackTrace(2);
			var method = stackTrace.GetFrame(stackTrace.FrameCount - 1).GetMethod();
			return method.Name == "OnGUI" && method.ReflectedType.FullName == "Unity.Python.Modules.Behaviors.GuiBehavior";
		}

		/// <summary>
		/// Uses its own scale, from the tree-node lossy scale divided by 1.5. Example: 3.2 gives
		/// 2.13, ceiling 3, power of two 2; scale 1 leaves the plugin alone. Static Sprite fields
		/// of the plugin type and its nested types whose texture has one of two content hashes are
		/// replaced from the file named after that hash, and the old sprites are not destroyed.
		/// </summary>
		private static void FixXRCapSprite(BaseUnityPlugin plugin)
		{
			var scale = Studio.Studio.Instance.m_TreeNodeCtrl.transform.lossyScale;
			var textureScale = 2147483648u >> BitOperations.LeadingZeroCount((uint)Mathf.Clamp(Mathf.CeilToInt(Math.Min(scale.x, scale.y) / 1.5f), 1, 4));
			if (textureScale <= 1) return;

			foreach (var field in GetFieldsInChildren(plugin.GetType(), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, f => f.FieldType == typeof(Sprite)))
			{
				switch (field.GetValue(null))
				{
					case Sprite sprite when sprite:
						switch (sprite.texture)
						{
							case Texture2D texture when texture:
								switch (texture.GetImageContentsHash())
								{
									case 2382756861u:
									case 2613062726u:
										texture = LoadTexture($"plugins\\option\\x{textureScale}\\{texture.GetImageContentsHash():X8}.webp");
										if (texture)
										{
											sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
											field.SetValue(null, sprite);
										}
										break;
								}
								break;
						}
						break;
				}
			}
		}
		/// <summary>
		/// The bindingAttr parameter filters the fields, while nested types are listed with the
		/// class-wide constant, which is why that constant is qualified.
		/// </summary>
		private static IEnumerable<FieldInfo> GetFieldsInChildren(Type type, BindingFlags bindingAttr, Func<FieldInfo, bool> predicate)
			=> type.GetFields(bindingAttr).Where(predicate).Concat(type.GetNestedTypes(FixStudioToolbarPlugin.bindingAttr).SelectMany(t => GetFieldsInChildren(t, bindingAttr, predicate)));

		/// <summary>
		/// Takes the scale from screen height: (h + 863) / 864 is h / 864 rounded up, so 1080 gives
		/// 2, and 2160 gives 3, which becomes the power of two 2. Scale 1 or a missing plugin stops
		/// here. The overlay is blended into the base image, which replaces the plugin's static
		/// iconBG texture and takes its name; the old texture is destroyed.
		/// </summary>
		private void FashionLineAwaked()
		{
			var optionTextureScale = 2147483648u >> BitOperations.LeadingZeroCount((uint)Mathf.Clamp((Screen.height + 863) / 864, 1, 4));
			if (optionTextureScale <= 1 || !Chainloader.PluginInfos.TryGetValue("prolo.fashionline", out var plugin)) return;
			var type = plugin.Instance.GetType();
			if (type == null) return;
			var field = type.GetField("iconBG", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
			if (field == null || !typeof(Texture2D).IsAssignableFrom(field.FieldType)) return;
			if (!(field.GetValue(null) is Texture2D texture2d) || !texture2d) return;
			var texture = LoadTexture($"plugins\\option\\x{optionTextureScale}\\2A4EDF06.webp");
			if (!texture) return;
			var overlay32 = texture.GetPixels32();
			Destroy(texture);
			texture = LoadTexture($"plugins\\option\\x{optionTextureScale}\\plugins\\IconBase32.webp");
			if (!texture) return;
			var base32 = texture.GetPixels32();
			for (int i = 0; i < base32.Length; i++)
			{
				// Same rounded alpha blend as CreateTexture, keeping the base alpha. overlay32 is
				// indexed by base32's positions, so it needs at least as many pixels.
				var overlayAlpha = overlay32[i].a * 2;
				base32[i] = new Color32((byte)(base32[i].r + ((overlay32[i].r - base32[i].r) * overlayAlpha + 255) / 510), (byte)(base32[i].g + ((overlay32[i].g - base32[i].g) * overlayAlpha + 255) / 510), (byte)(base32[i].b + ((overlay32[i].b - base32[i].b) * overlayAlpha + 255) / 510), base32[i].a);
			}
			texture.SetPixels32(base32);
			texture.Apply(false, true);
			texture.name = texture2d.name;
			field.SetValue(null, texture);
			Destroy(texture2d);
		}

		/// <summary>
		/// Returns null on any failure instead of throwing. A file under the language folder wins.
		/// If it is absent or unreadable, the embedded resource is used, named by replacing
		/// backslashes with dots: Texture\x2\a.webp becomes
		/// FixStudioToolbar.Resources.Texture.x2.a.webp. A missing resource gives a null stream,
		/// and the resulting exception lands in the outer catch.
		/// </summary>
		private static Texture2D LoadTexture(string resourceFileName, string textureName = null)
		{
			try
			{
				byte[] webpData = null;
				if (resourcesPath != null)
				{
					try
					{
						webpData = File.ReadAllBytes(Path.Combine(resourcesPath, resourceFileName));
					}
					catch { }
				}
				if (webpData == null)
				{
					using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("FixStudioToolbar.Resources." + resourceFileName.Replace('\\', '.')))
					using (var memoryStream = new MemoryStream())
					{
						stream.CopyTo(memoryStream);
						webpData = memoryStream.ToArray();
					}
				}
				// When textureName is given it overrides the decoded texture's name, so that later
				// lookups by name match.
				var texture = WebP.Texture2DExt.CreateTexture2DFromWebP(webpData, false, false, false);
				try
				{
					if (textureName != null)
						texture.name = textureName;
					return texture;
				}
				catch { }
				if (texture) Destroy(texture);
			}
			catch { }
			return null;
		}

		/// <summary>
		/// Builds a whole-texture sprite with a centre pivot. Pixels per unit and border are
		/// multiplied by TextureScale, so callers pass the values for scale 1.
		/// </summary>
		private static Sprite LoadSprite(string resourceFileName, float pixelsPerUnit, Vector4 border, string textureName = null)
		{
			var texture = LoadTexture(resourceFileName, textureName);
			if (!texture) return null;
			return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), pixelsPerUnit * TextureScale, 0, SpriteMeshType.Tight, border * TextureScale);
		}

		/// <summary>
		/// Resizes the decoded image to width x height with bilinear filtering. The temporary
		/// texture is destroyed even if resizing throws.
		/// </summary>
		private static Color32[] GetScaledPixels32(string resourceFileName, int width, int height)
		{
			var texture = LoadTexture(resourceFileName);
			if (texture == null) return null;
			try
			{
				return texture.GetScaledPixels(width, height, FilterMode.Bilinear);
			}
			finally
			{
				Destroy(texture);
			}
		}
		/// <summary>
		/// Pixels of a resource at its own size, or null when it cannot be loaded.
		/// </summary>
		private static Color32[] GetPixels32(string resourceFileName)
		{
			Color32[] pixels = null;
			var texture = LoadTexture(resourceFileName);
			if (texture != null)
			{
				pixels = texture.GetPixels32();
				Destroy(texture);
			}
			return pixels;
		}
		/// <summary>
		/// With a background, blends the overlay over a copy of it, so a cached base can be reused.
		/// Each channel moves toward the overlay by alpha/255, rounded, and the base alpha is kept.
		/// Example: base 100, overlay 200, alpha 128 gives (100 * 256 + 255) / 510 = 50, so 150.
		/// Without a background, the overlay pixels are used unchanged.
		/// </summary>
		private static Texture2D CreateTexture(string textureName, int width, int height, Color32[] background, Color32[] overlay)
		{
			var texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			var overlayColors = overlay;
			if (background != null)
			{
				var backColors = background.Clone() as Color32[];
				for (int i = 0; i < backColors.Length; i++)
				{
					var overlayAlpha = overlay[i].a * 2;
					backColors[i].r = (byte)(backColors[i].r + ((overlay[i].r - backColors[i].r) * overlayAlpha + 255) / 510);
					backColors[i].g = (byte)(backColors[i].g + ((overlay[i].g - backColors[i].g) * overlayAlpha + 255) / 510);
					backColors[i].b = (byte)(backColors[i].b + ((overlay[i].b - backColors[i].b) * overlayAlpha + 255) / 510);
				}
				overlayColors = backColors;
			}
			texture.SetPixels32(overlayColors);
			texture.Apply(false, true);
			texture.name = textureName;
			return texture;
		}
	}
}
