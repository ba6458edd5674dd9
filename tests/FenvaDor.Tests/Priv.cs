/*
 * Uses reflection with instance, public and non-public binding to read fields, call methods and
 * run click handlers by name, so tests can drive forms without those members being exposed.
 */
using System;
using System.Reflection;

namespace FenvaDor.Tests
{
	/// <summary>
	/// Reaches the private members of the program's forms.
	/// </summary>
	static class Priv
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		public static T Get<T>(object obj, string field)
		{
			// GetField returns null for an unknown name, which ends in a NullReferenceException,
			// and the cast fails if the field holds another type.
			return (T)obj.GetType().GetField(field, Flags).GetValue(obj);
		}

		public static object Call(object obj, string method, params object[] args)
		{
			// The method is chosen by the runtime types of args, so no argument may be null; a
			// call with no args finds the parameterless overload.
			Type[] types = Array.ConvertAll(args, delegate(object a) { return a.GetType(); });
			MethodInfo mi = obj.GetType().GetMethod(method, Flags, null, types, null);
			try
			{
				return mi.Invoke(obj, args);
			}
			catch (TargetInvocationException exc)
			{
				// The target's own exception is rethrown, so Assert.Throws and test failures see
				// it instead of the reflection wrapper.
				throw exc.InnerException;
			}
		}

		public static void Click(object obj, string handler)
		{
			// The handler gets the object itself as sender and EventArgs.Empty.
			Call(obj, handler, obj, EventArgs.Empty);
		}
	}
}
