// Stand-in for Meta's Voice SDK (Meta.Voice.Audio, Meta.WitAi.Json) (voice service; see README): only what the files name.
using System;

namespace Meta.Voice.Audio
{
    // GlobalInitializer imports this namespace and uses none of its types; the marker makes the namespace exist.
    internal static class NamespaceMarker
    {
    }
}

namespace Meta.WitAi.Json
{
    public class JSONParseException : Exception
    {
    }
}
