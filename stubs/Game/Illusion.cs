// Stand-in for the game's Illusion.Extensions (Assembly-CSharp.dll): the helpers the plug-in calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Illusion.Extensions
{
	public static class NullCheck
	{
		public static bool IsNullOrEmpty(this string self) => string.IsNullOrEmpty(self);
		public static bool IsNullOrEmpty<T>(this List<T> self) => self == null || self.Count == 0;
	}

	public static class ArrayExtentions
	{
		public static void RemoveAt<T>(ref T[] self, int index) => self = self.Take(index).Concat(self.Skip(index + 1)).ToArray();
	}

	public static class UnityExtensions
	{
		public static List<GameObject> Children(this GameObject self) => self.transform.Children().Select(child => child.gameObject).ToList();
		public static List<Transform> Children(this Transform self) => self.Cast<Transform>().ToList();
	}
}
