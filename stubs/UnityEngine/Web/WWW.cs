// Stand-in for UnityEngine's WWW and WWWForm (Unity is not here): there is no network, so every request is finished
// at once and ends with an error, as when offline; nothing is sent and the form keeps nothing.
using System;

namespace UnityEngine
{
	public class WWWForm
	{
		public void AddField(string fieldName, string value) { }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { }
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		public WWW(string url) { }
		public WWW(string url, WWWForm form) { }

		public bool isDone { get { return true; } }
		public float uploadProgress { get { return 0f; } }
		public string error { get { return "offline: no network here"; } }
		public string text { get { return ""; } }
		public byte[] bytes { get { return new byte[0]; } }
		public override bool keepWaiting { get { return false; } }

		public void Dispose() { }
	}
}
