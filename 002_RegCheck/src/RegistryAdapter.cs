/*
 * Static helpers read and write string registry values, turning every failure into an empty string
 * or a silent no-op.
 */
using System;
using Microsoft.Win32;

namespace RegCheck
{
	public class RegistryAdapter
	{
		public RegistryAdapter() {}

		public static string Read(RegistryKey rootCategory,string path,string keyName)
		{
			string result = "";
			try
			{
				// Opened for reading only: reading a value needs no write rights.
				RegistryKey key = rootCategory.OpenSubKey(path, false);
				if(key==null)
				{
					return "";
				}
				// A value that exists but is not a string gives null here, which becomes empty
				// below.
				result= key.GetValue(keyName) as string; 
				key.Close();
			}
			catch (Exception)
			{
				return "";
			}
			if(result==null){result="";}			
			return result;
		}

		public static void Write(RegistryKey rootCategory,string path,string keyName,string value)
		{
			try
			{
				// Opens the key for writing, creating any missing part of the path.
				RegistryKey key = rootCategory.CreateSubKey(path);
				key.SetValue(keyName, value);
				key.Close();
			}
			catch (Exception)
			{	}
		}
	}
}
