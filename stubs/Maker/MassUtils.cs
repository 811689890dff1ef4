// Stands in for the maker's MassUtils helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class MassUtils
{
	/// <summary>
	/// True only when it changed the object's state; a null object is left alone.
	/// </summary>
	public static bool SetActive(GameObject _gameObject, bool _active)
	{
		if (_gameObject == null || _gameObject.activeSelf == _active)
		{
			return false;
		}
		_gameObject.SetActive(_active);
		return true;
	}

	/// <summary>
	/// The frame's time step, capped at 0.1 s.
	/// </summary>
	public static float GetFrameTime(float _time)
	{
		return Mathf.Min(_time, 0.1f);
	}

	public static void Log(string _text)
	{
		Debug.Log(_text);
	}

	public static object GetObjectFromDictionary(Dictionary<string, object> _dictionary, string _key)
	{
		object value;
		if (_dictionary != null && _dictionary.TryGetValue(_key, out value))
		{
			return value;
		}
		return null;
	}

	public static string GetStringValueFromDictionary(Dictionary<string, object> _dictionary, string _key)
	{
		return GetObjectFromDictionary(_dictionary, _key) as string ?? string.Empty;
	}

	/// <summary>
	/// 0 when absent; MiniJSON numbers come as long or double.
	/// </summary>
	public static int GetIntValueFromDictionary(Dictionary<string, object> _dictionary, string _key)
	{
		object value = GetObjectFromDictionary(_dictionary, _key);
		return value == null ? 0 : Convert.ToInt32(value);
	}

	/// <summary>
	/// Waits for the request, then calls back with its text and error.
	/// </summary>
	public static IEnumerator WaitForRequest(WWW _www, Action<FBResult, string> _callback, string _connectionId)
	{
		yield return _www;
		_callback(new FBResult(_www.text, _www.error), _connectionId);
	}

	public static string CreateString(int _value)
	{
		return _value.ToString();
	}
}
