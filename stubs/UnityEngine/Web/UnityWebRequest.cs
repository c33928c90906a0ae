// Stand-in for the UnityEngine.Networking namespace (Unity is not here): the game only names the namespace in a
// using directive and calls none of it, so this holds one placeholder type; there is no network.
using System;

namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
	}
}
