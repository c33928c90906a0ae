// Stand-ins for FullSerializer, ArabicSupport and RecordAndReplay: the game only names these namespaces in `using`
// directives, so each holds one placeholder type and nothing else.
namespace FullSerializer
{
	internal static class FullSerializerPlaceholder
	{
	}
}

namespace ArabicSupport
{
	internal static class ArabicSupportPlaceholder
	{
	}
}

namespace RecordAndReplay
{
	internal static class RecordAndReplayPlaceholder
	{
	}
}
