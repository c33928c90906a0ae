// Stand-in for UnityEngine's WWW and WWWForm (Unity is not here): hands the request on to .NET's HttpClient, a GET for a
// URL and a POST of the form's fields and files as multipart form data. The request runs in the background; the game
// polls isDone or yields the WWW (keepWaiting). An answer with an error status, or a host that cannot be reached, ends
// with that error; Dispose aborts a request still running.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly MultipartFormDataContent content = new MultipartFormDataContent();

		public void AddField(string fieldName, string value) { content.Add(new StringContent(value), fieldName); }

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			ByteArrayContent file = new ByteArrayContent(contents);
			file.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
			content.Add(file, fieldName, fileName);
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly CancellationTokenSource abort = new CancellationTokenSource();
		volatile bool done;
		float sent;
		string fault;
		byte[] data = new byte[0];

		public WWW(string url) { Task.Run(() => Send(HttpMethod.Get, url, null)); }
		public WWW(string url, WWWForm form) { Task.Run(() => Send(HttpMethod.Post, url, form.content)); }

		async Task Send(HttpMethod method, string url, HttpContent content)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(method, url) { Content = content };
				using (HttpResponseMessage response = await client.SendAsync(request, abort.Token))
				{
					sent = 1f;
					data = await response.Content.ReadAsByteArrayAsync(abort.Token);
					if (!response.IsSuccessStatusCode)
						fault = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				fault = e.Message;
			}
			done = true;
		}

		public bool isDone { get { return done; } }
		public float uploadProgress { get { return sent; } }
		public string error { get { return done ? fault : null; } }
		public string text { get { return done ? System.Text.Encoding.UTF8.GetString(data) : ""; } }
		public byte[] bytes { get { return done ? data : new byte[0]; } }
		public override bool keepWaiting { get { return !done; } }

		public void Dispose() { abort.Cancel(); }
	}
}
