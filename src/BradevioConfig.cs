/*
 * Holds compile-time tuning constants for cube heights, distances, box speed and menu animation.
 * The class has no methods or fields of its own, so other code reads these values directly.
 */
using UnityEngine;

public class BradevioConfig : MonoBehaviour {

	public const float MinCubeHeight = 1f;
	public const float MaxCubeHeight = 2.4f;
	public const float MinDistance = 50f;
	public const float MaxDistance = 50f;
	public const float MaxDistanceDiv = 0.02f;
	public const float TotalDistance = 100f;
	public const float MaxDistanceMultipler = 1f;
	public const float BoxSpeed = 60f;
	public const float MenuMaxCubeHeightMultiplier = 0.3f;
	public const float MenuStartPosition = 0f;
	public const float MenuStartPositionLinear = 2f;
	public const float MenuEnabledPercent = 90f;
	public const float MenuAnimationSpeedMin = 0.8f;
	public const float MenuAnimationSpeedMax = 2.6f;
}
