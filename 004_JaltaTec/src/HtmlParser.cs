/*
 * Declares an empty HtmlParser class with no fields or methods.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using File = UnityEngine.Windows.File;
using IEnumerator = System.Collections.IEnumerator;

#pragma warning disable 618

public class HtmlParser
{
}
