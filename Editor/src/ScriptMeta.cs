/*
 * Uses reflection to find the static methods behind script action and condition names on
 * ScriptAction and ScriptCondition. It reads each method's ScriptParamsAttribute entries as
 * required or optional parameter lists. GetAllParams() merges every documented parameter with the
 * alias names for ScriptLexer's highlighting. GetUnknownArgs checks argument names against one
 * method's parameters, accepting a name if anything in its alias group is documented.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using FENRELIX;
using System.Linq;

namespace Editor
{
	public static class ScriptMeta
	{
		/// <summary>
		/// Each row is an alias group. For example, an argument named R is accepted when the method
		/// documents Color, and Name is accepted when it documents Names.
		/// </summary>
		private static string[][] ALIASES = new string[][]
		{
			new string[]{"Name", "Names"},
			new string[]{"DestinationName", "DestinationNames"},
			new string[]{"Id", "Ids"},
			new string[]{"DestinationId", "DestinationIds"},
			new string[]{"R", "Color"},
			new string[]{"G", "Color"},
			new string[]{"B", "Color"},
			new string[]{"A", "Color"},
		};

		/// <summary>
		/// Returns the first method whose ScriptFunctionsAttribute lists methodName, or null. It is
		/// used only when no method carries that name itself.
		/// </summary>
		private static MethodInfo GetMethodByAttribute(IEnumerable<MethodInfo> methods, string methodName)
		{
			ScriptFunctionsAttribute a = null;
			foreach (MethodInfo m in methods)
			{
				var atts = m.GetCustomAttributes(false);
				foreach (var t in atts)
				{
					a = t as ScriptFunctionsAttribute;
					if (a != null && a.Functions.Contains(methodName))
					{
						return m;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Looks up the method by name first. GetMethod throws AmbiguousMatchException if several
		/// static methods share the name, so each name needs exactly one such method or none.
		/// </summary>
		private static MethodInfo FindActionMethod(string action)
		{
			Type t = typeof(ScriptAction);
			//try to find action by 'ActionName - inefficient but oh well.
			MethodInfo info = t.GetMethod(action, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);
			if (info != null)
			{
				return info;
			}
			MethodInfo[] methods = t.GetMethods(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);

			return GetMethodByAttribute(methods, action);
		}

		private static MethodInfo FindConditionMethod(string condition)
		{
			Type t = typeof(ScriptCondition);

			MethodInfo info = t.GetMethod(condition, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);
			if (info != null)
			{
				return info;
			}
			MethodInfo[] methods = t.GetMethods(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);

			return GetMethodByAttribute(methods, condition);
		}

		/// <summary>
		/// Actions are checked first, so a name found in both enums resolves to the action method.
		/// A name found in neither gives null.
		/// </summary>
		private static MethodInfo FindMethod(string methodName)
		{
			if (Enum.IsDefined(typeof(ScriptAction.Action), methodName))
			{
				return FindActionMethod(methodName);
			}
			if (Enum.IsDefined(typeof(ScriptCondition.Condition), methodName))
			{
				return FindConditionMethod(methodName);
			}
			return null;
		}

		public static bool IsMethod(string methodName)
		{
			return Enum.IsDefined(typeof(ScriptAction.Action), methodName) ||
				Enum.IsDefined(typeof(ScriptCondition.Condition), methodName);
		}

		/// <summary>
		/// Names that resolve to no method are logged and leave both lists unchanged. Otherwise
		/// each ScriptParamsAttribute adds all its Params to one list, chosen by IsOptional.
		/// </summary>
		public static void GetParams(string methodName, List<string> required, List<string> optional)
		{
			MethodInfo info = FindMethod(methodName);
			if (info == null)
			{
				Debug.logError("Missing script documentation for: " + methodName);
				return;
			}
			var atts = info.GetCustomAttributes(false);
			foreach (var a in atts)
			{
				ScriptParamsAttribute s = a as ScriptParamsAttribute;
				if (s != null)
				{
					if (s.IsOptional)
					{
						optional.AddRange(s.Params);
					}
					else
					{
						required.AddRange(s.Params);
					}
				}
			}
		}

		/// <summary>
		/// Passing one list as both targets merges the required and optional parameters in
		/// attribute order, duplicates included.
		/// </summary>
		public static List<string> GetAllParams(string methodName)
		{
			List<string> ret = new List<string>();
			GetParams(methodName, ret, ret);
			return ret;
		}

		/// <summary>
		/// Calls GetParams for every enum name, so each undocumented name is logged on every call.
		/// ALIASES adds names such as R and Color even when no method lists them.
		/// </summary>
		public static List<string> GetAllParams()
		{
			IEnumerable<string> allParams = Enum.GetNames(typeof(ScriptAction.Action)).Union(Enum.GetNames(typeof(ScriptCondition.Condition)));
			IEnumerable<string> allParams2 = allParams.Select(x => GetAllParams(x)).SelectMany(x => x)
												.Union(ALIASES.SelectMany(x => x));

			return allParams2.Distinct().ToList();
		}

		/// <summary>
		/// Returns the first row that contains name, or name alone. Color appears in four rows but
		/// gets back only R and Color.
		/// </summary>
		private static IEnumerable<string> GetAliases(string name)
		{
			foreach (var alias in ALIASES)
			{
				if (alias.Contains(name))
				{
					return alias;
				}
			}
			return new string[] { name };
		}

		/// <summary>
		/// Unknown means not defined in documented params.
		/// Makes name aliases work
		/// </summary>
		public static List<string> GetUnknownArgs(string methodName, IEnumerable<string> argNames)
		{
			// For example, if the method documents only "Names", the arguments {"Name","Foo"} give
			// ["Foo"], because Name's group contains Names.
			List<string> allParams = GetAllParams(methodName);
			List<string> unknown = new List<string>();
			foreach (string name in argNames)
			{
				var aliases = GetAliases(name);
				bool found = false;
				foreach (var alias in aliases)
				{
					if (allParams.Contains(alias))
					{
						found = true;
						break;
					}
				}
				if (found == false)
				{
					unknown.Add(name);
				}
			}
			return unknown;
		}

		/// <summary>
		/// Returns false both for a method with no parameter attributes and for a name that
		/// resolves to no method, which GetParams also logs.
		/// </summary>
		public static bool HasParams(string methodName)
		{
			List<string> required = new List<string>();
			List<string> optional = new List<string>();
			GetParams(methodName, required, optional);
			return (required.Count + optional.Count) > 0;
		}
	}
}
