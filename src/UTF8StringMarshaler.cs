using System;
using System.Runtime.InteropServices;
using System.Text;
namespace Jalmetro.ApplicationServices
{
	/// <summary>
	/// Hands native code a NUL-terminated UTF-8 copy of a string, freed after the call. A null
	/// string stays a null pointer.
	/// </summary>
	public class UTF8StringMarshaler : ICustomMarshaler
	{
		private static UTF8StringMarshaler mInstance = new UTF8StringMarshaler();

		/// <summary>
		/// Called by the runtime to get the marshaler named in a MarshalAs attribute.
		/// </summary>
		public static ICustomMarshaler GetInstance(string cookie)
		{
			return mInstance;
		}

		public IntPtr MarshalManagedToNative(object managedObj)
		{
			if (managedObj == null)
			{
				return IntPtr.Zero;
			}
			byte[] bytes = Encoding.UTF8.GetBytes((string)managedObj);
			IntPtr ptr = Marshal.AllocHGlobal(bytes.Length + 1);
			Marshal.Copy(bytes, 0, ptr, bytes.Length);
			Marshal.WriteByte(ptr, bytes.Length, 0);
			return ptr;
		}

		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			return null;
		}

		public void CleanUpNativeData(IntPtr pNativeData)
		{
			Marshal.FreeHGlobal(pNativeData);
		}

		public void CleanUpManagedData(object managedObj)
		{
		}

		public int GetNativeDataSize()
		{
			return -1;
		}
	}
}
