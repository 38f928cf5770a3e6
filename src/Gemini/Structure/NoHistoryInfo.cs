/*
 * Decides whether an absolute URL falls under one rule by comparing a stored string with the whole
 * URI, its host or its local path. The constructor puts the string in the property for the rule's
 * group and sets MatchType. IsMatchPattern parses the URL and picks the comparison from MatchType.
 */
namespace Gemini.Structure
{
	using System;
	using UnityEngine;

	/// <summary>
	/// _webview no history info.[Gemini]
	/// </summary>
	public class NoHistoryInfo
	{
		/// <summary>
		/// The tens digit picks the compared part (1 whole URI, 2 host, 3 path) and the units digit
		/// the test (starts with, equals, ends with). The constructor's range checks depend on each
		/// group's three values being contiguous.
		/// </summary>
		public enum EMatchType {
			urlPrefix = 11,
			urlPerfect = 12,
			urlSuffix = 13,
			domainPrefix = 21,
			domainPerfect = 22,
			domainSuffix = 23,
			pathPrefix = 31,
			pathPerfect = 32,
			pathSuffix = 33,
		}

		public NoHistoryInfo(string uriInfo, EMatchType matchType)
		{
			if( matchType >= EMatchType.urlPrefix && matchType <= EMatchType.urlSuffix ) {
				Url = uriInfo;
				Debug.Log("hoge1" + (int)matchType);
			}
			else if( matchType >= EMatchType.domainPrefix && matchType <= EMatchType.domainSuffix ) {
				Debug.Log("hoge2");
				Domain = uriInfo;
			}
			else if( matchType >= EMatchType.pathPrefix && matchType <= EMatchType.pathSuffix ) {
				Debug.Log("hoge3");
				Path = uriInfo;
			}
			else {
				// MatchType is not assigned on this path and stays at its default of zero, which
				// no branch of IsMatchPattern handles, so this rule never matches.
				Debug.LogError("unsupport no history match type '" + matchType + "'");
				return;
			}

			MatchType = matchType;
		}

		public string Path { get; set; }
		public string Domain { get; set; }
		public string Url { get; set; }
		public EMatchType MatchType { get; set; }
		public bool IsMatchPattern(string absoluteUrl)
		{
			var uri = new Uri(absoluteUrl);
			if( MatchType == EMatchType.urlPrefix ) {
				return uri.AbsoluteUri.StartsWith(Url);
			}
			else if( MatchType == EMatchType.urlPerfect ) {
				return uri.AbsoluteUri.Equals(Url);
			}
			else if( MatchType == EMatchType.urlSuffix ) {
				return uri.AbsoluteUri.EndsWith(Url);
			}
			else if( MatchType == EMatchType.domainPrefix ) {
				return uri.Host.StartsWith(Domain);
			}
			else if( MatchType == EMatchType.domainPerfect ) {
				return uri.Host.Equals(Domain);
			}
			else if( MatchType == EMatchType.domainSuffix ) {
				return uri.Host.EndsWith(Domain);
			}
			else if( MatchType == EMatchType.pathPrefix ) {
				return uri.LocalPath.StartsWith(Path);
			}
			else if( MatchType == EMatchType.pathPerfect ) {
				return uri.LocalPath.Equals(Path);
			}
			else if( MatchType == EMatchType.pathSuffix ) {
				return uri.LocalPath.EndsWith(Path);
			}
			return false;
		}
	}
}
