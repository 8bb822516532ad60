// Stand-in for the SeasideResearch.LibCurlNet library, which no registry here serves: only the
// members that the program calls. Perform makes the HTTP GET through System.Net.
using System;
using System.Collections;
using System.IO;
using System.Net;

namespace SeasideResearch.LibCurlNet
{
	public enum CURLinitFlag { CURL_GLOBAL_ALL }

	public enum CURLoption { CURLOPT_URL, CURLOPT_USERPWD, CURLOPT_USERAGENT, CURLOPT_HTTPAUTH, CURLOPT_WRITEFUNCTION }

	public enum CURLhttpAuth { CURLAUTH_ANY }

	public class Curl
	{
		public static void GlobalInit(int flags)
		{
		}

		public static void GlobalCleanup()
		{
		}
	}

	public class Easy
	{
		public delegate int WriteFunction(byte[] buf, int size, int nmemb, object extraData);

		private Hashtable options = new Hashtable();

		public void SetOpt(CURLoption option, object value)
		{
			options[option] = value;
		}

		// GET the URL; every chunk of the reply body, error replies included, goes to the write function
		public void Perform()
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create((string)options[CURLoption.CURLOPT_URL]);
			request.UserAgent = (string)options[CURLoption.CURLOPT_USERAGENT];
			string userPwd = (string)options[CURLoption.CURLOPT_USERPWD];
			if(userPwd != null)
			{
				// CURLAUTH_ANY: the credentials answer whatever challenge the server sends
				int colon = userPwd.IndexOf(':');
				request.Credentials = new NetworkCredential(userPwd.Substring(0, colon), userPwd.Substring(colon + 1));
			}
			WebResponse response;
			try
			{
				response = request.GetResponse();
			}
			catch(WebException e)
			{
				if(e.Response == null)
					throw;
				response = e.Response;
			}
			WriteFunction write = (WriteFunction)options[CURLoption.CURLOPT_WRITEFUNCTION];
			using(Stream stream = response.GetResponseStream())
			{
				byte[] buffer = new byte[16384];
				int n;
				while((n = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					byte[] chunk = new byte[n];
					Array.Copy(buffer, chunk, n);
					write(chunk, 1, n, null);
				}
			}
			response.Close();
		}

		public void Cleanup()
		{
			options.Clear();
		}
	}
}
