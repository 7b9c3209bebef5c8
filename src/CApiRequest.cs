using UnityEngine;
using System.Collections;

public delegate void OnApiSuccessCallback(Hashtable response);

/// <summary>
/// One call of the API server: its uri under API_SERVER_URL, its form (null for a GET) and what
/// runs on its decoded answer.
/// </summary>
public class CApiRequest
{
	#region Members

	public string uri;
	public WWWForm form;
	public OnApiSuccessCallback callback;

	#endregion

	public CApiRequest(string uri, WWWForm form, OnApiSuccessCallback callback)
	{
		this.uri = uri;
		this.form = form;
		this.callback = callback;
	}
}
