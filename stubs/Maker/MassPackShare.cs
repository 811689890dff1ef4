// Stands in for the maker's MassPackShare (screenshot and the share sheet).
using System.IO;
using UnityEngine;

public static class MassPackShare
{
	static bool screenshotTaken_;

	public static void SaveScreenshotToRam(Camera _camera)
	{
		screenshotTaken_ = true;
	}

	public static bool IsScreenshotTaken()
	{
		return screenshotTaken_;
	}

	public static void ResetScreenshot()
	{
		screenshotTaken_ = false;
	}

	/// <summary>
	/// Writes a blank placeholder image for the screenshot in RAM.
	/// </summary>
	public static void AddHudToScreenshotAndSaveToDisc(Camera _camera, string _fileName)
	{
		if (screenshotTaken_)
		{
			File.WriteAllBytes(Path.Combine(Application.persistentDataPath, _fileName), new byte[0]);
		}
	}

	/// <summary>
	/// Logs the share text; true when the image file exists.
	/// </summary>
	public static bool ShareImage(string _text, string _fileName)
	{
		Debug.Log("Share: " + _text);
		return File.Exists(Path.Combine(Application.persistentDataPath, _fileName));
	}
}
