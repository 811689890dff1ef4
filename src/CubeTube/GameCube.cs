using UnityEngine;
using System;
using System.Collections.Generic;

namespace CubeTube {
  public class GameCube : MonoBehaviour {
    private bool isGodModeOn_ = false;

    public bool IsGodMode() {
      return isGodModeOn_;
    }

    public void SetGodMode(bool _isGodModeOn) {
      isGodModeOn_ = _isGodModeOn;
    }

    public const float GRAVITY_ACCELERATION       = -300.0f;

    private const float screenshotDistanceMin_    = 200.0f;
    private const float screenshotDistanceMax_    = 250.0f;
    private const float screenshotDistanceMod_    = 500.0f;

    public const float FORWARD_SPEED              = 40.0f;
    private const float SWIPE_MOVE_TIME_MAX       = 0.25f;
    private const float MOVE_RIGHT_SPEED_MAX      = 240.0f;
    private const float MOVE_RIGHT_SPEED_ALWAYS_MAX  = 160.0f;
    private const float MOVE_RIGHT_ACCELERATION_ALWAYS_MAX  = 2000.0f;

    public enum GameType {
      TYPE_SWIPE,
      TYPE_MOVE_ALWAYS,
      TYPE_MOVE_ALWAYS_CAMERA_STATIC,
    };
    public GameType             gameType_                   = GameType.TYPE_SWIPE;

    public GameCamera gameCamera_;
    public GameCubeSkinConfig gameCubeSkinConfig_;

    public int                defaultSkinId_;
    [HideInInspector]
    public GameObject        activeCubeSkin_;
    [HideInInspector]
    public GameCubeSkin      activeCubeSkinScript_;

    public RealTrailRenderer  realTrailRenderer_;

    // animations
    [HideInInspector]
    public Animator           animator_;

    // animations hash
    private int               animatorHashMoveRightBool_          = Animator.StringToHash("MoveRight");
    private int               animatorHashStartGameTrigger_       = Animator.StringToHash("StartGame");
    private int               animatorHashStartMenuTrigger_       = Animator.StringToHash("StartMenu");

    private int               animatorHashMenuState_              = Animator.StringToHash("Menu");
    private int               animatorHashStartState_             = Animator.StringToHash("Start");
    private int               animatorHashTurnLeftState_          = Animator.StringToHash("turn_left");
    private int               animatorHashTurnRightState_         = Animator.StringToHash("turn_right");

    // crossfade times
    private float animatorCrossFadeStartTime_;
    private float animatorCrossFadeTurnTime_;

    private float               deathAnimationTime_;
    [HideInInspector]
    public GameCubeDeath      cubeSkinDeathHitScript_;
    [HideInInspector]
    public GameCubeDeath      cubeSkinDeathFallScript_;

    private enum DeathType {
      FALL = 0,
      HIT,
    }

    private enum State {
      ALIVE = 0,
      FALLING,
      DEAD,
      DEATH_ANIMATION,
      MENU,
      MENU_START,
    }
    private State             state_;
    private float             stateTimer_;

    private DeathType         deathType_;
    public PageSwipeController  swipeController_;

    public GameTerrain        gameTerrain_;

    public float              speedForward_                       = 1.0f;
    public float              speedAround_                        = 1.0f;
    public float              accelerationAround_                 = 1.0f;
    public float              radius_;
    [HideInInspector]
    public Vector3            speed_;
    [HideInInspector]
    public int                ringPosition_;
    [HideInInspector]
    public Vector3            positionInRing_;

    [HideInInspector]
    public Vector3 terrainPosition_ = Vector3.zero;
    [HideInInspector]
    public Quaternion terrainRotation_ = Quaternion.identity;

    [HideInInspector]
    public float              distance_;

    [HideInInspector]
    public float              speedDown_;

    private bool screenshotTaken_ = false;

    private bool              startMoving_;
    private float             moveRightSpeed_;
    private bool              moveRight_                          = true;
    private float             startSwipeAngle_;
    private float             endSwipeAngle_;
    private bool              swiping_;

    private List<GameCubeCollect> collectAnimations_              = new List<GameCubeCollect>();

    public float              deathFallDepth_                     = 0.2f;

    // will be called when distance changes
    private Action<float> eventChangeDistance_;

		// will be called when restart
		private Action eventRestart_;

    // will be called when dies
    private Action eventDie_;
    // will be called when dies
    private Action eventDieFall_;

    // will be called when start dead animation
    private Action eventStartDead_;

    // will be called when direction changes
    private Action<bool> eventChangeDirection_;

    private Action<float, float, float, float> eventChangeCurrentAngle_;

    // will be called when stage paused
    private static Action<bool> eventPause_;

    // will be called collide with collectable
    private Action eventCollideWithCollectable_;

    public void StartMenu() {
      StartState(State.MENU);
    }

    public void RestartGame() {
      Vector3 startPosition = Vector3.zero;
      startPosition.z = 10.0f;
#if UNITY_EDITOR
      startPosition.z = 0.0f;
#endif
      startPosition.y = -4.0f;
      RestartGame(startPosition);
    }

    public void RestartGame(Vector3 _startPosition) {

      UnpauseGame();

      // animator doesn't allow hash requests outside scripts
      int crossfadeStartTimeHash    = Animator.StringToHash("CrossFadeStartTime");
      int crossfadeTurnTimeHash     = Animator.StringToHash("CrossFadeTurnTime");

      if (animator_ != null) {
        animatorCrossFadeStartTime_ = animator_.GetFloat(crossfadeStartTimeHash);
        animatorCrossFadeTurnTime_  = animator_.GetFloat(crossfadeTurnTimeHash);
      }

      InitParticles();

      speedDown_ = -1.0f;
      StartState(State.MENU_START);

      distance_                 = 0;
      ringPosition_             = 0;
      positionInRing_           = Vector3.zero;
      positionInRing_.y         = -4.0f; // default
      positionInRing_.x         = 0;

      float terrainPosZ         = gameTerrain_.startPosition_;
      ringPosition_             = (int) ((terrainPosZ + _startPosition.z ) / GameTerrain.TERRAIN_WIDTH);
      positionInRing_.z         = terrainPosZ + _startPosition.z - ringPosition_ * GameTerrain.TERRAIN_WIDTH;
      positionInRing_.x         = _startPosition.x;
      positionInRing_.y         = _startPosition.y;


      gameTerrain_.MoveForward(this, 0.0f, 0.0f);

      moveRightSpeed_           = 0.0f;
      moveRight_ = true;

      if (UnityEngine.Random.Range(0, 100) < 50) {
        moveRight_              = false;
      }

      swiping_                  = false;
      startSwipeAngle_          = positionInRing_.x;
      endSwipeAngle_            = positionInRing_.x;

      switch (gameType_) {
        case GameType.TYPE_SWIPE: break; // empty
        case GameType.TYPE_MOVE_ALWAYS: break; // empty
        case GameType.TYPE_MOVE_ALWAYS_CAMERA_STATIC: moveRightSpeed_ = MOVE_RIGHT_SPEED_ALWAYS_MAX; break;
      }

      ResetCollectAnimations();

      ResetTrailRenderer();

      EventRestart();
      EventChangeDistance(GetDistance());

      if (animator_ != null) {
        animator_.SetBool(animatorHashMoveRightBool_, moveRight_);
      }
    }

    float GetDistance() {
      return distance_;
    }

    void ResetTrailRenderer() {
      realTrailRenderer_.ResetTrail();
    }

    void ResetCollectAnimations() {
      for (int i = 0; i < collectAnimations_.Count; i++) {
        if (collectAnimations_[i] != null && collectAnimations_[i].gameObject != null) {
          collectAnimations_[i].Stop();
        }
      }
      collectAnimations_.Clear();
    }

    public void AddCollectAnimation(GameCubeCollect _gameCubeCollect) {
      if (_gameCubeCollect == null) {
        return;
      }
      // make child of current cube skin position
      if (activeCubeSkinScript_ != null) {
        _gameCubeCollect.transform.SetParent(activeCubeSkinScript_.quadPosition_);
        _gameCubeCollect.transform.localPosition = Vector3.zero;
        _gameCubeCollect.transform.localRotation = Quaternion.identity;
        _gameCubeCollect.Play();
      }

      collectAnimations_.Add(_gameCubeCollect);
    }

    void UpdateCollectAnimations(float _time) {
      if (IsGamePaused()) {
        return;
      }
      for (int i = 0; i < collectAnimations_.Count; i++) {
        if (collectAnimations_[i] != null && collectAnimations_[i].gameObject != null) {
          collectAnimations_[i].UpdateAnimation(_time);
        }
      }
      bool found = true;
      int indexFound = -1;
      while(found) {
        found = false;
        for (int i = 0; i < collectAnimations_.Count; i++) {
          if (collectAnimations_[i] != null && collectAnimations_[i].gameObject != null) {
            if (!collectAnimations_[i].isPlaying()) {
              found = true;
              indexFound = i;
              break;
            }
          }
        }
        if (found) {
          GameCubeCollect gameCubeCollect = collectAnimations_[indexFound];
          collectAnimations_.RemoveAt(indexFound);
          gameCubeCollect.Stop();
        }
      }
    }

    void OnEnable() {
      // listen for swipe events
      EnableInput();
    }

    void OnDisable() {
      // stop listening for swipe events
      DisableInput();
    }

    void EnableInput() {
      if (swipeController_ != null) {
        swipeController_.AddSwipeListener(EventSwipe);

        swipeController_.AddStartMoveListener(EventStartMove);
        swipeController_.AddEndMoveListener(EventEndMove);
        swipeController_.AddMoveListener(EventMove);
      }
    }

    void DisableInput() {
      if (swipeController_ != null) {
        swipeController_.RemoveSwipeListener(EventSwipe);

        swipeController_.RemoveStartMoveListener(EventStartMove);
        swipeController_.RemoveEndMoveListener(EventEndMove);
        swipeController_.RemoveMoveListener(EventMove);
      }
    }

    private static bool gamePaused_ = false;

    public void PauseGame() {
      gamePaused_ = true;

      DisableInput();

      if (animator_ != null) {
        animator_.speed = 0.0f;
      }

      EventPause(true);
    }

    public void UnpauseGame() {
      
      gamePaused_ = false;

      EnableInput();

      if (animator_ != null) {
        animator_.speed = 1.0f;
      }

      EventPause(false);
    }

    public static bool IsGamePaused() {
      return gamePaused_;
    }

    void Start() {
      Application.targetFrameRate = 60;
    }

    void Update() {
      float _time = MassUtils.GetFrameTime(Time.smoothDeltaTime);
      run(_time);
    }

    void run(float _time) {

      if (IsGamePaused()) {
        return;
      }

      stateTimer_ += _time;

      switch (state_) {
        case State.MENU: {
            break;
          }
        case State.MENU_START: {

            float stateTimerStart = 0.0f;
            float stateTimerNormalized = stateTimer_ / 1.5f;

            if (stateTimer_ >= 0.75f) {
              stateTimerStart = (stateTimerNormalized - 0.5f) * 2.0f;
            }

            float speed = 0.0f;

            if (stateTimer_ < 0.75f) {
                if (moveRight_)
                {
                    moveRightSpeed_ = MOVE_RIGHT_SPEED_ALWAYS_MAX * stateTimerNormalized * speedAround_;
                }
                else
                {
                    moveRightSpeed_ = -MOVE_RIGHT_SPEED_ALWAYS_MAX * stateTimerNormalized * speedAround_;
                }
              positionInRing_.x += moveRightSpeed_ * _time;
              runMove(0.0f);
              speed = FORWARD_SPEED * stateTimerNormalized * speedForward_;
              speedDown_ += GRAVITY_ACCELERATION * 0.05f * _time;
            } else {
                if (moveRight_)
                {
                  moveRightSpeed_ = MOVE_RIGHT_SPEED_ALWAYS_MAX * stateTimerNormalized * speedAround_;
                }
                else
                {
                  moveRightSpeed_ = -MOVE_RIGHT_SPEED_ALWAYS_MAX * stateTimerNormalized * speedAround_;
                }
              positionInRing_.x += moveRightSpeed_ * _time;
              runMove(0.0f);
              speed = FORWARD_SPEED * stateTimerNormalized * speedForward_;
              speedDown_ += GRAVITY_ACCELERATION * 0.1f * _time;
            }

            gameTerrain_.MoveForward(this, speed, _time);

            EventChangeDistance(GetDistance());

            gameCamera_.UpdateCameraMenuStart(Mathf.SmoothStep(0.0f, 1.0f, stateTimerStart));

            if (stateTimer_ >= 1.5f) {
              StartState(State.ALIVE);
            }
            
            break;
          }
        case State.ALIVE: {
            runMove(_time);

            float forwardSpeed = FORWARD_SPEED * speedForward_;

            speedDown_ += GRAVITY_ACCELERATION * _time;

            gameTerrain_.MoveForward(this, forwardSpeed, _time);

            EventChangeDistance(GetDistance());

            if (IsAlive()) {
              if (!MassPackShare.IsScreenshotTaken()) {
                screenshotTaken_ = true;
                MassPackShare.SaveScreenshotToRam(gameCamera_.GetComponent<Camera>());
              } else {
                float distRelative = distance_ % screenshotDistanceMod_;
                if (distRelative >= screenshotDistanceMin_ && distRelative <= screenshotDistanceMax_) {
                  if (!screenshotTaken_) {
                    screenshotTaken_ = true;
                    MassPackShare.SaveScreenshotToRam(gameCamera_.GetComponent<Camera>());
                  }
                } else {
                  screenshotTaken_ = false;
                }
              }
            }

            break;
          }
        case State.FALLING: {
            float forwardSpeed = FORWARD_SPEED * speedForward_;
            speedDown_ += GRAVITY_ACCELERATION * _time;

            gameTerrain_.MoveForward(this, forwardSpeed, _time);

            if (positionInRing_.y < -gameTerrain_.previousTerrainRadiusEnd_ + radius_ - deathFallDepth_) {
              deathType_ = DeathType.FALL;
              StartDead();
            }

            break;
          }
        case State.DEAD: {
            break;
          }
        case State.DEATH_ANIMATION: {
            if (stateTimer_ > deathAnimationTime_) {
              stateTimer_ = -1000.0f;
              EventStartDead();
            }
            break;
          }
      }

      if (IsAlive()) {
        gameCamera_.UpdateCamera(_time);
      }
    }

    void LateUpdate() {
      float _time = MassUtils.GetFrameTime(Time.smoothDeltaTime);
      UpdateParticles(_time);
      UpdateCollectAnimations(_time);
    }

    void StartState(State _state) {
      state_ = _state;
      stateTimer_ = 0;

      switch (state_) {
        case State.MENU: {
            // menu start position
            transform.localPosition                   = Vector3.zero;
            transform.localRotation                   = Quaternion.identity;

            gameCubeSkinConfig_.SetSkin(this, -1);

            ResetTrailRenderer();
            ResetCollectAnimations();
            if (realTrailRenderer_ != null) {
              realTrailRenderer_.Stop();
            }

            if (animator_ != null && animator_.isActiveAndEnabled) {
              animator_.SetTrigger(animatorHashStartMenuTrigger_);
            }
            break;
          }
        case State.MENU_START: {
            speedDown_      = 7.5f;
            deathType_      = DeathType.HIT;

            ResetTrailRenderer();

            if (realTrailRenderer_ != null) {
              realTrailRenderer_.Play();
            }

            if (animator_ != null) {
              animator_.SetTrigger(animatorHashStartGameTrigger_);
              animator_.CrossFade(animatorHashStartState_, animatorCrossFadeStartTime_);
            }

            gameCubeSkinConfig_.SetDeathSkin(this, defaultSkinId_);

            gameTerrain_.StartMenuStart();
            break;
          }
        case State.ALIVE: {
            deathType_      = DeathType.HIT;
            gameTerrain_.StartGame();
            MassPackShare.ResetScreenshot();
            MassPackShare.SaveScreenshotToRam(gameCamera_.GetComponent<Camera>());
            break;
          }
        case State.FALLING: {
            break;
          }
        case State.DEAD: {
            ResetCollectAnimations();

            StartState(State.DEATH_ANIMATION);
            break;
          }
        case State.DEATH_ANIMATION: {
            deathAnimationTime_ = 0.0f;

            if (activeCubeSkin_ != null) {
              activeCubeSkin_.SetActive(false);
            }

            switch (deathType_) {
              case DeathType.HIT: {
                  if (cubeSkinDeathHitScript_ != null) {
                    cubeSkinDeathHitScript_.SetDeathHitMaterialsFromConfig(this, gameCubeSkinConfig_);

                    cubeSkinDeathHitScript_.gameObject.SetActive(true);
                    if (cubeSkinDeathHitScript_.particleSystem_ != null) {
                      cubeSkinDeathHitScript_.particleSystem_.Stop();
                      cubeSkinDeathHitScript_.particleSystem_.Play();
                    }
                    deathAnimationTime_ = cubeSkinDeathHitScript_.deathAnimationTime_;
                  }

                  break;
                }
              case DeathType.FALL: {
                  if (cubeSkinDeathFallScript_ != null) {
                    cubeSkinDeathFallScript_.SetDeathFallMaterialsFromConfig(this, gameCubeSkinConfig_);

                    cubeSkinDeathFallScript_.gameObject.SetActive(true);
                    if (cubeSkinDeathFallScript_.particleSystem_ != null) {
                      cubeSkinDeathFallScript_.particleSystem_.Stop();
                      cubeSkinDeathFallScript_.particleSystem_.Play();
                    }
                    deathAnimationTime_ = cubeSkinDeathFallScript_.deathAnimationTime_;
                  }
                  break;
                }
            }

            break;
          }
      }
    }

    public void StartFalling() {
      if (isGodModeOn_) {
        if (positionInRing_.y < -4.5f) {
          positionInRing_.y = -4.5f;
        }
        speedDown_ = 0.0f;
      } else {
        StartState(State.FALLING);
        EventDieFall();
      }
    }

    public void StartDead() {
      if (isGodModeOn_) {
        // do nothing :)
      } else{
        if (state_ == State.ALIVE) {
          EventDie();
        }
        StartState(State.DEAD);
      }
    }

    public bool IsAlive() {
      return state_ == State.ALIVE;
    }

    public bool IsMenuStart() {
      return state_ == State.MENU_START;
    }

    void EventSwipe(Vector2 _swipeDirection) {
      if (startMoving_) {
        if (_swipeDirection.y >= _swipeDirection.x && _swipeDirection.y <= -_swipeDirection.x) {
          startRotatingLeft();
        } else if (_swipeDirection.y <= _swipeDirection.x && _swipeDirection.y >= -_swipeDirection.x) {
          startRotatingRight();
        }
      }
    }

    void EventStartMove(Vector2 _startMove) {
      startMoving_ = true;
      if (!IsAlive()) {
        return;
      }
      switch (gameType_) {
        case GameType.TYPE_SWIPE: {
            // empty
            break;
          }
        case GameType.TYPE_MOVE_ALWAYS: {
            // logical
            moveRight_ = !moveRight_;

            // just visual
            EventChangeDirection(moveRight_);

            if (animator_ != null) {
              animator_.SetBool(animatorHashMoveRightBool_, moveRight_);
              AnimatorStateInfo state = animator_.GetCurrentAnimatorStateInfo(0);
              if (state.shortNameHash != animatorHashStartState_
                  && state.shortNameHash != animatorHashMenuState_) {
                if (moveRight_) {
                  animator_.CrossFade(animatorHashTurnRightState_, animatorCrossFadeTurnTime_);
                } else {
                  animator_.CrossFade(animatorHashTurnLeftState_, animatorCrossFadeTurnTime_);
                }
              }
            }

            break;
          }
        case GameType.TYPE_MOVE_ALWAYS_CAMERA_STATIC: {
            // empty
            break;
          }
      }
    }
    void EventEndMove(Vector2 _startMove) {
      startMoving_ = false;
    }

    void EventMove(Vector2 _swipeMove) {

    }

    void EventJoystickMove(Vector2 _joystickMove) {
    }

    void MoveHorizontal(float _move) {
      if (!IsAlive()) {
        return;
      }
      positionInRing_.x           += _move * MassUtils.GetFrameTime(Time.smoothDeltaTime);
    }

    void startRotatingLeft() {
      switch (gameType_) {
        case GameType.TYPE_SWIPE: {
            if (swiping_) {
              if (moveRightSpeed_ > 0.0f) {
                endSwipeAngle_ -= 60.0f;
                moveRightSpeed_ = -MOVE_RIGHT_SPEED_MAX;
              }
              return;
            } else {
              swiping_ = true;
              startSwipeAngle_        = positionInRing_.x;
              endSwipeAngle_          =  startSwipeAngle_ - 60.0f;
              moveRightSpeed_ = -MOVE_RIGHT_SPEED_MAX;
            }
            break;
          }
        case GameType.TYPE_MOVE_ALWAYS: {
            // empty
            break;
          }
        case GameType.TYPE_MOVE_ALWAYS_CAMERA_STATIC: {
            // empty
            break;
          }
      }
    }

    void startRotatingRight() {
      switch (gameType_) {
        case GameType.TYPE_SWIPE: {
            if (swiping_) {
              if (moveRightSpeed_ < 0.0f) {
                endSwipeAngle_          += 60.0f;
                moveRightSpeed_ = MOVE_RIGHT_SPEED_MAX;
              }
              return;
            } else {
              swiping_ = true;
              startSwipeAngle_        = positionInRing_.x;
              endSwipeAngle_          = startSwipeAngle_ + 60.0f;
              moveRightSpeed_ = MOVE_RIGHT_SPEED_MAX;
            }

            break;
          }
        case GameType.TYPE_MOVE_ALWAYS: {
            // empty
            break;
          }
        case GameType.TYPE_MOVE_ALWAYS_CAMERA_STATIC: {
            // empty
            break;
          }
      }
    }

    void runMove(float _time) {
      switch (gameType_) {
        case GameType.TYPE_SWIPE: {
            positionInRing_.x += moveRightSpeed_ * _time;

            if (moveRightSpeed_ < 0.0f) {// left
              if (positionInRing_.x < endSwipeAngle_) {
                positionInRing_.x = endSwipeAngle_;
                swiping_ = false;
                moveRightSpeed_ = 0.0f;
              }

              if (positionInRing_.x >= 360.0f) {
                positionInRing_.x -= 360.0f;
                endSwipeAngle_ -= 360.0f;
              } else if (positionInRing_.x < 0.0f) {
                positionInRing_.x += 360.0f;
                endSwipeAngle_ += 360.0f;
              }
            } else if (moveRightSpeed_ > 0.0f) {// right
              if (positionInRing_.x > endSwipeAngle_) {
                positionInRing_.x = endSwipeAngle_;
                swiping_ = false;
                moveRightSpeed_ = 0.0f;
              }

              if (positionInRing_.x >= 360.0f) {
                positionInRing_.x -= 360.0f;
                endSwipeAngle_ -= 360.0f;
              } else if (positionInRing_.x < 0.0f) {
                positionInRing_.x += 360.0f;
                endSwipeAngle_ += 360.0f;
              }
            }
            break;
          }
        case GameType.TYPE_MOVE_ALWAYS: {
            if (moveRight_) {
              moveRightSpeed_ += MOVE_RIGHT_ACCELERATION_ALWAYS_MAX * _time * accelerationAround_;

              if (moveRightSpeed_ >= MOVE_RIGHT_SPEED_ALWAYS_MAX * speedAround_) {
                moveRightSpeed_ = MOVE_RIGHT_SPEED_ALWAYS_MAX * speedAround_;
              }
            } else {
              moveRightSpeed_ -= MOVE_RIGHT_ACCELERATION_ALWAYS_MAX * _time * accelerationAround_;

              if (moveRightSpeed_ <= -MOVE_RIGHT_SPEED_ALWAYS_MAX * speedAround_) {
                moveRightSpeed_ = -MOVE_RIGHT_SPEED_ALWAYS_MAX * speedAround_;
              }
            }

            positionInRing_.x += moveRightSpeed_ * _time;

            if (positionInRing_.x >= 360.0f) {
              positionInRing_.x -= 360.0f;
            } else if (positionInRing_.x < 0.0f) {
              positionInRing_.x += 360.0f;
            }
            break;
          }
        case GameType.TYPE_MOVE_ALWAYS_CAMERA_STATIC: {
            positionInRing_.x += moveRightSpeed_ * _time;
            break;
          }
      }
    }

    private void InitParticles() {
    }

    void UpdateParticles(float _time) {
        if (IsGamePaused()) {
            return;
        }

        realTrailRenderer_.UpdateTrail(_time);
    }

    public void CollideWithCollectable(GameCollectable _gameCollectable) {

      switch (_gameCollectable.type_) {
        case GameCollectable.Type.COINS: {
            GameSave.AddCoins(_gameCollectable.amount_);
            GameSave.Instance.EventAddCoins(_gameCollectable.amount_); // event

            EventCollideWithCollectable();
            break;
          }
      }
    }

    void EventChangeDistance(float _distance) {
      MassGameCustomActions.EventChangeDistance(_distance);
      if (eventChangeDistance_ != null) {
        eventChangeDistance_(_distance);
      }
    }

    public void AddChangeDistanceListener(Action<float> _eventChangeDistance) {
      RemoveChangeDistanceListener(_eventChangeDistance);
      eventChangeDistance_ += _eventChangeDistance;
    }
    public void RemoveChangeDistanceListener(Action<float> _eventChangeDistance) {
      eventChangeDistance_ -= _eventChangeDistance;
    }

    void EventRestart() {
			if (eventRestart_ != null) {
				eventRestart_ ();
			}
		}

		public void AddRestartListener(Action _eventRestart) {
			RemoveRestartListener (_eventRestart);
			eventRestart_ += _eventRestart;
		}
		public void RemoveRestartListener(Action _eventRestart) {
			eventRestart_ -= _eventRestart;
		}

    void EventDie() {
			if (eventDie_ != null) {
        eventDie_();
      }
    }
    public void AddDieListener(Action _eventDie) {
			RemoveDieListener(_eventDie);
      eventDie_ += _eventDie;
    }
    public void RemoveDieListener(Action _eventDie) {
      eventDie_ -= _eventDie;
    }

    void EventDieFall() {
			if (eventDieFall_ != null) {
        eventDieFall_();
      }
    }
    public void AddDieFallListener(Action _eventDieFall) {
      RemoveDieFallListener(_eventDieFall);
      eventDieFall_ += _eventDieFall;
    }
    public void RemoveDieFallListener(Action _eventDieFall) {
      eventDieFall_ -= _eventDieFall;
    }

    
    void EventStartDead() {
      if (eventStartDead_ != null) {
        eventStartDead_();
      }
    }
    public void AddStartDeadListener(Action _eventStartDead) {
      RemoveStartDeadListener(_eventStartDead);
      eventStartDead_ += _eventStartDead;
    }
    public void RemoveStartDeadListener(Action _eventStartDead) {
      eventStartDead_ -= _eventStartDead;
    }

    void EventChangeDirection(bool _directionRight) {
      if (eventChangeDirection_ != null) {
        eventChangeDirection_(_directionRight);
      }
    }
    public void AddChangeDirectionListener(Action<bool> _eventChangeDirection) {
      RemoveChangeDirectionListener(_eventChangeDirection);
      eventChangeDirection_ += _eventChangeDirection;
    }
    public void RemoveChangeDirectionListener(Action<bool> _eventChangeDirection) {
      eventChangeDirection_ -= _eventChangeDirection;
    }

    public void EventChangeCurrentAngle(float _currentAngle, float _currentAngleTarget, float _angleMin, float _angleMax) {
      if (eventChangeCurrentAngle_ != null) {
        eventChangeCurrentAngle_(_currentAngle, _currentAngleTarget, _angleMin, _angleMax);
      }
    }
    public void AddChangeCurrentAngleListener(Action<float, float, float, float> _eventChangeCurrentAngle) {
      RemoveChangeCurrentAngleListener(_eventChangeCurrentAngle);
      eventChangeCurrentAngle_ += _eventChangeCurrentAngle;
    }
    public void RemoveChangeCurrentAngleListener(Action<float, float, float, float> _eventChangeCurrentAngle) {
      eventChangeCurrentAngle_ -= _eventChangeCurrentAngle;
    }

    public static void EventPause(bool _pauseStart) {
      if (eventPause_ != null) {
        eventPause_(_pauseStart);
      }
    }
    public static void AddPauseListener(Action<bool> _eventPause) {
      RemovePauseListener(_eventPause);
      eventPause_ += _eventPause;
    }
    public static void RemovePauseListener(Action<bool> _eventPause) {
      eventPause_ -= _eventPause;
    }

    void EventCollideWithCollectable() {
      if (eventCollideWithCollectable_ != null) {
        eventCollideWithCollectable_();
      }
    }
    public void AddCollideWithCollectableListener(Action _eventCollideWithCollectable) {
      RemoveCollideWithCollectableListener(_eventCollideWithCollectable);
      eventCollideWithCollectable_ += _eventCollideWithCollectable;
    }
    public void RemoveCollideWithCollectableListener(Action _eventCollideWithCollectable) {
      eventCollideWithCollectable_ -= _eventCollideWithCollectable;
    }
  }
}
