/*
 * Times one pooled collect effect: Play starts its particles and timer, UpdateAnimation adds frame
 * time until deathAnimationTime_ is reached and isPlaying turns false, and Stop returns the object
 * to the pool.
 */
using UnityEngine;

public class GameCubeCollect : MonoBehaviour {

  private enum State {
    ALIVE = 0,
    DEAD,
  }
  private State state_;
  private float timer_;

  public float deathAnimationTime_;

  public ParticleSystem particleSystem_;

	public void Play() {
    state_ = State.ALIVE;
    timer_ = 0.0f;

    if (particleSystem_ != null) {
      particleSystem_.Play();
    }
  }

  public void UpdateAnimation(float _time) {
    timer_ += _time;
    switch (state_) {
      case State.ALIVE: {
          // A deathAnimationTime_ of zero or less ends the effect on its first update.
          if (timer_ >= deathAnimationTime_) {
            state_ = State.DEAD;
          }
          break;
        }
      case State.DEAD: {
          break;
        }
    }
  }

  public bool isPlaying() {
    return (state_ == State.ALIVE);
  }

  public void Stop() {
    state_ = State.DEAD;

    SolvaVo.Collections.PoolManager.ReleaseObject(this.gameObject);
  }
}
