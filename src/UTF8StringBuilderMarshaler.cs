using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
namespace Jalmetro.ApplicationServices
{
	/// <summary>
	/// Hands native code a zeroed buffer of Capacity + 1 bytes for a StringBuilder, and after the
	/// call sets the StringBuilder to the buffer's UTF-8 text up to its NUL.
	/// </summary>
	public class UTF8StringBuilderMarshaler : ICustomMarshaler
	{
		private static UTF8StringBuilderMarshaler mInstance = new UTF8StringBuilderMarshaler();
		/// <summary>
		/// One instance serves every parameter, so a call with two StringBuilders has two buffers
		/// out at once: each is mapped back to its own StringBuilder.
		/// </summary>
		private Dictionary<IntPtr, StringBuilder> mBuilders = new Dictionary<IntPtr, StringBuilder>();

		/// <summary>
		/// Called by the runtime to get the marshaler named in a MarshalAs attribute.
		/// </summary>
		public static ICustomMarshaler GetInstance(string cookie)
		{
			return mInstance;
		}

		public IntPtr MarshalManagedToNative(object managedObj)
		{
			StringBuilder sb = (StringBuilder)managedObj;
			int size = sb.Capacity + 1;
			IntPtr ptr = Marshal.AllocHGlobal(size);
			Marshal.Copy(new byte[size], 0, ptr, size);
			lock (mBuilders)
			{
				mBuilders.Add(ptr, sb);
			}
			return ptr;
		}

		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			return null;
		}

		/// <summary>
		/// The text is copied back here, which the runtime calls after every call on .NET and
		/// .NET Framework alike.
		/// </summary>
		public void CleanUpNativeData(IntPtr pNativeData)
		{
			StringBuilder sb;
			lock (mBuilders)
			{
				sb = mBuilders[pNativeData];
				mBuilders.Remove(pNativeData);
			}
			int length = 0;
			while (Marshal.ReadByte(pNativeData, length) != 0)
			{
				length++;
			}
			byte[] bytes = new byte[length];
			Marshal.Copy(pNativeData, bytes, 0, length);
			sb.Clear();
			sb.Append(Encoding.UTF8.GetString(bytes));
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
