/*
 * Builds HttpWebRequest objects for AbstractRequest with fixed settings: no proxy, keep-alive,
 * fixed timeouts and unbuffered writes. Both builders parse the URL, logging and rethrowing a
 * parse failure, and adjust process-wide ServicePointManager state before creating the request.
 */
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
		/// <summary>
		/// In milliseconds: 20 seconds for Timeout and 10 seconds for ReadWriteTimeout.
		/// </summary>
		const int DEFAULT_TIMEOUT = 20000;
		const int DEFAULT_READWRITE_TIMEOUT = 10000;
		/// <summary>
		/// Set after the first setAllowUnsafeHeaders pass so later calls skip the reflection.
		/// </summary>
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
			// A null Proxy sends the request directly, ignoring any system proxy setting.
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
			// With write buffering off the length must be known before writing: a 17-byte body
			// sets Content-Length 17, while a zero length switches to chunked transfer instead.
			if(contentLength > 0)
				request.ContentLength = contentLength;
			request.SendChunked = contentLength == 0;
			request.Timeout = DEFAULT_TIMEOUT;
			request.ReadWriteTimeout = DEFAULT_READWRITE_TIMEOUT;
			request.AllowWriteStreamBuffering = false;
			request.KeepAlive = true;

			return request;
		}

		/// <summary>
		/// Uses reflection to set the framework's internal useUnsafeHeaderParsing field, which
		/// governs how strictly response headers are parsed; a lookup that returns null ends the
		/// attempt quietly, and the flag is set either way.
		/// </summary>
		static void setAllowUnsafeHeaders()
		{
			if(_allowUnsafeHeadersSet) return;

			Assembly netAssembly = Assembly.GetAssembly(typeof(SettingsSection));
			if(netAssembly != null)
			{
				Type settingsType = netAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
				if(settingsType != null)
				{
					object section = settingsType.InvokeMember("Section", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetProperty, null, null, new object[] { });
					if(section != null)
					{
						FieldInfo useUnsafeHeaderParsing = settingsType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
						if(useUnsafeHeaderParsing != null)
						{
							useUnsafeHeaderParsing.SetValue(section, true);
						}
					}
				}
			}

			_allowUnsafeHeadersSet = true;
		}

		static void configureServicePoint(Uri uri)
		{
			// Process-wide setting: PUT and POST bodies are sent without first waiting for a
			// 100-Continue reply.
			ServicePointManager.Expect100Continue = false;
			ServicePoint servicePoint = ServicePointManager.FindServicePoint(uri);
			// The service point is shared per host, so this raises the limit for every request to
			// the URI's host.
			servicePoint.ConnectionLimit = 1000; //don't limit connections			
		}
	}
}
