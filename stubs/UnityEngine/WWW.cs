// Stand-in for the Unity engine: WWW, a real fetch of an http(s):// or file:// URL in the background.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static HttpClient s_Client;

		Task<byte[]> m_Task;
		byte[] m_Bytes;
		string m_Error;
		bool m_Done;

		public WWW(string url)
		{
			try
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					m_Bytes = File.ReadAllBytes(new Uri(url).LocalPath);
					m_Done = true;
				}
				else
				{
					if (s_Client == null)
					{
						s_Client = new HttpClient();
						s_Client.Timeout = TimeSpan.FromSeconds(30);
					}
					m_Task = Task.Run(delegate { return Fetch(url); });
				}
			}
			catch (Exception e)
			{
				m_Error = e.Message;
				m_Done = true;
			}
		}

		static byte[] Fetch(string url)
		{
			using (HttpResponseMessage response = s_Client.GetAsync(url).Result)
			{
				if (!response.IsSuccessStatusCode)
				{
					throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
				}
				return response.Content.ReadAsByteArrayAsync().Result;
			}
		}

		public bool isDone
		{
			get
			{
				if (!m_Done && m_Task != null && m_Task.IsCompleted)
				{
					if (m_Task.IsFaulted)
					{
						Exception e = m_Task.Exception.GetBaseException();
						m_Error = e.Message;
					}
					else if (m_Task.IsCanceled)
					{
						m_Error = "Request timeout";
					}
					else
					{
						m_Bytes = m_Task.Result;
					}
					m_Done = true;
				}
				return m_Done;
			}
		}

		// Null when the fetch went well.
		public string error
		{
			get { return isDone ? m_Error : null; }
		}

		public byte[] bytes
		{
			get { return isDone && m_Bytes != null ? m_Bytes : new byte[0]; }
		}

		public void Dispose()
		{
		}
	}
}
