/*
 * Lets dynamic code read public static properties or fields of a Type, and call its public static
 * methods, through reflection at each access. StaticMembers() returns one cached wrapper per type,
 * with five numeric types preloaded. For example, typeof(int).StaticMembers().MaxValue yields
 * int.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;

namespace BatchPDFCommand.Core
{
	//It's just a wrapper for wraping static members to dynamic object.

	public class StaticMembersDynamicWrapper : DynamicObject
	{
		private Type _type;
		public StaticMembersDynamicWrapper(Type type)
		{
			_type = type;
		}

		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			// Properties are tried before fields. FlattenHierarchy also finds public statics
			// inherited from base classes.
			PropertyInfo prop = _type.GetProperty(binder.Name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			if (null != prop)
			{
				result = prop.GetValue(null, null);
				return true;
			}
			FieldInfo field = _type.GetField(binder.Name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			if (null != field)
			{
				result = field.GetValue(null);
				return true;
			}
			result = null;
			return false;
		}

		public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
		{
			// The overload is chosen by the runtime types of the arguments, so a null argument
			// throws in GetType.
			var method = _type.GetMethod(binder.Name, BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public,
				null, args.Select(arg => arg.GetType()).ToArray(), null);
			if (null == method)
			{
				result = null;
				// Returning false makes the dynamic binder raise its own missing-member error.
				return false;
			}
			result = method.Invoke(null, args);
			return true;
		}
	}

	public static class StaticMembersDynamicWrapperExtensions
	{
		private static readonly Dictionary<Type, StaticMembersDynamicWrapper> TypeLookup = new Dictionary<Type, StaticMembersDynamicWrapper> {
			{typeof(double), new StaticMembersDynamicWrapper(typeof(double))},
			{typeof(float), new StaticMembersDynamicWrapper(typeof(float))},
			{typeof(uint), new StaticMembersDynamicWrapper(typeof(uint))},
			{typeof(int), new StaticMembersDynamicWrapper(typeof(int))},
			{typeof(sbyte), new StaticMembersDynamicWrapper(typeof(sbyte))},
		};

		public static dynamic StaticMembers(this Type type)
		{
			StaticMembersDynamicWrapper wrapper;
			// A type that is not preloaded gets a wrapper on its first request, and that wrapper
			// is reused afterward.
			if (!TypeLookup.TryGetValue(type, out wrapper))
			{
				TypeLookup[type] = wrapper = new StaticMembersDynamicWrapper(type);
			}
			return wrapper;
		}
	}
}
