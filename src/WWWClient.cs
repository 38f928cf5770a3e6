/*
 * Builds Unity WWW requests that carry the login session as a PHPSESSID cookie, plus a user agent
 * that is built once per run. CreateContainer puts a request factory on a new RequestContainer
 * GameObject kept across scene loads, with a 30 second timeout and a retry flag. WWWconnnect
 * instead returns a UniRx observable that sends only the cookie header. getSession fetches a
 * session cookie separately, over a raw HTTP/1.0 socket.
 */
using UnityEngine;
using System.Net; 
using System.IO; 
using System.Net.Sockets;
using System.Text;
using System;
using System.Collections.Generic;
using UniRx;
using Gemini;

public class WWWClient
{
	private static string createdUserAgent;

	private string host;
	private string path;
	private string account;
	public string session;
	
	public WWWClient(string host , string path , string account)
	{
	}

	public WWWClient()
	{
	}
		
	private WWW getWWW(string url)
	{
		return getWWW(url, null);
	}

	private WWW getWWW(string url, WWWForm wwwform)
	{
		// Null data makes the WWW a GET; form data turns it into a POST.
		byte[] data = null;
		if (wwwform != null)
		{
			data = wwwform.data;
		}
		return new WWW(url, data, getHeaders());
	}

	private static readonly float DEFAULT_TIMEOUT_SEC = 30.0f;

	public RequestContainer CreateContainer(string url, WWWForm wwwform, bool isRetry = true)
	{
		GameObject obj_req = new GameObject("request object - "+url);
		// Kept across scene changes, so a request started in one scene is not destroyed by
		// LoadLevel.
		GameObject.DontDestroyOnLoad(obj_req);

		RequestContainer req_cont = obj_req.AddComponent<RequestContainer>();
		req_cont.IsRetry = isRetry;
		// Stores a factory rather than a WWW, so each call builds a fresh request and reads the
		// session id current at that moment.
		req_cont.WWWCreateFunc = () => getWWW(url, wwwform);
		req_cont.TimeoutSec = DEFAULT_TIMEOUT_SEC;

		return req_cont;
	}

	public RequestContainer CreateContainer(string url, bool isRetry = true)
	{
		return CreateContainer(url, null, isRetry);
	}

	public IObservable<WWW> WWWconnnect(string url)
	{
		return UniRx.ObservableWWW.GetWWW(url, getHeaderDictionary());
	}

	private Dictionary<string, string> getHeaders()
	{
		// Starts from a new WWWForm's default headers, then adds the cookie and the user agent.
		WWWForm wf = new WWWForm();
		Dictionary<string, string> headers = wf.headers;
		var session_id = Aries.Login.LoginManager.Instance().GetSessionId();
		headers["Cookie"] = "PHPSESSID=" + session_id;
		headers["User-Agent"] = WWWClient.GetUserAgent();

		return headers;
	}
	
	private Dictionary<string, string> getHeaderDictionary()
	{
		var headerDictionary = new Dictionary<string, string>();
		var session_id = Aries.Login.LoginManager.Instance().GetSessionId();
		headerDictionary.Add("Cookie", "PHPSESSID=" + session_id);
		return headerDictionary;
	}
	
	// アカウントを指定してサーバサイドのSessionIDを発行してもらう
	private string getSession(string host , string path , string account)
	{
		int port = 80;
		string session = string.Empty;
	
		TcpClient tcpClient = new TcpClient(host , port);
		NetworkStream ns = tcpClient.GetStream();
		Encoding encode = Encoding.ASCII;
		
		StreamWriter sw = new StreamWriter(ns , encode);
		sw.WriteLine(string.Format("GET {0}?account={1} HTTP/1.0" , path , account));
		sw.WriteLine(string.Format("Host: {0}" , host));
		sw.WriteLine();
		sw.Flush();
	
		StreamReader sr = new StreamReader(ns , encode);
		// Reads until the server closes the connection; if several Set-Cookie lines arrive, the
		// last one wins.
		while(!sr.EndOfStream)
		{
			string line = sr.ReadLine();
			if(line.IndexOf("Set-Cookie") == 0)
			{
				int index_begin = line.IndexOf(" ") + 1;
				int index_end = line.IndexOf(";");
				// For "Set-Cookie: PHPSESSID=abc; path=/", the slice runs from after the first
				// space to the first semicolon, giving "PHPSESSID=abc".
				session = line.Substring(index_begin , index_end - index_begin);
			}
		}
		sr.Close();
		tcpClient.Close();
		ns.Close();
		return session;
		
	}

	public static string GetUserAgent()
	{
		// Built once and then returned from the static cache for the rest of the run.
		if(createdUserAgent != null)
		{
			return createdUserAgent;
		}

		var appName = "Mozilla/0.0 UnityRequest";
		var packageName = Aries.NativeInterfaces.NativeUtilitiesPluginInterface.GetApplicationPackageName();
		var versionName = Aries.NativeInterfaces.NativeUtilitiesPluginInterface.GetVersionName();
		var osName = SystemInfo.operatingSystem;
		var deviceName = SystemInfo.deviceModel;
		osName = osName.Replace("Android OS", "Android");
		
		// For example "Mozilla/0.0 UnityRequest <package> <version> (<device> Android ...)", after
		// "Android OS" has been shortened to "Android".
		createdUserAgent = appName + " " + packageName
							+ " " + versionName + " (" + deviceName + " " + osName + ")";
		return createdUserAgent;
	}
}
