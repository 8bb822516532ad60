// Stand-in for the SeasideResearch.LibCurlNet library, which no registry here serves: only the
// members that the program calls. Perform makes the HTTP GET through System.Net.
using System;
using System.Collections;
using System.IO;
using System.Net;

namespace SeasideResearch.LibCurlNet
{
	public enum CURLinitFlag { CURL_GLOBAL_ALL }

	public enum CURLoption { CURLOPT_URL, CURLOPT_USERPWD, CURLOPT_USERAGENT, CURLOPT_HTTPAUTH, CURLOPT_WRITEFUNCTION, CURLOPT_FAILONERROR }

	public enum CURLhttpAuth { CURLAUTH_ANY }

	public enum CURLcode { CURLE_OK, CURLE_COULDNT_CONNECT, CURLE_HTTP_RETURNED_ERROR }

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

		// GET the URL; every chunk of the reply body goes to the write function, that of an error reply
		// too unless CURLOPT_FAILONERROR is set
		public CURLcode Perform()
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
					return CURLcode.CURLE_COULDNT_CONNECT;
				response = e.Response;
				if(Equals(options[CURLoption.CURLOPT_FAILONERROR], true))
				{
					response.Close();
					return CURLcode.CURLE_HTTP_RETURNED_ERROR;
				}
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
			return CURLcode.CURLE_OK;
		}

		public void Cleanup()
		{
			options.Clear();
		}
	}
}
