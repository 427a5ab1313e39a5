/*
 * Turns a Uri's query string into a dictionary that maps each parameter name to its value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class UriExtensions
{
	/// <summary>
	/// Разбор uri со строкой параметров(Query) в коллекции
	/// по имени и значениям параметров
	/// </summary>
	/// <param name="uri"></param>
	/// <returns></returns>
	public static Dictionary<string, string> ParseQueryString(this Uri uri)
	{
		if (uri == null)
		{
			throw new ArgumentNullException("uri");
		}

		// Splits on & and ;, then on =; extra = pieces are rejoined, a missing value becomes
		// empty, and repeated keys are comma-joined. E.g. ?a=1&a=2;b=x=y&c gives a "1,2", b "x=y",
		// c "". No unescaping.
		return uri.Query.Length == 0 ? new Dictionary<string, string>() :
		(from parameter in uri.Query.TrimStart(new[] { '?' }).Split(new[] { '&', ';' },
			StringSplitOptions.RemoveEmptyEntries)
		 select parameter.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries)
		 into parts
		 group (parts.Length > 2 ? string.Join("=", parts, 1, parts.Length - 1) : parts.Length > 1 ? parts[1] : "")
		 by parts[0] into grouping
		 select grouping).ToDictionary(grouping => grouping.Key,
			grouping => string.Join(",", grouping));
	}
}
