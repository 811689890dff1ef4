// Stands in for the maker's MassWebView (a preloaded ad page shown full screen).
using System;
using UnityEngine;

public static class MassWebView
{
	static string url_;

	public static void PreloadWebView(string _url, WWWForm _form, Action _success, Action _failure)
	{
		url_ = _url;
		_success();
	}

	/// <summary>
	/// False while nothing is preloaded; else shows the page once, which closes on the next frame.
	/// </summary>
	public static bool ShowWebView(Action _start, Action _end)
	{
		if (url_ == null)
		{
			return false;
		}
		_start();
		Debug.Log("WebView: " + url_);
		url_ = null;
		MassPack.NextFrame(_end);
		return true;
	}
}
