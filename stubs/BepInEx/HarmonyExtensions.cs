// Stand-in for the loader's Harmony fork's PatchAll(Type): every [HarmonyPatch] attribute on a patch method of
// the type is a target of its own, patched through Lib.Harmony with that method as prefix or postfix.
using System;
using System.Linq;
using System.Reflection;

namespace HarmonyLib
{
	public static class HarmonyExtensions
	{
		public static void PatchAll(this Harmony harmony, Type type)
		{
			foreach (var method in type.GetMethods(AccessTools.all))
			{
				var patch = new HarmonyMethod(method);
				foreach (var target in method.GetCustomAttributes<HarmonyPatch>().Select(attribute => attribute.info))
				{
					var original = AccessTools.Method(target.declaringType, target.methodName, target.argumentTypes);
					if (method.IsDefined(typeof(HarmonyPrefix)))
						harmony.Patch(original, prefix: patch);
					else
						harmony.Patch(original, postfix: patch);
				}
			}
		}
	}
}
