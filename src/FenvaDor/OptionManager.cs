using System;
using System.Net;
using Microsoft.Win32;
using TalteFen;

namespace FenvaDor
{
	/// <summary>
	/// The program's options, kept across runs under HKEY_CURRENT_USER\Software\FenvaDor.
	/// </summary>
	internal static class OptionManager
	{
		public const string optMapDir = "MapDir";
		public const string optMapDirUnzipped = "MapDirUnzipped";
		public const string optNokiaMapsServer = "NokiaMapsServer";
		public const string optHttpProxy = "HttpProxy";

		private const string regKeyName = @"Software\FenvaDor";

		static OptionManager()
		{
			NmRequest.OptionNokiaServer = Get(optNokiaMapsServer);
		}

		/// <summary>
		/// The stored value, else the built-in server for optNokiaMapsServer and "" for the others.
		/// </summary>
		public static string Get(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regKeyName))
			{
				object value = (key == null) ? null : key.GetValue(name);
				if (value != null)
					return value.ToString();
			}
			return name.Equals(optNokiaMapsServer) ? NmRequest.DefaultNokiaServer() : "";
		}

		public static void Set(string name, string value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regKeyName))
				key.SetValue(name, (value == null) ? "" : value);
			if (name.Equals(optNokiaMapsServer))
				NmRequest.OptionNokiaServer = value;
		}

		/// <summary>
		/// The HTTP proxy option ("host:port" or a URL), or null when it is empty.
		/// </summary>
		public static WebProxy GetProxy()
		{
			string proxy = Get(optHttpProxy);
			return String.IsNullOrEmpty(proxy) ? null : new WebProxy(proxy);
		}
	}
}
