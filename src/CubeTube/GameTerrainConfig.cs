using System.Collections.Generic;
using UnityEngine;

namespace CubeTube
{
	/// <summary>
	/// The tube's patterns and prefabs. A pattern type is a run of rings, one line each: a 16-char
	/// string, one char per slot ('.' hole, '#' rock, 'X' enemy, 'c' rock with a coin).
	/// </summary>
	public class GameTerrainConfig : MonoBehaviour
	{
		public enum CollectableType
		{
			ALL,
			FIRST,
			FIRST_RING,
		}

		[System.Serializable]
		public class TerrainType
		{
			public string[] lines_;
			public bool hasCollectables_;
		}

		public CollectableType collectableType_;
		public TerrainType[] terrainTypes_;

		public GameObject rockPrefab_;						// Each tile prefab carries a GameTerrainElement
		public GameObject holePrefab_;						// with its elementType_ and its own id_.
		public GameObject enemyPrefab_;
		public GameObject collectablePrefab_;				// Carries a GameCollectable.

		public int firstCollectableDistance_ = 20;			// In rings.
		public int nextCollectableDistance_ = 30;

		private List<int> typesWithCollectables_ = new List<int>();
		private List<int> typesWithoutCollectables_ = new List<int>();

		//*******************************************************************************************
		// Sort the types by whether they have coins.
		public void Initialize()
		{
			typesWithCollectables_.Clear();
			typesWithoutCollectables_.Clear();
			for (int i = 0; i < terrainTypes_.Length; i++)
			{
				(terrainTypes_[i].hasCollectables_ ? typesWithCollectables_ : typesWithoutCollectables_).Add(i);
			}
		}

		public int GetNextCollectableTerrainDistance(bool _first)
		{
			return _first ? firstCollectableDistance_ : nextCollectableDistance_;
		}

		//*******************************************************************************************
		// A random type with coins when they are due, one without otherwise, when both kinds exist.
		public int GetRandomType(int _terrainNumber, bool _collectableDue)
		{
			List<int> types = _collectableDue ? typesWithCollectables_ : typesWithoutCollectables_;
			if (types.Count == 0)
			{
				types = _collectableDue ? typesWithoutCollectables_ : typesWithCollectables_;
			}
			return types[UnityEngine.Random.Range(0, types.Count)];
		}

		public int GetTypeLength(int _type)
		{
			return terrainTypes_[_type].lines_.Length;
		}

		//*******************************************************************************************
		// The tile prefab for a slot; type -1, the opening stretch, is solid rock.
		public GameObject GetPrefab(int _terrainNumber, int _type, int _line, int _slot)
		{
			if (_type < 0)
			{
				return rockPrefab_;
			}
			switch (terrainTypes_[_type].lines_[_line][_slot])
			{
				case '.':
					return holePrefab_;
				case 'X':
					return enemyPrefab_;
				default:
					return rockPrefab_;
			}
		}

		//*******************************************************************************************
		// The coin prefab where the pattern has 'c', else null.
		public GameObject GetCollectablePrefab(int _terrainNumber, int _type, int _line, int _slot)
		{
			if (_type < 0 || terrainTypes_[_type].lines_[_line][_slot] != 'c')
			{
				return null;
			}
			return collectablePrefab_;
		}
	}
}
