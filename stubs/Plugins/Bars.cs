// Stand-in helpers shared by the stand-in plug-ins: a button added to a studio bar the way plug-ins add
// theirs, by Instantiate of a stock button with the bar as parent, and icons whose image-contents hash is
// chosen.
using System;
using System.Buffers.Binary;
using System.IO.Hashing;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace StandIns
{
	public static class Bars
	{
		public const string Option = "StudioScene/Canvas System Menu/01_Button";
		public const string Work = "StudioScene/Canvas Object List/Image Bar";

		/// <summary>
		/// On the option bar the next free place of its two columns, on the work bar the next in its row. A
		/// null name keeps the clone's. Outside the studio there is no bar, and null is returned.
		/// </summary>
		public static Button Add(string bar, string name, Texture2D icon, UnityAction listener = null)
		{
			var parent = GameObject.Find(bar)?.transform;
			if (parent == null) return null;
			var slot = parent.Cast<Transform>().Select(child => (Vector2)child.localPosition).Distinct().Count();
			var gameObject = UnityEngine.Object.Instantiate(parent.Find(bar == Option ? "Button Object" : "Button Route").gameObject, parent);
			gameObject.name = name ?? gameObject.name;
			gameObject.transform.localPosition = bar == Option ? new Vector3(20 + 34 * (slot % 2), 20 + 34 * (slot / 2), 0f) : new Vector3(20 + 34 * slot, 0f, 0f);
			var button = gameObject.GetComponent<Button>();
			button.image.sprite = Sprite.Create(icon, new Rect(0f, 0f, icon.width, icon.height), new Vector2(0.5f, 0.5f));
			button.image.sprite.name = icon.name;
			if (listener != null)
				button.onClick.AddListener(listener);
			return button;
		}
	}

	public static class Icons
	{
		private static readonly uint[] table = Enumerable.Range(0, 256).Select(n =>
		{
			var c = (uint)n;
			for (int k = 0; k < 8; k++)
				c = (c & 1) != 0 ? 0xEDB88320u ^ c >> 1 : c >> 1;
			return c;
		}).ToArray();

		/// <summary>
		/// A patterned size × size icon whose CRC-32 of RGBA bytes is hash: the last pixel's four bytes are
		/// worked back from it through the CRC's table.
		/// </summary>
		public static Texture2D WithHash(string name, uint hash, int size = 32)
		{
			var pixels = Enumerable.Range(0, size * size).Select(i => new Color32((byte)i, (byte)(i >> 8), (byte)name.Length, 255)).ToArray();
			var bytes = MemoryMarshal.AsBytes(pixels.AsSpan());
			var state = ~Crc32.HashToUInt32(bytes.Slice(0, bytes.Length - 4));
			var register = ~hash;
			for (int i = 0; i < 4; i++)
			{
				var index = Array.FindIndex(table, entry => entry >> 24 == register >> 24);
				register = (register ^ table[index]) << 8 | (uint)index;
			}
			BinaryPrimitives.WriteUInt32LittleEndian(bytes.Slice(bytes.Length - 4), register ^ state);
			var texture = new Texture2D(size, size, TextureFormat.ARGB32, false) { name = name };
			texture.SetPixels32(pixels);
			texture.Apply();
			return texture;
		}
		public static Sprite Sprite(string name, uint hash, int size = 32)
		{
			var texture = WithHash(name, hash, size);
			var sprite = UnityEngine.Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}
	}
}
