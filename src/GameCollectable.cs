/*
 * Places a collectable on the inner wall of a tube section between two rings, and brings it back
 * to life whenever it is placed. While alive, it is collected when the player cube comes within
 * reach: a pooled collect animation is handed to the cube and the object is deactivated. Its spin
 * follows both its own enabled state and the cube's pause events.
 */
using UnityEngine;
using CubeTube;

public class GameCollectable : MonoBehaviour
{
		//*******************************************************************************************
		// Declaration

		public enum State
		{
			ALIVE,
			DEAD,
		}

		public enum Type
		{
			COINS,
		}

		public Type type_; 										// Type ob collectable
		public int amount_; 									// Amount of score collectable
		public Vector3 position_;								// Current position in the circumference.
		public float radius_;									// Circumference of collectable.

		private State state_ = 	State.ALIVE;					// Current state of the collectable.

		public GameObject collectPrefab_;						// Collect animation
		public RotateCubeAround rotateCubeAround_; 				// To rotate around the element.

		//*******************************************************************************************
		// Set the current collectable position in the tube
		public void SetCollectablePosition(int _id, int _idMax, Vector3 _positionStart, Vector3 _positionEnd, Quaternion _rotationStart, Quaternion _rotationEnd, float _radiusStart, float _radiusEnd)
		{
			StartState(State.ALIVE);

			Vector3 rightStart = _rotationStart * Vector3.right;
			Vector3 rightEnd = _rotationEnd * Vector3.right;
			Vector3 upStart = _rotationStart * Vector3.up;
			Vector3 upEnd = _rotationEnd * Vector3.up;

			// The ring is cut into _idMax equal sectors, and this one is centred on 2π·_id/_idMax;
			// with _id 1 and _idMax 4 the centre is π/2 and the edges are π/4 and 3π/4.
			float collectableAngle = 2 * Mathf.PI * _id / _idMax;
			float collectableHalfAngle = collectableAngle - Mathf.PI / _idMax;
			float cosineCollectableHalfAngle = Mathf.Cos(collectableHalfAngle);
			float sineCollectableHalfAngle = Mathf.Sin(collectableHalfAngle);
			float collectableGoodHalfAngle = collectableAngle + Mathf.PI / _idMax;
			float cosineCollectableGoodHalfAngle = Mathf.Cos(collectableGoodHalfAngle);
			float sineCollectableGoodHalfAngle = Mathf.Sin(collectableGoodHalfAngle);

			// Sector edge points on the start ring (ps00, ps01) and the end ring (ps10, ps11),
			// each being the ring centre plus radius along that ring's right and up axes.
			Vector3 ps00 = _positionStart + _radiusStart * rightStart * cosineCollectableHalfAngle + _radiusStart * upStart * sineCollectableHalfAngle;
			Vector3 ps01 = _positionStart + _radiusStart * rightStart * cosineCollectableGoodHalfAngle + _radiusStart * upStart * sineCollectableGoodHalfAngle;
			Vector3 ps10 = _positionEnd + _radiusEnd * rightEnd * cosineCollectableHalfAngle + _radiusEnd * upEnd * sineCollectableHalfAngle;
			Vector3 ps11 = _positionEnd + _radiusEnd * rightEnd * cosineCollectableGoodHalfAngle + _radiusEnd * upEnd * sineCollectableGoodHalfAngle;

			float mult;
			Vector3 v0;
			// position_.x picks a point on the chord between the two start edges, relative to the
			// centre, and the rescale below pushes it back onto the ring; in the example,
			// position_.x 0.5 gives the chord midpoint, which becomes exactly radius times the up
			// axis.
			v0.x = ps00.x - _positionStart.x + position_.x * (ps01.x - ps00.x);
			v0.y = ps00.y - _positionStart.y + position_.x * (ps01.y - ps00.y);
			v0.z = ps00.z - _positionStart.z + position_.x * (ps01.z - ps00.z);
			mult = _radiusStart / v0.magnitude;
			v0.x *= mult;
			v0.y *= mult;
			v0.z *= mult;
			v0.x += _positionStart.x;
			v0.y += _positionStart.y;
			v0.z += _positionStart.z;

			Vector3 v1;
			v1.x = ps10.x - _positionEnd.x + position_.x * (ps11.x - ps10.x);
			v1.y = ps10.y - _positionEnd.y + position_.x * (ps11.y - ps10.y);
			v1.z = ps10.z - _positionEnd.z + position_.x * (ps11.z - ps10.z);
			mult = _radiusEnd / v1.magnitude;
			v1.x *= mult;
			v1.y *= mult;
			v1.z *= mult;
			v1.x += _positionEnd.x;
			v1.y += _positionEnd.y;
			v1.z += _positionEnd.z;

			// Directions from each wall point toward its ring centre, blended by position_.z, give
			// the inward normal at that depth of the section.
			Vector3 d0 = (_positionStart - v0).normalized;
			Vector3 d1 = (_positionEnd - v1).normalized;
			Vector3 v2 = v0 + (v1 - v0) * position_.z;
			Vector3 d2 = (d0 + (d1 - d0) * position_.z).normalized;

			// A positive position_.y lifts the object off the wall toward the tube axis.
			v2 += d2 * position_.y;

			transform.position = v2;

			// Roll in degrees between the sector edges at fraction position_.x: in the example π/4
			// + 0.5·π/2 = π/2, or 90 degrees, applied inside the ring rotation blended by
			// position_.z.
			Quaternion qt0 = Quaternion.Euler(0,0,(collectableHalfAngle + (collectableGoodHalfAngle - collectableHalfAngle) * position_.x) * 180 / Mathf.PI);
			Quaternion qt1 = Quaternion.Slerp(_rotationStart, _rotationEnd, position_.z);

			transform.rotation = qt1 * qt0;
		}

		//*******************************************************************************************
		// Begin a new state.
		private void StartState(State _state)
		{
			state_ = _state;

			switch (state_)
			{
				case State.ALIVE:
				{
					MassUtils.SetActive(gameObject, true);
					break;
				}
				case State.DEAD:
				{
					MassUtils.SetActive(gameObject, false);
					break;
				}
			}
		}

		//*******************************************************************************************
		// Is alive ?
		private bool IsAlive()
		{
			return state_ == State.ALIVE;
		}

		//*******************************************************************************************
		// Check collision with the player.
		public bool CheckCollision(GameCube _gameCube)
		{
			if (!IsAlive())
			{
				return false;
			}
			// Sphere test on the sum of both radii; since dead collectables return before it, each
			// is collected at most once until placed again.
			if ((_gameCube.transform.position - transform.position).magnitude < (_gameCube.radius_ + radius_))
			{
				AddCollectToCube(_gameCube);

				StartState(State.DEAD);

				return true;
			}
			return false;
		}

		//*******************************************************************************************
		// Add collectable 
		private void AddCollectToCube(GameCube _gameCube)
		{
			GameCubeCollect gameCubeCollect = null;
			if (collectPrefab_ != null)
			{
				// Nothing is shown when the prefab, the pooled object or its GameCubeCollect
				// component is missing.
				GameObject tempGo = SolvaVo.Collections.PoolManager.SpawnObject(collectPrefab_);
				if (tempGo != null)
				{
					gameCubeCollect = tempGo.GetComponent<GameCubeCollect>();
					if (gameCubeCollect != null)
					{
						_gameCube.AddCollectAnimation(gameCubeCollect);
					}
				}
			}
		}

		//*******************************************************************************************
		// Initialization function,
		private void OnEnable()
		{
			rotateCubeAround_.enabled = true;
			GameCube.AddPauseListener(EventPause);
		}

		//*******************************************************************************************
		// Finalization function,
		private void OnDisable()
		{
			rotateCubeAround_.enabled = false;
			GameCube.RemovePauseListener(EventPause);
		}

		private void EventPause(bool _pauseStart)
		{
			// Spin stops during a pause and resumes after it.
			rotateCubeAround_.enabled = !_pauseStart;
		}
}
