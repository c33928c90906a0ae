// Stand-in for the community SingleUnityLayer snippet (a serialisable single-layer picker for the inspector): only the
// type is used by the game, as a field.
using System;

[Serializable]
public struct SingleUnityLayer
{
}
