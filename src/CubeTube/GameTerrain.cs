/*
 * Builds and recycles a curving tube made of rings, with each ring split into 16 segments around
 * its circumference, and moves a GameCube along it with collision. Active rings sit in a circular
 * array under consecutive ids from startTerrainNumber_ to endTerrainNumber_ - 1. CreateNextTerrain
 * appends a ring whose start is the previous ring's end. DeleteTerrain drops the oldest ring,
 * returning its objects to PoolManager and the ring object to a reuse stack. RestartGame fills the
 * tube to 40 rings; afterwards MoveForward creates one ring and deletes the oldest whenever the
 * cube enters a ring more than five ids past the oldest. Newly placed segments join a queue that
 * Update advances on each unpaused frame.
 */
using UnityEngine;
using System.Collections.Generic;
using SolvaVo.Collections;
using System;
using System.Collections;

namespace CubeTube
{
    public class GameTerrain : MonoBehaviour
    {
        /// <summary>
        /// Segments per ring. 360 degrees divided by 16 is the 22.5 in TERRAIN_EDGE_ANGLE, which
        /// CollideGameCubeWithTerrain uses to turn an angle into a segment index.
        /// </summary>
        private const int TERRAIN_EDGE_NUMBER = 16;
        private const int TERRAIN_EDGE_NUMBER_HALF = 8;

        /// <summary>
        /// Number of rings RestartGame fills up to: 16 * 2 + 8 = 40.
        /// </summary>
        private const int MAX_TERRAIN_NUMER = TERRAIN_EDGE_NUMBER * 2 + 8;
        /// <summary>
        /// Capacity of the circular queue of animating segments; AddAnimateTerrainElement wraps its
        /// indices modulo this value.
        /// </summary>
        private const int animatingTerrainElementsCountMax_ = 1000;

        /// <summary>
        /// Default tube radius. ResetTerrain also derives the start offset from it: 5 * 2 = 10
        /// units behind the origin.
        /// </summary>
        private const float TERRAIN_RADIUS = 5f;
        public const float TERRAIN_WIDTH = 4f;
        private const float TERRAIN_EDGE_ANGLE = 22.5f;

        /// <summary>
        /// One ring of the tube, running from positionStart_, rotationStart_ and radiusStart_ to
        /// the matching end values over width_ units. It holds one terrain element and at most one
        /// collectable per segment slot. Instances are recycled through deletedGameTerrain_, so
        /// CreateNextTerrain rewrites every field the rest of the code reads, and DeleteTerrain
        /// clears the collectable slots beforehand.
        /// </summary>
        public class TerrainRingElement
        {
            public int id_;
            public int prefabId_;
            public Vector3 positionStart_;
            public Quaternion rotationStart_;
            public float radiusStart_;
            public Vector3 positionEnd_;
            public Quaternion rotationEnd_;
            public float radiusEnd_;
            public float width_;

            /// <summary>
            /// Turn angle and its target at the moment the ring was created; MoveForward passes
            /// both to GameCube.EventChangeCurrentAngle.
            /// </summary>
            public float currentAngle_;
            public float currentAngleTarget_;

            public GameTerrainElement[] gameTerrainElements_ = new GameTerrainElement[TERRAIN_EDGE_NUMBER];
            public GameCollectable[] gameCollectables_ = new GameCollectable[TERRAIN_EDGE_NUMBER];
        }

        /// <summary>
        /// Ring objects released by DeleteTerrain; CreateNextTerrain pops one before it allocates a
        /// new ring.
        /// </summary>
        Stack<TerrainRingElement> deletedGameTerrain_ = new Stack<TerrainRingElement>();
        /// <summary>
        /// Circular buffer of active rings. The oldest ring sits at gameTerrainArrayStartPosition_,
        /// and the following slots hold consecutive ids. The 44 slots leave room above the 40
        /// active rings, because CreateNextTerrain appends before it deletes and so briefly holds
        /// 41.
        /// </summary>
        TerrainRingElement[] gameTerrain_ = new TerrainRingElement[MAX_TERRAIN_NUMER + 4];
        int gameTerrainArrayStartPosition_;
        /// <summary>
        /// startTerrainNumber_ is the id of the oldest active ring, and endTerrainNumber_ is the id
        /// the next created ring receives. CreateNextTerrain and DeleteTerrain keep
        /// activeTerrainNumber_ equal to their difference.
        /// </summary>
        int startTerrainNumber_;
        int endTerrainNumber_;
        int activeTerrainNumber_;

        public GameTerrainConfig gameTerrainConfig_;
        public Transform terrainBackground_;

        /// <summary>
        /// Circular FIFO of elements that are still animating: animatingTerrainElementsCount_
        /// entries starting at animatingTerrainElementsStart_.
        /// </summary>
        GameTerrainElement[] animatingTerrainElements_ = new GameTerrainElement[animatingTerrainElementsCountMax_];
        int animatingTerrainElementsStart_;
        int animatingTerrainElementsCount_;

        /// <summary>
        /// Curve tuning. Each curve lasts tubeAngleLength_ rings and aims at a per-ring turn of
        /// tubeAngleMin_ to tubeAngleMax_ degrees in either direction. The turn moves toward that
        /// target by tubeAngleStep_ per ring.
        /// </summary>
        public float tubeAngleMin_;
        public float tubeAngleMax_;
        public float tubeAngleStep_;
        public int tubeAngleLength_;

        /// <summary>
        /// End pose of the newest ring. The next ring starts exactly here, which keeps the tube
        /// continuous.
        /// </summary>
        public Vector3 previousTerrainPositionEnd_;
        public Quaternion previousTerrainRotationEnd_;
        public float previousTerrainRadiusEnd_;
        /// <summary>
        /// Current curve state. currentRandomTypeRemaining_ counts the rings left before a new
        /// curve type and target are drawn.
        /// </summary>
        float currentRandomRadius_;
        int currentRandomType_;
        int currentRandomTypeRemaining_;
        float currentRandomAngle_, currentRandomAngleTarget_;
        bool[] randomEnemyPosition_ = new bool[TERRAIN_EDGE_NUMBER_HALF];

        /// <summary>
        /// Current obstacle pattern from gameTerrainConfig_: its type, its length in rings, the
        /// line reached within it, and an even segment offset that rotates the pattern around the
        /// ring.
        /// </summary>
        int currentConfigType_;
        int currentConfigLength_;
        int currentConfigLine_;
        int currentConfigStartPosition_;
        /// <summary>
        /// Ring ids that schedule collectables. When a pattern ends after
        /// nextCollectableTerrainNumber_ has been passed, the schedule moves on and the spawn count
        /// restarts.
        /// </summary>
        int previousCollectableTerrainNumber_;
        int nextCollectableTerrainNumber_;
        int collectablesSpawnedInCurrentTerrain_;

        /// <summary>
        /// Config type of the ring the live cube is in. MoveForward sets it, and StartGame resets
        /// it to -1.
        /// </summary>
        public static int activeGameTerrainPrefabId_;

        /// <summary>
        /// Distance behind the origin at which ResetTerrain places the first ring's start: 10
        /// units.
        /// </summary>
        [HideInInspector]
        public float startPosition_;

        void Start()
        {
            StartMenu();
        }

        public void StartMenu()
        {
            RestartGame();

            // The first three rings are straight and 4 units long, starting at z = -10, so ring 2
            // spans z -2 to 2 around the origin. Segments 0 to 8 of that ring stay in place; the
            // other seven are moved down to y = -1000.
            TerrainRingElement myTerrainRingElement = GetTerrainRingElement(2);
            if (myTerrainRingElement == null)
                return;

            for (int i = 0; i < myTerrainRingElement.gameTerrainElements_.Length; i++)
            {
                Vector3 myElementPosition = myTerrainRingElement.gameTerrainElements_[i].transform.position;
                // Indices 0 to 8 inclusive, nine segments, keep their position.
                if (i >= 0 && i <= TERRAIN_EDGE_NUMBER_HALF)
                {
                }
                else
                {
                    myElementPosition.y = -1000f;
                }
                myTerrainRingElement.gameTerrainElements_[i].transform.position = myElementPosition;
            }

            // Switches the segments of every active ring to the MENU animation.
            for (int i = startTerrainNumber_; i < endTerrainNumber_; i++)
            {
                myTerrainRingElement = GetTerrainRingElement(i);
                if (myTerrainRingElement != null)
                {
                    for (int j = 0; j < TERRAIN_EDGE_NUMBER; j++)
                    {
                        myTerrainRingElement.gameTerrainElements_[j].SetAnimationType(GameTerrainElement.AnimationType.MENU);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the active prefab id, so no ring counts as current until MoveForward sets one.
        /// Then it stops the segment animations on every active ring.
        /// </summary>
        public void StartGame()
        {
            activeGameTerrainPrefabId_ = -1;
            for (int i = startTerrainNumber_; i < endTerrainNumber_; i++)
            {
                TerrainRingElement myTerrainRingElement = GetTerrainRingElement(i);
                if (myTerrainRingElement != null)
                {
                    for (int j = 0; j < TERRAIN_EDGE_NUMBER; j++)
                    {
                        myTerrainRingElement.gameTerrainElements_[j].SetAnimationType(GameTerrainElement.AnimationType.NONE);
                    }
                }
            }
        }

        public void StartMenuStart()
        {
            // The loop bound is TERRAIN_EDGE_NUMBER, so only ids from the oldest ring up to 15
            // change to MENUSTART. On a freshly built tube these are rings 0 to 15.
            for (int i = startTerrainNumber_; i < TERRAIN_EDGE_NUMBER; i++)
            {
                TerrainRingElement myTerrainRingElement = GetTerrainRingElement(i);
                if (myTerrainRingElement != null)
                {
                    for (int j = 0; j < TERRAIN_EDGE_NUMBER; j++)
                    {
                        myTerrainRingElement.gameTerrainElements_[j].SetAnimationType(GameTerrainElement.AnimationType.MENUSTART);
                    }
                }
            }
        }

        /// <summary>
        /// Tears down the rings from the oldest onward, clears the animation queue and resets the
        /// generation state. It then builds 40 fresh rings without reusing any segments.
        /// </summary>
        public void RestartGame()
        {
            while (activeTerrainNumber_ > 0)
            {
                // Each DeleteTerrain call that finds the ring advances startTerrainNumber_ and
                // lowers the count, so this loop empties the buffer in id order.
                DeleteTerrain(startTerrainNumber_);
            }

            RestartAnimatingTerrainElements();
            ResetTerrain();
            // -1 tells CreateNextTerrain neither to reuse segments from an old ring nor to delete
            // one.
            while (activeTerrainNumber_ < MAX_TERRAIN_NUMER)
            {
                CreateNextTerrain(-1);
            }
        }

        void Update()
        {
            // Returns while the game is paused, so queued segment animations freeze.
            if (GameCube.IsGamePaused())
                return;

            // animate terrain with device framerate
            AnimateTerrainElements(MassUtils.GetFrameTime(Time.smoothDeltaTime));
        }

        /// <summary>
        /// Only keeps the buffer consistent when _id is the oldest ring. RemoveGameTerrainWithId
        /// advances the head, and startTerrainNumber_ increments, whichever id was passed.
        /// </summary>
        public void DeleteTerrain(int _id)
        {
            TerrainRingElement deleteTerrainRingElement = GetTerrainRingElement(_id);
            if (deleteTerrainRingElement == null)
                return;

            // CreateNextTerrain nulls the slots it took over for the new ring, so only unclaimed
            // elements return to the pool. The array is not cleared, because the next reuse of
            // this ring overwrites all 16 slots.
            for (int i = 0; i < TERRAIN_EDGE_NUMBER; i++)
            {
                if (deleteTerrainRingElement.gameTerrainElements_[i] != null)
                {
                    PoolManager.ReleaseObject(deleteTerrainRingElement.gameTerrainElements_[i].gameObject);
                }
            }

            // Collectable slots are cleared here because CreateNextTerrain fills them only where
            // it spawns a collectable.
            for (int i = 0; i < TERRAIN_EDGE_NUMBER; i++)
            {
                if (deleteTerrainRingElement.gameCollectables_[i] != null)
                {
                    PoolManager.ReleaseObject(deleteTerrainRingElement.gameCollectables_[i].gameObject);
                    deleteTerrainRingElement.gameCollectables_[i] = null;
                }
            }

            deletedGameTerrain_.Push(deleteTerrainRingElement);
            RemoveGameTerrainWithId(_id);
            startTerrainNumber_++;
            activeTerrainNumber_--;
        }

        /// <summary>
        /// Writes at the tail slot, head + count, modulo 44, so it must be called before
        /// activeTerrainNumber_ is incremented. Example: head 40 with 10 active gives slot 50 % 44
        /// = 6.
        /// </summary>
        void AddGameTerrainWithId(int _id, int _prefabId, TerrainRingElement _gameTerrain)
        {
            _gameTerrain.id_ = _id;
            _gameTerrain.prefabId_ = _prefabId;
            int terrainArrayId = (gameTerrainArrayStartPosition_ + activeTerrainNumber_) % gameTerrain_.Length;
            gameTerrain_[terrainArrayId] = _gameTerrain;
        }

        /// <summary>
        /// Frees the head slot and moves the head forward, wrapping at 44. The head moves even when
        /// the id does not match.
        /// </summary>
        void RemoveGameTerrainWithId(int _id)
        {
            if (gameTerrain_[gameTerrainArrayStartPosition_].id_ == _id)
            {
                gameTerrain_[gameTerrainArrayStartPosition_] = null;
            }
            gameTerrainArrayStartPosition_++;
            gameTerrainArrayStartPosition_ %= gameTerrain_.Length;
        }

        /// <summary>
        /// Allocates a fresh array instead of clearing the old one, which drops every queued
        /// element reference.
        /// </summary>
        void RestartAnimatingTerrainElements()
        {
            animatingTerrainElements_ = new GameTerrainElement[animatingTerrainElementsCountMax_];
            animatingTerrainElementsStart_ = 0;
            animatingTerrainElementsCount_ = 0;
        }

        /// <summary>
        /// Only elements whose isUpdating_ is set are queued; the tail index wraps modulo 1000.
        /// </summary>
        void AddAnimateTerrainElement(GameTerrainElement _gameTerrainElement)
        {
            if (_gameTerrainElement.isUpdating_)
            {
                int myTerrainElementId = (animatingTerrainElementsStart_ + animatingTerrainElementsCount_) % animatingTerrainElementsCountMax_;
                animatingTerrainElements_[myTerrainElementId] = _gameTerrainElement;
                ++animatingTerrainElementsCount_;
            }
        }

        void AnimateTerrainElements(float _time)
        {
            // first update each one
            for (int i = animatingTerrainElementsCount_ - 1; i >= 0; i--)
            {
                // Every queued element is updated, newest first, with indices wrapping past 1000.
                int myTerrainElementId = (animatingTerrainElementsStart_ + i) % animatingTerrainElementsCountMax_;
                animatingTerrainElements_[myTerrainElementId].UpdateNow(_time);
            }

            // then remove always the first ones, begin with the oldest ones
            bool nextElement = true;
            // Elements leave only from the head. A finished element queued behind one that is
            // still updating stays queued and keeps receiving UpdateNow. For example, a queue of A
            // still updating and B done keeps both until A stops.
            while (nextElement)
            {
                nextElement = false;
                if (animatingTerrainElementsCount_ > 0 &&
                    !animatingTerrainElements_[animatingTerrainElementsStart_].isUpdating_)
                {
                    animatingTerrainElements_[animatingTerrainElementsStart_] = null;
                    animatingTerrainElementsStart_++;
                    animatingTerrainElementsStart_ %= animatingTerrainElementsCountMax_;
                    --animatingTerrainElementsCount_;
                    nextElement = true;
                }
            }
        }

        /// <summary>
        /// Returns ids, counters, curve state, pattern state and the start pose to their initial
        /// values.
        /// </summary>
        void ResetTerrain()
        {
            startTerrainNumber_ = 0;
            endTerrainNumber_ = 0;
            activeTerrainNumber_ = 0;

            // When no config is assigned, GameOptimization.Initialization is called. Initialize
            // below runs on gameTerrainConfig_ either way, so that field must be set by then.
            if (gameTerrainConfig_ == null)
            {
                GameOptimization.Initialization();
            }
            gameTerrainConfig_.Initialize();

            previousCollectableTerrainNumber_ = 0;
            // The first collectable ring id is the config's first distance, counted from ring 0.
            nextCollectableTerrainNumber_ = previousCollectableTerrainNumber_ + gameTerrainConfig_.GetNextCollectableTerrainDistance(true);
            collectablesSpawnedInCurrentTerrain_ = 0;
            currentRandomAngle_ = 0f;
            currentRandomAngleTarget_ = 0f;
            currentRandomType_ = 0;
            // CreateNextTerrain decrements this before testing it, so rings 0, 1 and 2 stay
            // straight and ring 3 draws the first curve.
            currentRandomTypeRemaining_ = 4;
            currentRandomRadius_ = TERRAIN_RADIUS;
            currentConfigType_ = -1;
            // The line counter reaches 15 on ring 14, so rings 0 to 13 use pattern type -1 and
            // ring 14 starts the first random pattern.
            currentConfigLength_ = TERRAIN_EDGE_NUMBER - 1;
            currentConfigLine_ = 0;
            currentConfigStartPosition_ = 0;

            // 10 units, so the first ring starts at z = -10.
            startPosition_ = TERRAIN_RADIUS * 2f;
            previousTerrainPositionEnd_ = Vector3.zero;
            previousTerrainPositionEnd_.z -= startPosition_;
            previousTerrainRotationEnd_ = Quaternion.identity;
            previousTerrainRadiusEnd_ = TERRAIN_RADIUS;
            for (int i = 0; i < TERRAIN_EDGE_NUMBER_HALF; i++)
            {
                randomEnemyPosition_[i] = false;
            }
        }

        /// <summary>
        /// Places a standalone object as segment _number of a straight ring with radius 5 and
        /// identity rotations. Objects without a GameTerrainElement are ignored.
        /// </summary>
        public void SetTerrainPrefabPosition(GameObject _obj, int _number, Vector3 _positionStart, Vector3 _positionEnd)
        {
            GameTerrainElement gameTerrainElement = _obj.GetComponent<GameTerrainElement>();
            if (gameTerrainElement != null)
            {
                gameTerrainElement.SetTerrainPosition(MenuFlow.Instance.GetCameraPosition(), _number, TERRAIN_EDGE_NUMBER, _positionStart, _positionEnd, Quaternion.identity, Quaternion.identity, TERRAIN_RADIUS, TERRAIN_RADIUS, -1);
            }
        }

        /// <summary>
        /// Builds the ring with id endTerrainNumber_, starting where the previous ring ended. When
        /// _deleteTerrainNumber names an active ring, that ring's segments with a matching element
        /// id move into the new ring instead of new ones being spawned. That ring is deleted at the
        /// end.
        /// </summary>
        void CreateNextTerrain(int _deleteTerrainNumber)
        {
            TerrainRingElement myTerrainRingElement = null;
            if (deletedGameTerrain_.Count > 0)
            {
                myTerrainRingElement = deletedGameTerrain_.Pop();
            }
            else
            {
                myTerrainRingElement = new TerrainRingElement();
            }

            // The ring starts as a zero-length copy of the previous end pose; the curve and the
            // step below set its end.
            myTerrainRingElement.positionStart_ = myTerrainRingElement.positionEnd_ = previousTerrainPositionEnd_;
            myTerrainRingElement.rotationStart_ = myTerrainRingElement.rotationEnd_ = previousTerrainRotationEnd_;
            myTerrainRingElement.radiusStart_ = myTerrainRingElement.radiusEnd_ = previousTerrainRadiusEnd_;

            currentRandomTypeRemaining_--;
            if (currentRandomTypeRemaining_ <= 0)
            {
                currentRandomTypeRemaining_ = tubeAngleLength_;
                // Integer Random.Range excludes its maximum, so this yields 1 or 2. Case 3 below
                // is not reached from here, and case 0 applies only before the first draw.
                currentRandomType_ = UnityEngine.Random.Range(1, 3); // the random types we want
                currentRandomAngle_ = 0f;
                // Random.Range(0, 2) is 0 or 1, so the factor is -1 or +1. With min 2 and max 6,
                // for example, the target might be -4.3. The angle restarts at 0, so the ring that
                // draws a new curve gets no turn.
                currentRandomAngleTarget_ = (2 * UnityEngine.Random.Range(0, 2) - 1f) * UnityEngine.Random.Range(tubeAngleMin_, tubeAngleMax_);
            }
            else if (currentRandomAngle_ < currentRandomAngleTarget_)
            {
                // Otherwise the angle steps toward the target, clamped so it never overshoots.
                // Going from 0 toward 5 with step 2 gives 2, 4, 5, 5.
                currentRandomAngle_ += tubeAngleStep_;
                if (currentRandomAngle_ > currentRandomAngleTarget_)
                {
                    currentRandomAngle_ = currentRandomAngleTarget_;
                }
            }
            else if (currentRandomAngle_ > currentRandomAngleTarget_)
            {
                currentRandomAngle_ -= tubeAngleStep_;
                if (currentRandomAngle_ < currentRandomAngleTarget_)
                {
                    currentRandomAngle_ = currentRandomAngleTarget_;
                }
            }

            // A new obstacle pattern starts once the line counter reaches the current pattern's
            // length.
            currentConfigLine_++;
            if (currentConfigLine_ >= currentConfigLength_)
            {
                bool nextCollectableIsReverseDistanced = false;

                // check collectable
                if (nextCollectableTerrainNumber_ < endTerrainNumber_)
                {
                    // Reached only when a pattern ends after the scheduled collectable ring has
                    // passed. The schedule moves on by a new distance, and the flag passes that
                    // fact to GetRandomType.
                    collectablesSpawnedInCurrentTerrain_ = 0;
                    previousCollectableTerrainNumber_ = nextCollectableTerrainNumber_;
                    nextCollectableTerrainNumber_ += gameTerrainConfig_.GetNextCollectableTerrainDistance(false);
                    nextCollectableIsReverseDistanced = true;
                }

                currentConfigType_ = gameTerrainConfig_.GetRandomType(endTerrainNumber_, nextCollectableIsReverseDistanced);

                currentConfigLength_ = gameTerrainConfig_.GetTypeLength(currentConfigType_);
                currentConfigLine_ = 0;

                int oldStart = currentConfigStartPosition_;
                // Re-rolls until the offset differs from the last one; offsets are even, 0 to 14.
                while (currentConfigStartPosition_ == oldStart)
                {
                    currentConfigStartPosition_ = UnityEngine.Random.Range(0, TERRAIN_EDGE_NUMBER_HALF) * 2;
                }
            }

            // currentRandomRadius_ is set only in ResetTerrain, so rings built here end at radius
            // 5.
            myTerrainRingElement.radiusEnd_ = currentRandomRadius_;
            switch (currentRandomType_)
            {
                case 0:
                    break;
                case 1: // angle X axis up/down
                    // Pre-multiplying applies the turn about the world axis rather than the ring's
                    // own axis. Euler(0, a, 0) turns about Y.
                    Quaternion myAngleChange0 = Quaternion.Euler(0, currentRandomAngle_, 0);
                    myTerrainRingElement.rotationEnd_ = myAngleChange0 * myTerrainRingElement.rotationEnd_;
                    break;
                case 2: // angle Y azis left/right
                    // Euler(a, 0, 0) turns about X.
                    Quaternion myAngleChange1 = Quaternion.Euler(currentRandomAngle_, 0, 0);
                    myTerrainRingElement.rotationEnd_ = myAngleChange1 * myTerrainRingElement.rotationEnd_;
                    break;
                case 3:  // angle Z axis world angle
                    Quaternion myAngleChange2 = Quaternion.Euler(0, 0, currentRandomAngle_);
                    myTerrainRingElement.rotationEnd_ = myAngleChange2 * myTerrainRingElement.rotationEnd_;
                    break;
            }

            myTerrainRingElement.width_ = TERRAIN_WIDTH;
            // The ring's end is its start moved 4 units along the end rotation's forward
            // direction.
            Vector3 myDirection = myTerrainRingElement.rotationEnd_ * Vector3.forward;
            myTerrainRingElement.positionEnd_ += myDirection * myTerrainRingElement.width_;

            // create ring objects
            GameObject myObject = null;
            GameTerrainElement myGameTerrainElement = null;
            GameCollectable myGameCollectable = null;
            GameObject myPrefab = null;

            int collectablesSpawnedInCurrentRing = 0;

            GameObject prefab = null;

            TerrainRingElement deleteTerrainRingElement = null;
            if (_deleteTerrainNumber >= 0)
            {
                // The ring about to be deleted offers its segment instances for reuse.
                deleteTerrainRingElement = GetTerrainRingElement(_deleteTerrainNumber);
            }

            Vector3 cameraPosition = MenuFlow.Instance.GetCameraPosition();
            for (int j = 0; j < TERRAIN_EDGE_NUMBER; j++)
            {
                // The pattern column is offset by currentConfigStartPosition_ and wraps at 16.
                // With offset 6, slot 12 reads column 2.
                prefab = gameTerrainConfig_.GetPrefab(endTerrainNumber_, currentConfigType_, currentConfigLine_, (currentConfigStartPosition_ + j) % TERRAIN_EDGE_NUMBER);

                myGameTerrainElement = prefab.GetComponent<GameTerrainElement>();
                myPrefab = null;
                if (deleteTerrainRingElement != null)
                {
                    // Linear search for an instance with the same element id. Taking it nulls the
                    // old slot, so the DeleteTerrain call at the end does not release it to the
                    // pool.
                    for (int i = 0; i < deleteTerrainRingElement.gameTerrainElements_.Length; i++)
                    {
                        if (deleteTerrainRingElement.gameTerrainElements_[i] != null &&
                            deleteTerrainRingElement.gameTerrainElements_[i].id_ == myGameTerrainElement.id_)
                        {
                            myGameTerrainElement = deleteTerrainRingElement.gameTerrainElements_[i];
                            myPrefab = myGameTerrainElement.gameObject;
                            deleteTerrainRingElement.gameTerrainElements_[i] = null;
                            break;
                        }
                    }
                }
                if (myPrefab == null)
                {
                    // No reusable instance was found, so a pooled one is spawned and parented
                    // under this terrain.
                    myPrefab = PoolManager.SpawnObject(prefab);
                    myGameTerrainElement = myPrefab.GetComponent<GameTerrainElement>();
                    myPrefab.transform.SetParent(transform);
                }
                myTerrainRingElement.gameTerrainElements_[j] = myGameTerrainElement;
                myGameTerrainElement.SetTerrainPosition(cameraPosition, j, TERRAIN_EDGE_NUMBER, myTerrainRingElement.positionStart_, myTerrainRingElement.positionEnd_, myTerrainRingElement.rotationStart_, myTerrainRingElement.rotationEnd_, myTerrainRingElement.radiusStart_, myTerrainRingElement.radiusEnd_, 0);
                // Queued only if SetTerrainPosition left the element animating.
                AddAnimateTerrainElement(myGameTerrainElement);

                prefab = gameTerrainConfig_.GetCollectablePrefab(endTerrainNumber_, currentConfigType_, currentConfigLine_, (currentConfigStartPosition_ + j) % TERRAIN_EDGE_NUMBER);
                if (prefab != null)
                {
                    // we want to spawn Collectable
                    bool checkSpawnCollectable = false;

                    switch (gameTerrainConfig_.collectableType_)
                    {
                        case GameTerrainConfig.CollectableType.ALL:
                            checkSpawnCollectable = true;
                            break;
                        // FIRST: only the first collectable since the count was last reset.
                        case GameTerrainConfig.CollectableType.FIRST:
                            if (collectablesSpawnedInCurrentTerrain_ == 0)
                                checkSpawnCollectable = true;
                            break;
                        // FIRST_RING: every collectable of the first ring that spawns any, then
                        // none. If that ring spawns 3, the terrain count is 3, and the next ring's
                        // count of 0 never matches it.
                        case GameTerrainConfig.CollectableType.FIRST_RING:
                            if (collectablesSpawnedInCurrentTerrain_ == 0 ||
                                collectablesSpawnedInCurrentRing == collectablesSpawnedInCurrentTerrain_)
                                checkSpawnCollectable = true;
                            break;
                    }

                    if (checkSpawnCollectable)
                    {
                        ++collectablesSpawnedInCurrentTerrain_;
                        ++collectablesSpawnedInCurrentRing;
                        myPrefab = PoolManager.SpawnObject(prefab);
                        myGameCollectable = myPrefab.GetComponent<GameCollectable>();
                        myPrefab.transform.SetParent(transform);
                        myGameCollectable.SetCollectablePosition(j, TERRAIN_EDGE_NUMBER, myTerrainRingElement.positionStart_, myTerrainRingElement.positionEnd_, myTerrainRingElement.rotationStart_, myTerrainRingElement.rotationEnd_, myTerrainRingElement.radiusStart_, myTerrainRingElement.radiusEnd_);

                        myTerrainRingElement.gameCollectables_[j] = myGameCollectable;
                    }
                }
            }

            myTerrainRingElement.currentAngle_ = currentRandomAngle_;
            myTerrainRingElement.currentAngleTarget_ = currentRandomAngleTarget_;

            // The pattern type is stored as the ring's prefabId_, which MoveForward later
            // publishes.
            AddGameTerrainWithId(endTerrainNumber_, currentConfigType_, myTerrainRingElement);
            previousTerrainPositionEnd_ = myTerrainRingElement.positionEnd_;
            previousTerrainRotationEnd_ = myTerrainRingElement.rotationEnd_;
            previousTerrainRadiusEnd_ = myTerrainRingElement.radiusEnd_;
            endTerrainNumber_++;
            activeTerrainNumber_++;

            // The background follows the end of the newest ring.
            terrainBackground_.position = previousTerrainPositionEnd_;
            terrainBackground_.rotation = previousTerrainRotationEnd_;

            // Deletion comes last, so the reused elements have already left the old ring's slots.
            if (_deleteTerrainNumber >= 0)
            {
                DeleteTerrain(_deleteTerrainNumber);
            }
        }

        /// <summary>
        /// Linear scan over the active rings from the oldest, at most 40. It returns null for an id
        /// that is not currently active.
        /// </summary>
        public TerrainRingElement GetTerrainRingElement(int _id)
        {
            TerrainRingElement myTerrainRingElement = null;
            int myRingId = 0;
            int maxTerrains = gameTerrain_.Length;
            for (int i = 0; i < activeTerrainNumber_; i++)
            {
                myRingId = (gameTerrainArrayStartPosition_ + i) % maxTerrains;
                myTerrainRingElement = gameTerrain_[myRingId];
                if (myTerrainRingElement.id_ == _id)
                {
                    return myTerrainRingElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a ring-space position to a world position and rotation for a ring at the origin
        /// facing forward. x is an angle in degrees around the forward axis, y an offset along the
        /// rotated up axis, and z the depth. Example: x = 0, y = -4.5, z = 2 gives (0, -4.5, 2)
        /// with identity rotation.
        /// </summary>
        public void SetPositionInRing(Vector3 _positionInRing, out Vector3 _outPosition, out Quaternion _outQuaternion)
        {
            Vector3 myStatingPosition = Vector3.zero;
            myStatingPosition.z = _positionInRing.z;
            Quaternion myStartingQuaternion = Quaternion.identity;

            Quaternion myAngle = Quaternion.AngleAxis(_positionInRing.x, myStartingQuaternion * Vector3.forward);
            myStartingQuaternion = myAngle * myStartingQuaternion;

            _outPosition = myStatingPosition + myStartingQuaternion * (_positionInRing.y * Vector3.up);
            _outQuaternion = myStartingQuaternion;
        }

        /// <summary>
        /// Advances the cube by speed times time and rolls over into later rings, extending the
        /// tube as it goes. It then places the cube on the interpolated ring pose, applies fall
        /// speed and, while the cube is alive or in menu start, runs collision.
        /// </summary>
        public void MoveForward(GameCube _gameCube, float _moveForward, float _time)
        {
            TerrainRingElement terrainRingElement = GetTerrainRingElement(_gameCube.ringPosition_);
            if (terrainRingElement == null)
                return;

            _gameCube.positionInRing_.z += _moveForward * _time;
            _gameCube.distance_ += _moveForward * _time;

            // Surplus depth carries into the following rings, so a large step can cross several.
            // Width 4 with z going from 3.5 to 4.5 leaves 0.5 in the next ring.
            while (_gameCube.positionInRing_.z >= terrainRingElement.width_)
            {
                _gameCube.positionInRing_.z -= terrainRingElement.width_;

                _gameCube.ringPosition_++;
                // Keeps the cube at most five rings past the oldest. With the oldest at 10,
                // entering ring 16 creates a new ring and deletes ring 10.
                if (_gameCube.ringPosition_ > startTerrainNumber_ + TERRAIN_EDGE_NUMBER_HALF - 3) // start to DELETE terrain
                {
                    CreateNextTerrain(startTerrainNumber_);
                }

                terrainRingElement = GetTerrainRingElement(_gameCube.ringPosition_);
                if (terrainRingElement == null)
                    return;
            }

            if (_gameCube.IsAlive() || _gameCube.IsMenuStart())
            {
                _gameCube.EventChangeCurrentAngle(terrainRingElement.currentAngle_, terrainRingElement.currentAngleTarget_, tubeAngleMin_, tubeAngleMax_);
            }
            // Fraction through the ring, from 0 at its start to just under 1 at its end.
            float myLerp = _gameCube.positionInRing_.z / terrainRingElement.width_;
            _gameCube.terrainPosition_ = (1f - myLerp) * terrainRingElement.positionStart_ + myLerp * terrainRingElement.positionEnd_;
            _gameCube.terrainRotation_ = Quaternion.Slerp(terrainRingElement.rotationStart_, terrainRingElement.rotationEnd_, myLerp);

            // The angle x spins the cube around the tube's local forward axis.
            Quaternion myAngle = Quaternion.AngleAxis(_gameCube.positionInRing_.x, _gameCube.terrainRotation_ * Vector3.forward);
            _gameCube.terrainRotation_ = myAngle * _gameCube.terrainRotation_;

            // The radius is interpolated the same way and sets the wall depth used by collision.
            float myRadius = (1f - myLerp) * terrainRingElement.radiusStart_ + myLerp * terrainRingElement.radiusEnd_;

            // The cube sits at offset y along the rotated up axis from the ring's centre line; a y
            // near -radius lies on the wall. The fall speed is added to y after this, so it shows
            // on the next call.
            _gameCube.transform.position = _gameCube.terrainPosition_ + _gameCube.terrainRotation_ * (_gameCube.positionInRing_.y * Vector3.up);
            _gameCube.transform.rotation = _gameCube.terrainRotation_;

            // change GameCube position inside the terrain
            _gameCube.positionInRing_.y += _gameCube.speedDown_ * _time;

            if (_gameCube.IsAlive() || _gameCube.IsMenuStart())
            {
                // Publishes the pattern type of the ring the cube is in.
                activeGameTerrainPrefabId_ = terrainRingElement.prefabId_;
                CollideGameCubeWithTerrain(_gameCube, myRadius);
                CollideGameCubeWithCollectables(_gameCube);
            }
        }

        /// <summary>
        /// Finds the segment nearest the cube, keeping the lower index on ties. It returns that
        /// segment only if it touches a sphere of the cube's radius, and null otherwise or when the
        /// ring is not active.
        /// </summary>
        GameTerrainElement GetTerrainElementCollision(GameCube _gameCube)
        {
            TerrainRingElement terrainRingElement = GetTerrainRingElement(_gameCube.ringPosition_);
            if (terrainRingElement == null)
                return null;

            Vector3 terrainUp = _gameCube.transform.up;

            int terrainId = 0;
            float minimumDistance = terrainRingElement.gameTerrainElements_[terrainId].GetDistanceFromPosition(_gameCube.transform.position);
            for (int i = 1; i < TERRAIN_EDGE_NUMBER; i++)
            {
                float myDistance = terrainRingElement.gameTerrainElements_[i].GetDistanceFromPosition(_gameCube.transform.position);
                if (minimumDistance > myDistance)
                {
                    minimumDistance = myDistance;
                    terrainId = i;
                }
            }

            if (terrainRingElement.gameTerrainElements_[terrainId].ColideWithSphere(_gameCube.transform.position, terrainUp, _gameCube.radius_))
            {
                return terrainRingElement.gameTerrainElements_[terrainId];
            }

            return null;
        }

        /// <summary>
        /// Checks both the current ring and the next one, because a cube near a ring's end can
        /// overlap collectables just ahead.
        /// </summary>
        public void CollideGameCubeWithCollectables(GameCube _gameCube)
        {
            TerrainRingElement terrainRingElement = GetTerrainRingElement(_gameCube.ringPosition_);
            if (terrainRingElement == null)
                return;

            for (int i = 0; i < TERRAIN_EDGE_NUMBER; i++)
            {
                if (terrainRingElement.gameCollectables_[i] != null &&
                    terrainRingElement.gameCollectables_[i].CheckCollision(_gameCube))
                {
                    _gameCube.CollideWithCollectable(terrainRingElement.gameCollectables_[i]);
                }
            }

            // check collectables in next terrain
            terrainRingElement = GetTerrainRingElement(_gameCube.ringPosition_ + 1);
            if (terrainRingElement == null)
                return;

            for (int i = 0; i < TERRAIN_EDGE_NUMBER; i++)
            {
                if (terrainRingElement.gameCollectables_[i] != null &&
                    terrainRingElement.gameCollectables_[i].CheckCollision(_gameCube))
                {
                    _gameCube.CollideWithCollectable(terrainRingElement.gameCollectables_[i]);
                }
            }
        }

        /// <summary>
        /// Probes three points around the cube against the segment under it and its neighbours. The
        /// result decides between death, falling and being held on the wall, and the cube falls
        /// whenever it has sunk past the wall radius.
        /// </summary>
        public void CollideGameCubeWithTerrain(GameCube _gameCube, float _radius)
        {
            TerrainRingElement terrainRingElement = GetTerrainRingElement(_gameCube.ringPosition_);
            if (terrainRingElement == null)
                return;

            // Maps the angle to a segment: x = 0 gives (int)(0.5) = 0, minus 4, which wraps to 12;
            // x = 90 gives (int)(4.5) - 4 = 0. The cast truncates toward zero, and only one wrap
            // is applied.
            int terrainId = (int)((_gameCube.positionInRing_.x + TERRAIN_EDGE_ANGLE * 0.5f) / TERRAIN_EDGE_ANGLE);
            terrainId -= 4;
            if (terrainId < 0)
            {
                terrainId += TERRAIN_EDGE_NUMBER;
            }

            Vector3 gameCubeCenter = _gameCube.transform.position;
            Vector3 gameCubeUp = _gameCube.transform.up;
            Vector3 gameCubeRight = _gameCube.transform.right;
            Vector3 gameCubeForward = _gameCube.transform.forward;

            // The neighbours on either side wrap around the 16 segments.
            int terrainIdLeft = terrainId - 1;
            if (terrainIdLeft < 0)
            {
                terrainIdLeft += TERRAIN_EDGE_NUMBER;
            }
            int terrainIdRight = terrainId + 1;
            if (terrainIdRight >= TERRAIN_EDGE_NUMBER)
            {
                terrainIdRight -= TERRAIN_EDGE_NUMBER;
            }

            // The three probes sit at 0.75 of the cube radius to its left, right and front.
            float myGameCubePart = _gameCube.radius_ * 0.75f;
            Vector3 posLeftSide = gameCubeCenter - gameCubeRight * myGameCubePart;
            Vector3 posRightSide = gameCubeCenter + gameCubeRight * myGameCubePart;
            Vector3 posFrontSide = gameCubeCenter + gameCubeForward * myGameCubePart;

            GameTerrainElement.ElementType elementLeft0 = GameTerrainElement.ElementType.UNKNOWN;
            GameTerrainElement.ElementType elementRight0 = GameTerrainElement.ElementType.UNKNOWN;
            GameTerrainElement.ElementType elementLeft1 = GameTerrainElement.ElementType.UNKNOWN;
            GameTerrainElement.ElementType elementRight1 = GameTerrainElement.ElementType.UNKNOWN;
            GameTerrainElement.ElementType elementFront = GameTerrainElement.ElementType.UNKNOWN;
            // elementLeft0 and elementRight0 record what the left probe touches on the left
            // neighbour and on the centre segment. elementLeft1 and elementRight1 record the same
            // for the right probe on the right neighbour and the centre. UNKNOWN means no contact.
            if (terrainRingElement.gameTerrainElements_[terrainIdLeft].ColideWithSphere(posLeftSide, gameCubeUp, _gameCube.radius_))
            {
                elementLeft0 = terrainRingElement.gameTerrainElements_[terrainIdLeft].elementType_;
            }
            if (terrainRingElement.gameTerrainElements_[terrainId].ColideWithSphere(posLeftSide, gameCubeUp, _gameCube.radius_))
            {
                elementRight0 = terrainRingElement.gameTerrainElements_[terrainId].elementType_;
            }
            if (terrainRingElement.gameTerrainElements_[terrainIdRight].ColideWithSphere(posRightSide, gameCubeUp, _gameCube.radius_))
            {
                elementLeft1 = terrainRingElement.gameTerrainElements_[terrainIdRight].elementType_;
            }
            if (terrainRingElement.gameTerrainElements_[terrainId].ColideWithSphere(posRightSide, gameCubeUp, _gameCube.radius_))
            {
                elementRight1 = terrainRingElement.gameTerrainElements_[terrainId].elementType_;
            }
            // A front probe past the ring's end tests the same segment index in the next ring. If
            // that ring is not active, the method returns with no response at all.
            if (_gameCube.positionInRing_.z + myGameCubePart >= terrainRingElement.width_)
            {
                TerrainRingElement terrainRingElementFront = GetTerrainRingElement(_gameCube.ringPosition_ + 1);
                if (terrainRingElementFront == null)
                    return;

                if (terrainRingElementFront.gameTerrainElements_[terrainId].ColideWithSphere(posFrontSide, gameCubeUp, _gameCube.radius_))
                {
                    elementFront = terrainRingElementFront.gameTerrainElements_[terrainId].elementType_;
                }
            }
            else
            if (terrainRingElement.gameTerrainElements_[terrainId].ColideWithSphere(posFrontSide, gameCubeUp, _gameCube.radius_))
            {
                elementFront = terrainRingElement.gameTerrainElements_[terrainId].elementType_;
            }

            // ENEMY is tested before every other result. Contacts between the side probes and the
            // centre segment are not part of this test.
            if (elementFront == GameTerrainElement.ElementType.ENEMY ||
                elementLeft0 == GameTerrainElement.ElementType.ENEMY ||
                elementLeft1 == GameTerrainElement.ElementType.ENEMY)
            {
                // Example: radius 5, cube radius 0.5 and y = -4.7 give -5.2 < -5, so y is pinned
                // to -4.5 and the cube dies.
                if (_gameCube.positionInRing_.y - _gameCube.radius_ < -_radius)
                {
                    _gameCube.positionInRing_.y = -_radius + _gameCube.radius_;
                    _gameCube.speedDown_ = 0f;
                    _gameCube.StartDead();
                }
            }
            else if (
                elementFront == GameTerrainElement.ElementType.EMPTY &&
                elementLeft0 == GameTerrainElement.ElementType.EMPTY &&
                elementLeft1 == GameTerrainElement.ElementType.EMPTY
                || (
                elementFront == GameTerrainElement.ElementType.EMPTY &&
                elementRight0 == GameTerrainElement.ElementType.EMPTY &&
                elementLeft1 == GameTerrainElement.ElementType.EMPTY
                ) || (
                elementFront == GameTerrainElement.ElementType.EMPTY &&
                elementRight0 == GameTerrainElement.ElementType.EMPTY &&
                elementRight1 == GameTerrainElement.ElementType.EMPTY
                ) || (
                elementFront == GameTerrainElement.ElementType.EMPTY &&
                elementLeft0 == GameTerrainElement.ElementType.EMPTY &&
                elementRight1 == GameTerrainElement.ElementType.EMPTY
                ))
            {
                // The cube falls when the front probe touches an EMPTY segment and each side probe
                // touches EMPTY on at least one of its two segments. UNKNOWN does not count as
                // EMPTY.
                _gameCube.StartFalling();
            }
            else if (
                elementFront == GameTerrainElement.ElementType.ROCK ||
                elementLeft0 == GameTerrainElement.ElementType.ROCK ||
                elementLeft1 == GameTerrainElement.ElementType.ROCK
                )
            {
                // ROCK holds the cube on the wall without killing it.
                if (_gameCube.positionInRing_.y - _gameCube.radius_ < -_radius)
                {
                    _gameCube.positionInRing_.y = -_radius + _gameCube.radius_;
                    _gameCube.speedDown_ = 0f;
                }
            }

            // A cube below the wall that no ENEMY or ROCK pinned starts falling. After pinning, y
            // equals -radius plus the cube radius, so for a positive cube radius this test does
            // not trigger.
            if (_gameCube.positionInRing_.y < -_radius)
            {
                _gameCube.StartFalling();
            }
        }

        public void SetCamera(GameCamera _gameCamera, GameCube _gameCube, float _distance, float _time)
        {
        }
    }
}
