// Stand-in for the AutoTranslator plug-in (gravydevsupreme.xunity.autotranslator): it translates a texture by
// replacing its pixels with the translated image of that name from its table, as its translated-image folder
// gives them.
using BepInEx;
using System.Collections.Generic;
using UnityEngine;

namespace XUnity.AutoTranslator.Plugin.Core
{
	[BepInPlugin("gravydevsupreme.xunity.autotranslator", "XUnity Auto Translator", "5.3.0")]
	public class AutoTranslationPlugin : BaseUnityPlugin
	{
		public static readonly Dictionary<string, Color32[]> TranslatedImages = new Dictionary<string, Color32[]>();

		public void TranslateTexture(ref Texture2D texture) => TranslateTexture(ref texture, false, true);
		private void TranslateTexture(ref Texture2D texture, bool forceReload, bool isTranslatable)
		{
			if (texture == null || !isTranslatable || !TranslatedImages.TryGetValue(texture.name, out var pixels)) return;
			texture.SetPixels32(pixels);
			texture.Apply();
		}
	}
}
