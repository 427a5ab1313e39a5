/*
 * Exception naming a content id and the component type whose cached copy no longer matches the
 * expected timestamp.
 */
using System;

public class ContentOutdatedException : Exception
{
    public ContentOutdatedException(string contentId, string outdateComponentType)
    {
        ContentId = contentId;
        OutdateComponentType = outdateComponentType;
    }

    public string ContentId { get; }
    public string OutdateComponentType { get; }
}
