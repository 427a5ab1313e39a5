// Stand-in for JsonFx: the project only imports JsonFx.Json, so it holds no members.
namespace JsonFx.Json
{
    public static class JsonFxStandIn
    {
    }
}
