using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a clean engine, its own saved data and the start's scene.
/// </summary>
public abstract class SceneTest : IDisposable
{
	protected Scene scene_;
	readonly string dataPath_ = Path.Combine(Path.GetTempPath(), "cubetube-tests", Guid.NewGuid().ToString("N"));

	protected SceneTest()
	{
		EngineHost.DestroyAll();
		EngineHost.PersistentDataPath = dataPath_;
		MassPack.internetConnection_ = true;
		UnityEngine.Random.InitState(1);
	}

	/// <summary>
	/// Builds the scene; _setUp runs before it is activated (saved data, developer mode).
	/// </summary>
	protected Scene Start(Action<Scene> _setUp = null)
	{
		scene_ = Scene.Build(_setUp);
		return scene_;
	}

	/// <summary>
	/// Destroys the scene and starts the game again on the same saved data; _setUp as in Start.
	/// </summary>
	protected Scene Restart(Action<Scene> _setUp = null)
	{
		EngineHost.DestroyAll();
		return Start(_setUp);
	}

	protected static bool Logged(string _text)
	{
		return EngineHost.Log.Exists(_line => _line.Contains(_text));
	}

	public void Dispose()
	{
		Assert.Empty(EngineHost.Exceptions);
		EngineHost.DestroyAll();
		Directory.Delete(dataPath_, true);
	}
}
