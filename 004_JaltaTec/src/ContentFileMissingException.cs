/*
 * Exception reporting which content id lacks a file and the component type that file was for.
 */
using System;

public class ContentFileMissingException : Exception
{
    public ContentFileMissingException(string contentId, string missingComponentType)
    {
        ContentId = contentId;
        MissingComponentType = missingComponentType;
    }

    public string ContentId { get; }
    public string MissingComponentType { get; }
}
