using UnityEngine;

namespace CubeTube
{
	/// <summary>
	/// Picks the terrain config of the optimize level (saved, 0 by default) for the race's terrain.
	/// </summary>
	public class GameOptimization : MonoBehaviour
	{
		private const string OPTIMIZE_LEVEL_KEY = "OptimizeLevel";

		private static GameOptimization instance_;

		public GameTerrainConfig[] gameTerrainConfigs_;		// One per level.

		void Awake()
		{
			instance_ = this;
		}

		//*******************************************************************************************
		// Give the race's terrain the config of the current level, initialized.
		public static void Initialization()
		{
			GameTerrainConfig gameTerrainConfig = instance_.gameTerrainConfigs_[PlayerPrefs.GetInt(OPTIMIZE_LEVEL_KEY, 0)];
			gameTerrainConfig.Initialize();
			MenuFlow.Instance.gameRace_.gameTerrain_.gameTerrainConfig_ = gameTerrainConfig;
		}

		//*******************************************************************************************
		// Save the level and apply it at once.
		public static void ForceOptimizeLevel(int _level)
		{
			PlayerPrefs.SetInt(OPTIMIZE_LEVEL_KEY, _level);
			Initialization();
		}
	}
}
