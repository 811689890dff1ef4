/*
 * Holds a death or unlock effect's particles, animation time and renderers, and puts one skin
 * material on every renderer in renderers_. Hit and fall use the cube's defaultSkinId_ directly as
 * an index into skins. Unlock first maps the menu skin's id to an index with GetSkinNumber.
 */
using UnityEngine;

namespace CubeTube
{
	/// <summary>
	/// On the death and unlock prefabs: a particle burst whose renderers take a skin's material.
	/// </summary>
	public class GameCubeDeath : MonoBehaviour
	{
		public ParticleSystem particleSystem_;
		public float deathAnimationTime_;
		/// <summary>
		/// Empty by default, so SetMaterial does nothing until renderers are assigned.
		/// </summary>
		public MeshRenderer[] renderers_ = new MeshRenderer[0];

		public void SetDeathHitMaterialsFromConfig(GameCube _gameCube, GameCubeSkinConfig _gameCubeSkinConfig)
		{
			SetMaterial(_gameCubeSkinConfig.skins[_gameCube.defaultSkinId_].material_);
		}

		public void SetDeathFallMaterialsFromConfig(GameCube _gameCube, GameCubeSkinConfig _gameCubeSkinConfig)
		{
			SetMaterial(_gameCubeSkinConfig.skins[_gameCube.defaultSkinId_].material_);
		}

		public void SetUnknownUnlockMaterialsFromConfig(MainMenu.MenuCubeSkin _menuCubeSkin, GameCubeSkinConfig _gameCubeSkinConfig)
		{
			SetMaterial(_gameCubeSkinConfig.skins[_gameCubeSkinConfig.GetSkinNumber(_menuCubeSkin.skinId_)].material_);
		}

		void SetMaterial(Material _material)
		{
			for (int i = 0; i < renderers_.Length; ++i)
			{
				renderers_[i].material = _material;
			}
		}
	}
}
