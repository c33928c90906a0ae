// Stand-in for the Beebyte Obfuscator attributes: markers only (nothing is obfuscated here).
using System;

namespace Beebyte.Obfuscator
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class SkipAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class SkipRenameAttribute : Attribute
	{
	}
}
