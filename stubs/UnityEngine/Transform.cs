// Stand-in for the Unity engine: Transform hierarchy, RectTransform and Rect.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform parent_;
		internal List<Transform> children_ = new List<Transform>();
		internal Vector3 localPosition_ = Vector3.zero;
		internal Quaternion localRotation_ = Quaternion.identity;
		internal Vector3 localScale_ = Vector3.one;

		public Vector3 localPosition { get { return localPosition_; } set { localPosition_ = value; } }
		public Quaternion localRotation { get { return localRotation_; } set { localRotation_ = value; } }
		public Vector3 localScale { get { return localScale_; } set { localScale_ = value; } }

		public Vector3 lossyScale
		{
			get { return parent_ == null ? localScale_ : Vector3.Scale(parent_.lossyScale, localScale_); }
		}

		public Vector3 position
		{
			get { return parent_ == null ? localPosition_ : parent_.TransformPoint(localPosition_); }
			set { localPosition_ = parent_ == null ? value : parent_.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parent_ == null ? localRotation_ : parent_.rotation * localRotation_; }
			set { localRotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Transform parent
		{
			get { return parent_; }
			set { SetParent(value); }
		}

		public Vector3 TransformPoint(Vector3 _point)
		{
			return position + rotation * Vector3.Scale(lossyScale, _point);
		}

		public Vector3 InverseTransformPoint(Vector3 _point)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (_point - position);
			Vector3 scale = lossyScale;
			return new Vector3(scale.x == 0f ? 0f : local.x / scale.x, scale.y == 0f ? 0f : local.y / scale.y, scale.z == 0f ? 0f : local.z / scale.z);
		}

		public void SetParent(Transform _parent)
		{
			SetParent(_parent, true);
		}

		/// <summary>
		/// World position and rotation are kept but local scale is left unchanged, unlike Unity,
		/// which also adjusts local scale to keep the world scale when _worldPositionStays is true.
		/// </summary>
		public void SetParent(Transform _parent, bool _worldPositionStays)
		{
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			if (parent_ != null)
			{
				parent_.children_.Remove(this);
			}
			parent_ = _parent;
			if (_parent != null)
			{
				_parent.children_.Add(this);
			}
			if (_worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
			}
			Engine.Refresh(gameObject);
		}

		/// <summary>
		/// A transform with no parent is left as it is, unlike Unity, which also reorders root
		/// objects.
		/// </summary>
		public void SetAsLastSibling()
		{
			if (parent_ != null)
			{
				parent_.children_.Remove(this);
				parent_.children_.Add(this);
			}
		}
	}

	public class RectTransform : Transform
	{
		public Rect rect = new Rect(0f, 0f, 100f, 100f);
	}

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float _x, float _y, float _width, float _height)
		{
			x = _x;
			y = _y;
			width = _width;
			height = _height;
		}
	}

	public static class RectTransformUtility
	{
		/// <summary>
		/// The rect is centred on the transform's position, taken as screen pixels.
		/// </summary>
		public static bool RectangleContainsScreenPoint(RectTransform _rect, Vector2 _screenPoint, Camera _camera)
		{
			Vector3 centre = _rect.position;
			return Mathf.Abs(_screenPoint.x - centre.x) <= _rect.rect.width * 0.5f && Mathf.Abs(_screenPoint.y - centre.y) <= _rect.rect.height * 0.5f;
		}
	}
}
