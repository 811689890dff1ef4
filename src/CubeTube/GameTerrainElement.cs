using UnityEngine;

namespace CubeTube
{
	/// <summary>
	/// One tile of a tube ring: a flat quad over its slot's angle between the two ring ends. The
	/// stored place (position_, rotation_) is what collisions use; the transform may leave it in the
	/// menu. rotation_ has right across the slot, forward along the tube and up toward the axis.
	/// </summary>
	public class GameTerrainElement : MonoBehaviour
	{
		private const float GROW_TIME = 0.3f;

		public enum ElementType
		{
			UNKNOWN,
			EMPTY,
			ROCK,
			ENEMY,
		}

		public enum AnimationType
		{
			NONE,
			MENU,
			MENUSTART,
		}

		public ElementType elementType_;
		public int id_;										// Prefab id, copied to its instances.

		[HideInInspector]
		public bool isUpdating_;							// True while growing in.

		private Vector3 position_;
		private Quaternion rotation_ = Quaternion.identity;
		private float halfWidth_;
		private float halfLength_;
		private float axisDistance_;						// From position_ to the tube axis along up.
		private float animationTimer_;

		//*******************************************************************************************
		// Place the tile over slot _slot of _slots (centre 2 * PI * _slot / _slots from the ring's
		// right toward its up, as GameCollectable places coins). _animation -1 places it at once, 0
		// grows it in.
		public void SetTerrainPosition(Vector3 _cameraPosition, int _slot, int _slots, Vector3 _positionStart, Vector3 _positionEnd, Quaternion _rotationStart, Quaternion _rotationEnd, float _radiusStart, float _radiusEnd, int _animation)
		{
			// The ring's axis runs from _positionStart to _positionEnd along _rotationEnd's forward, so
			// the tile is placed in that frame; its surface is the chord of the slot.
			float angle = 2 * Mathf.PI * _slot / _slots;
			float radius = (_radiusStart + _radiusEnd) * 0.5f;
			halfWidth_ = radius * Mathf.Sin(Mathf.PI / _slots);
			halfLength_ = (_positionEnd - _positionStart).magnitude * 0.5f;
			axisDistance_ = radius * Mathf.Cos(Mathf.PI / _slots);
			// Rolled a quarter turn past the slot angle, so right runs across the slot and up points
			// at the axis.
			rotation_ = _rotationEnd * Quaternion.Euler(0f, 0f, angle * 180f / Mathf.PI + 90f);
			position_ = (_positionStart + _positionEnd) * 0.5f - rotation_ * (axisDistance_ * Vector3.up);

			transform.position = position_;
			transform.rotation = rotation_;
			animationTimer_ = 0f;
			isUpdating_ = _animation == 0;
			transform.localScale = isUpdating_ ? Vector3.zero : Vector3.one;
		}

		//*******************************************************************************************
		// Grow in: scale 0 to 1 over GROW_TIME.
		public void UpdateNow(float _time)
		{
			if (!isUpdating_)
			{
				return;
			}
			animationTimer_ += _time;
			float progress = Mathf.Clamp01(animationTimer_ / GROW_TIME);
			transform.localScale = Vector3.one * progress;
			isUpdating_ = progress < 1f;
		}

		//*******************************************************************************************
		// Ends any animation. MENU leaves the tile where its transform is; NONE and MENUSTART put it
		// back in its place.
		public void SetAnimationType(AnimationType _animationType)
		{
			isUpdating_ = false;
			transform.localScale = Vector3.one;
			if (_animationType != AnimationType.MENU)
			{
				transform.position = position_;
				transform.rotation = rotation_;
			}
		}

		//*******************************************************************************************
		// Distance from the tile's centre.
		public float GetDistanceFromPosition(Vector3 _position)
		{
			return Vector3.Distance(_position, position_);
		}

		//*******************************************************************************************
		// True when _centre lies over the tile (inside its slot's wedge, between the ring ends) and
		// within _radius of its surface.
		public bool ColideWithSphere(Vector3 _centre, Vector3 _up, float _radius)
		{
			Vector3 local = Quaternion.Inverse(rotation_) * (_centre - position_);
			return Mathf.Abs(local.z) <= halfLength_ &&
				Mathf.Abs(local.x) * axisDistance_ <= halfWidth_ * (axisDistance_ - local.y) &&
				Mathf.Abs(local.y) <= _radius;
		}
	}
}
