// Stand-in for the host's COM helpers; no COM exists on this OS.
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
	public static class MarshalEx
	{
		private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

		/// <summary>
		/// Throws as Windows does when no instance of the program runs.
		/// </summary>
		public static object GetActiveObject(string progId)
		{
			throw new COMException($"No running instance of {progId} (MK_E_UNAVAILABLE)", MK_E_UNAVAILABLE);
		}
	}

	public static class ReflectionDynamicWrapperExtension
	{
		/// <summary>
		/// Gives dynamic member access on an object through reflection.
		/// </summary>
		public static dynamic Wrap(object instance)
		{
			return new ReflectionDynamicWrapper(instance);
		}

		private class ReflectionDynamicWrapper : DynamicObject
		{
			private const BindingFlags Flags = BindingFlags.Public | BindingFlags.Instance;
			private readonly object _instance;

			public ReflectionDynamicWrapper(object instance)
			{
				_instance = instance;
			}

			public override bool TryGetMember(GetMemberBinder binder, out object? result)
			{
				result = _instance.GetType().InvokeMember(binder.Name, Flags | BindingFlags.GetProperty | BindingFlags.GetField, null, _instance, null);
				return true;
			}

			public override bool TryInvokeMember(InvokeMemberBinder binder, object?[]? args, out object? result)
			{
				result = _instance.GetType().InvokeMember(binder.Name, Flags | BindingFlags.InvokeMethod, null, _instance, args);
				return true;
			}
		}
	}
}
