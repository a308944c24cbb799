// Stand-in for Unity's immediate-mode GUI (UnityEngine.dll): a window runs its function under GUI.matrix.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class GUIStyle { }

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			func(id);
			return clientRect;
		}
	}
}
