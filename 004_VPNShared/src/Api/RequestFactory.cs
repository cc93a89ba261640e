using System;
using System.IO;
using System.Net;
using System.Net.Configuration;
using System.Reflection;
using Utilizr;
using Utilizr.Logging;

namespace VPNShared
{
	public static class RequestFactory
	{
		const int DEFAULT_TIMEOUT = 20000;
		const int DEFAULT_READWRITE_TIMEOUT = 10000;
		static bool _allowUnsafeHeadersSet = false;

		public static HttpWebRequest CreateStandardGetRequest(String url)
		{
			setAllowUnsafeHeaders();
			HttpWebRequest request = null;
			Uri uri;
			try
			{
				uri = new Uri(url);
			}
			catch(Exception ex)
			{
				Log.Exception(ex, "Failed to create Uri object from provided url argument");
				throw;
			}
			configureServicePoint(uri);

			request = (HttpWebRequest)WebRequest.Create(uri);
			request.Proxy = null;
			request.Method = "GET";
			request.Timeout = DEFAULT_TIMEOUT;
			request.ReadWriteTimeout = DEFAULT_READWRITE_TIMEOUT;
			request.AllowWriteStreamBuffering = false;
			request.KeepAlive = true;

			return request;
		}
		public static HttpWebRequest CreateStandardPostRequest(String url, long contentLength, string httpMethod)
		{
			setAllowUnsafeHeaders();
			HttpWebRequest request = null;
			Uri uri;
			try
			{
				uri = new Uri(url);
			}
			catch(Exception ex)
			{
				Log.Exception(ex, "Failed to create Uri object from provided url argument");
				throw;
			}
			configureServicePoint(uri);

			request = (HttpWebRequest)WebRequest.Create(uri);
			request.Proxy = null;
			request.Method = httpMethod;
			request.ContentType = "text/json";
			if(contentLength > 0)
				request.ContentLength = contentLength;
			request.SendChunked = contentLength == 0;
			request.Timeout = DEFAULT_TIMEOUT;
			request.ReadWriteTimeout = DEFAULT_READWRITE_TIMEOUT;
			request.AllowWriteStreamBuffering = false;
			request.KeepAlive = true;

			return request;
		}

		static void setAllowUnsafeHeaders()
		{
			if(_allowUnsafeHeadersSet) return;

			Assembly a = Assembly.GetAssembly(typeof(SettingsSection));
			if(a != null)
			{
				Type t = a.GetType("System.Net.Configuration.SettingsSectionInternal");
				if(t != null)
				{
					object section = t.InvokeMember("Section", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetProperty, null, null, new object[] { });
					if(section != null)
					{
						FieldInfo fi = t.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
						if(fi != null)
						{
							fi.SetValue(section, true);
						}
					}
				}
			}

			_allowUnsafeHeadersSet = true;
		}

		static void configureServicePoint(Uri uri)
		{
			ServicePointManager.Expect100Continue = false;
			ServicePoint sp = ServicePointManager.FindServicePoint(uri);
			sp.ConnectionLimit = 1000; //don't limit connections			
		}
	}
}
