using UnityEngine;
using Xunit;

/// <summary>
/// Parts no scene uses, the half-tube camera and Vector2Extensions.
/// </summary>
public class PartsTests
{
	static void AssertNear(Vector3 _expected, Vector3 _actual)
	{
		Assert.True(Vector3.Distance(_expected, _actual) < 0.01f, _expected + " != " + _actual);
	}

	[Fact]
	public void HalfTubeCameraFollowsItsCubeInEachMode()
	{
		EngineHost.DestroyAll();
		CubeTubeHalf.GameCube cube = new GameObject("Cube").AddComponent<CubeTubeHalf.GameCube>();
		CubeTubeHalf.GameCamera camera = new GameObject("Camera").AddComponent<CubeTubeHalf.GameCamera>();
		camera.target_ = cube;
		camera.cameraPositionX_ = 2f;
		cube.transform.position = cube.terrainPosition_ = new Vector3(0f, 0f, 5f);
		cube.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		for (int i = 0; i < 30; i++)
		{
			camera.UpdateCamera(Scene.FRAME_TIME);
		}
		// Behind the cube along its own forward axis, raised along its up axis.
		AssertNear(new Vector3(-10f, 2f, 5f), camera.transform.position);
		AssertNear(Vector3.right, camera.transform.forward);

		cube.gameType_ = CubeTubeHalf.GameCube.GameType.TYPE_STOP_MOVE;
		for (int i = 0; i < 30; i++)
		{
			camera.UpdateCamera(Scene.FRAME_TIME);
		}
		// Behind along the terrain's forward axis, its up turned 170 degrees.
		float up = 2f * Mathf.Cos(10f * Mathf.Deg2Rad);
		Assert.Equal(-5f, camera.transform.position.z, 2);
		Assert.Equal(-up, camera.transform.position.y, 2);
		AssertNear(Vector3.forward, camera.transform.forward);

		camera.RestartCamera();
		Assert.Equal(Vector3.zero, camera.transform.position);
		Assert.Equal(Quaternion.identity, camera.transform.rotation);
		EngineHost.DestroyAll();
	}

	[Fact]
	public void ToIntVector2RoundsEachCoordinate()
	{
		Vector2Int vector = new Vector2(1.6f, -2.6f).ToIntVector2();
		Assert.Equal(2, vector.x);
		Assert.Equal(-3, vector.y);
	}
}
