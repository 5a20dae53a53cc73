/*
 * Drives one ground enemy that sits on a map tile. Each Think call first advances the enemy's own
 * shots, missiles and small explosions, and then fires at the player according to the enemy's type
 * once its cooldown has run out and the player is within view range. Positions come from the
 * LevelManager passed to Prepare, so Prepare must run before Think, and mapTileItemIndex must
 * point at the enemy's tile. A projectile that gets within 8 units across and 4 in height of the
 * player destroys the player, and one that times out leaves a small explosion. Unprepare hides and
 * releases everything the enemy still owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MiraTro
{
    public class GroundEnemy
    {
        /// <summary>
        /// Set only by Prepare; every update method dereferences it, so calling Think before
        /// Prepare throws.
        /// </summary>
        private LevelManager myLevelManager = null;

        public GroundEnemyType Type = GroundEnemyType.None;
        /// <summary>
        /// Cooldown counted in Think calls: at zero the enemy may check range and fire, and at any
        /// other value it is only decremented once per call.
        /// </summary>
        public int LastShotCounter = 0;
        /// <summary>
        /// Value the cooldown restarts from. With 300, an enemy that reloads on call n makes 300
        /// decrements and next checks range on call n+301.
        /// </summary>
        public int MaxShotCounter = 300;

        /// <summary>
        /// Index of the enemy's own tile in the level manager's MapTileItems; the default -1 is not
        /// a usable index, so it must be assigned before Think.
        /// </summary>
        public int mapTileItemIndex = -1;
        /// <summary>
        /// Planar distance within which the player triggers a shot; at the default 0 the player
        /// would have to be exactly on the aim point.
        /// </summary>
        public float ViewRange = 0.0f;

        /// <summary>
        /// Projectiles and explosions owned by this enemy; each list is walked backwards so
        /// RemoveAt does not skip entries.
        /// </summary>
        private List<EnemyShot> shots = new List<EnemyShot>();
        private List<EnemyMissile> missiles = new List<EnemyMissile>();
        private List<SmallExplosion> smallExplosions = new List<SmallExplosion>();

        public GroundEnemy()
        {
            this.Type = GroundEnemyType.None;
            this.LastShotCounter = 0;
            this.MaxShotCounter = 300;
            this.mapTileItemIndex = -1;
            this.ViewRange = 0.0f;
        }
        /// <summary>
        /// Existing projectiles are updated before the firing decision, so a shot spawned in this
        /// call first moves on the next call. Explosions are updated after shots and missiles, so
        /// one spawned by an expiring projectile is shown in the same call.
        /// </summary>
        public void Think()
        {
            this.UpdateShotBasedOnMapCenterPosition();
            this.UpdateMissileBasedOnMapCenterPosition();
            this.UpdateSmallExplosionBasedOnMapCenterPosition();

            // The aim point is the tile position shifted by (8,12); shots start here and range is
            // measured from here. For example, a tile at (100,50) gives an aim point of (108,62).
            Vector2 enemyMapPos = this.myLevelManager.MapTileItems[this.mapTileItemIndex].Position + new Vector2(8.0f, 12.0f);
            float enemyMapHeight = this.myLevelManager.MapTileItems[this.mapTileItemIndex].Height;

            // Only the planar distance counts toward range; the height difference is ignored here
            // but enters the aim vector below.
            Vector2 newDirection = this.myLevelManager.PlayerOffsetMapPosition - enemyMapPos;
            float playerDistance = newDirection.Length();

            if(this.LastShotCounter == 0)
            {
                if (playerDistance <= this.ViewRange)
                {
                    // The cooldown restarts as soon as the player is in range, even if no branch
                    // below matches the type and side, so an enemy whose side check fails still
                    // waits a full cycle.
                    this.LastShotCounter = this.MaxShotCounter;
                    // Each turret fires only into one quadrant around its aim point. Turret1 needs
                    // the player at a smaller or equal X and a larger or equal Y: with the aim
                    // point at (108,62), a player at (90,80) is fired on and a player at (120,80)
                    // is not.
                    if (this.Type == GroundEnemyType.Turret1 && enemyMapPos.X >= this.myLevelManager.PlayerOffsetMapPosition.X && enemyMapPos.Y <= this.myLevelManager.PlayerOffsetMapPosition.Y)
                    {
                        // Aim is the normalized 3D vector to the player, split into a planar
                        // direction and a vertical component. An offset of (-18,18) with equal
                        // heights gives about (-0.707,0.707,0). Whenever the heights differ, the
                        // planar part is shorter than one.
                        Vector3 aim = new Vector3(this.myLevelManager.PlayerOffsetMapPosition.X - enemyMapPos.X, this.myLevelManager.PlayerOffsetMapPosition.Y - enemyMapPos.Y, this.myLevelManager.PlayerMapHeight - enemyMapHeight);
                        aim.Normalize();
                        Vector2 aimDirection = new Vector2(aim.X, aim.Y);
                        float aimHeight = aim.Z;
                        // Shot speed is 1 scaled by the level progress factor.
                        this.SpawnShot(enemyMapPos, enemyMapHeight, aimDirection, aimHeight, 1.0f * this.myLevelManager.MyManager.GetLevelProgressSpeedFactor());
                        if (this.myLevelManager.MyGame.SfxOn) { this.myLevelManager.MyGame.EnemyFireShotSound.Play(); }
                    }
                    else if (this.Type == GroundEnemyType.Turret2 && enemyMapPos.X >= this.myLevelManager.PlayerOffsetMapPosition.X && enemyMapPos.Y >= this.myLevelManager.PlayerOffsetMapPosition.Y)
                    {
                        // Turret2 is reached only with the player's X and Y both at or below the
                        // aim point's.
                        Vector3 aim = new Vector3(this.myLevelManager.PlayerOffsetMapPosition.X - enemyMapPos.X, this.myLevelManager.PlayerOffsetMapPosition.Y - enemyMapPos.Y, this.myLevelManager.PlayerMapHeight - enemyMapHeight);
                        aim.Normalize();
                        Vector2 aimDirection = new Vector2(aim.X, aim.Y);
                        float aimHeight = aim.Z;
                        this.SpawnShot(enemyMapPos, enemyMapHeight, aimDirection, aimHeight, 1.0f * this.myLevelManager.MyManager.GetLevelProgressSpeedFactor());
                        if (this.myLevelManager.MyGame.SfxOn) { this.myLevelManager.MyGame.EnemyFireShotSound.Play(); }
                    }
                    else if (this.Type == GroundEnemyType.Turret3 && enemyMapPos.X <= this.myLevelManager.PlayerOffsetMapPosition.X && enemyMapPos.Y <= this.myLevelManager.PlayerOffsetMapPosition.Y)
                    {
                        // Turret3 is reached only with the player's X and Y both at or above the
                        // aim point's.
                        Vector3 aim = new Vector3(this.myLevelManager.PlayerOffsetMapPosition.X - enemyMapPos.X, this.myLevelManager.PlayerOffsetMapPosition.Y - enemyMapPos.Y, this.myLevelManager.PlayerMapHeight - enemyMapHeight);
                        aim.Normalize();
                        Vector2 aimDirection = new Vector2(aim.X, aim.Y);
                        float aimHeight = aim.Z;
                        this.SpawnShot(enemyMapPos, enemyMapHeight, aimDirection, aimHeight, 1.0f * this.myLevelManager.MyManager.GetLevelProgressSpeedFactor());
                        if (this.myLevelManager.MyGame.SfxOn) { this.myLevelManager.MyGame.EnemyFireShotSound.Play(); }
                    }
                    else if (this.Type == GroundEnemyType.Turret4 && enemyMapPos.X <= this.myLevelManager.PlayerOffsetMapPosition.X && enemyMapPos.Y >= this.myLevelManager.PlayerOffsetMapPosition.Y)
                    {
                        // Turret4 is reached only with the player at a larger or equal X and a
                        // smaller or equal Y.
                        Vector3 aim = new Vector3(this.myLevelManager.PlayerOffsetMapPosition.X - enemyMapPos.X, this.myLevelManager.PlayerOffsetMapPosition.Y - enemyMapPos.Y, this.myLevelManager.PlayerMapHeight - enemyMapHeight);
                        aim.Normalize();
                        Vector2 aimDirection = new Vector2(aim.X, aim.Y);
                        float aimHeight = aim.Z;
                        this.SpawnShot(enemyMapPos, enemyMapHeight, aimDirection, aimHeight, 1.0f * this.myLevelManager.MyManager.GetLevelProgressSpeedFactor());
                        if (this.myLevelManager.MyGame.SfxOn) { this.myLevelManager.MyGame.EnemyFireShotSound.Play(); }
                    }
                    else if (this.Type == GroundEnemyType.Bunker1 && enemyMapPos.X >= this.myLevelManager.PlayerOffsetMapPosition.X)
                    {
                        // Bunker1 needs only the player's X at or below the aim point's, and it
                        // fires a three-shot spread. The side aims shift the target by (-16,-8)
                        // and (+16,+8) before normalizing, so the spread narrows as the player
                        // gets farther away.
                        Vector3 leftAim = new Vector3(this.myLevelManager.PlayerOffsetMapPosition.X - enemyMapPos.X - 16.0f, this.myLevelManager.PlayerOffsetMapPosition.Y - enemyMapPos.Y - 8.0f, this.myLevelManager.PlayerMapHeight - enemyMapHeight);
                        leftAim.Normalize();
                        Vector3 aim = new Vector3(this.myLevelManager.PlayerOffsetMapPosition.X - enemyMapPos.X, this.myLevelManager.PlayerOffsetMapPosition.Y - enemyMapPos.Y, this.myLevelManager.PlayerMapHeight - enemyMapHeight);
                        aim.Normalize();
                        Vector3 rightAim = new Vector3(this.myLevelManager.PlayerOffsetMapPosition.X - enemyMapPos.X + 16.0f, this.myLevelManager.PlayerOffsetMapPosition.Y - enemyMapPos.Y + 8.0f, this.myLevelManager.PlayerMapHeight - enemyMapHeight);
                        rightAim.Normalize();
                        Vector2 leftDirection = new Vector2(leftAim.X, leftAim.Y);
                        Vector2 aimDirection = new Vector2(aim.X, aim.Y);
                        Vector2 rightDirection = new Vector2(rightAim.X, rightAim.Y);
                        // All three shots reuse the centre aim's vertical component rather than
                        // their own.
                        float aimHeight = aim.Z;
                        this.SpawnShot(enemyMapPos, enemyMapHeight, leftDirection, aimHeight, 1.0f * this.myLevelManager.MyManager.GetLevelProgressSpeedFactor());
                        this.SpawnShot(enemyMapPos, enemyMapHeight, aimDirection, aimHeight, 1.0f * this.myLevelManager.MyManager.GetLevelProgressSpeedFactor());
                        this.SpawnShot(enemyMapPos, enemyMapHeight, rightDirection, aimHeight, 1.0f * this.myLevelManager.MyManager.GetLevelProgressSpeedFactor());
                        // One sound plays for the whole volley.
                        if (this.myLevelManager.MyGame.SfxOn) { this.myLevelManager.MyGame.EnemyFireShotSound.Play(); }
                    }
                    else if (this.Type == GroundEnemyType.RocketLauncher1 && enemyMapPos.X >= this.myLevelManager.PlayerOffsetMapPosition.X)
                    {
                        // RocketLauncher1 also needs only the player's X at or below the aim
                        // point's. The missile starts along the initial aim at a quarter of shot
                        // speed, and its later path depends on Move, which is given the player's
                        // position on every update.
                        Vector3 aim = new Vector3(this.myLevelManager.PlayerOffsetMapPosition.X - enemyMapPos.X, this.myLevelManager.PlayerOffsetMapPosition.Y - enemyMapPos.Y, this.myLevelManager.PlayerMapHeight - enemyMapHeight);
                        aim.Normalize();
                        Vector2 aimDirection = new Vector2(aim.X, aim.Y);
                        float aimHeight = aim.Z;
                        this.SpawnMissile(enemyMapPos, enemyMapHeight, aimDirection, aimHeight, 0.25f * this.myLevelManager.MyManager.GetLevelProgressSpeedFactor());
                        if (this.myLevelManager.MyGame.SfxOn) { this.myLevelManager.MyGame.EnemyFireMissileSound.Play(); }
                    }
                }
            }
            else { this.LastShotCounter--; }
        }

        /// <summary>
        /// Creates a shot at the aim point and marks it playing so the update loop moves it.
        /// LifetimeFrames is not set here, so it starts at whatever EnemyShot gives it.
        /// </summary>
        private void SpawnShot(Vector2 mapPosition, float mapHeight, Vector2 newDirection, float newHeight, float newSpeed)
        {
            EnemyShot aShot = new EnemyShot();
            aShot.PrepareItem(this.myLevelManager.MyGame);
            aShot.SetPosition(mapPosition);
            aShot.SetHeight(mapHeight);
            aShot.IsPlaying = true;
            aShot.DirectionUnitVector = newDirection;
            aShot.HeightUnitValue = newHeight;
            aShot.Speed = newSpeed;
            shots.Add(aShot);
        }
        /// <summary>
        /// On each call, every playing shot is moved, its sprite is placed relative to the player
        /// and the screen anchor, and its lifetime drops by one. A shot that reaches zero is
        /// released and leaves a small explosion; any other shot is tested against the player.
        /// Shots whose IsPlaying is false stay in the list untouched.
        /// </summary>
        private void UpdateShotBasedOnMapCenterPosition()
        {
            if(this.shots.Count <= 0) { return; }
            for(int i = this.shots.Count-1; i >= 0; i--)
            {
                EnemyShot aShot = this.shots[i];
                if(aShot.IsPlaying)
                {
                    aShot.Move();
                    aShot.UpdateBasedOnMapCenterPosition(this.myLevelManager.PlayerMapPosition, this.myLevelManager.MapScreenCenterAnchorPosition);
                    aShot.Show(true);
                    aShot.LifetimeFrames--;
                    if(aShot.LifetimeFrames <= 0)
                    {
                        aShot.Show(false);
                        aShot.IsPlaying = false;
                        aShot.UnprepareItem();
                        this.shots.RemoveAt(i);
                        // An expired shot cannot hit the player in the same call, because the hit
                        // test sits only in the else branch.
                        this.SpawnSmallExplosion(aShot.GetPosition(), aShot.GetHeight());
                    }
                    else
                    {
                        float distance = (this.myLevelManager.PlayerOffsetMapPosition - aShot.GetPosition()).Length();
                        float heightDistance = System.Math.Abs(this.myLevelManager.PlayerMapHeight - aShot.GetHeight());
                        // A hit needs both a planar distance of at most 8 and a height gap of at
                        // most 4. For example, distance 6 with gap 3 hits, while distance 6 with
                        // gap 5 does not.
                        if(distance <= 8.0f && heightDistance <= 4.0f)
                        {
                            aShot.Show(false);
                            aShot.IsPlaying = false;
                            aShot.UnprepareItem();
                            this.shots.RemoveAt(i);
                            this.myLevelManager.DestroyPlayer();
                            // DestroyPlayer unprepares every enemy, which empties this list.
                            break;
                        }
                    }
                }
            }
        }

        private void SpawnMissile(Vector2 mapPosition, float mapHeight, Vector2 newDirection, float newHeight, float newSpeed)
        {
            EnemyMissile aMissile = new EnemyMissile();
            aMissile.PrepareItem(this.myLevelManager.MyGame);
            aMissile.SetPosition(mapPosition);
            aMissile.SetHeight(mapHeight);
            aMissile.IsPlaying = true;
            aMissile.DirectionUnitVector = newDirection;
            aMissile.HeightUnitValue = newHeight;
            aMissile.Speed = newSpeed;
            this.missiles.Add(aMissile);
        }
        /// <summary>
        /// Works like the shot update, except that Move receives the player's position and height.
        /// A missile also expires only when its counter drops below zero, which is one call later
        /// than a shot with the same starting count.
        /// </summary>
        private void UpdateMissileBasedOnMapCenterPosition()
        {
            if(this.missiles.Count <= 0) { return; }
            for(int i = this.missiles.Count-1; i >= 0; i--)
            {
                EnemyMissile aMissile = this.missiles[i];
                if(aMissile.IsPlaying)
                {
                    aMissile.Move(this.myLevelManager.PlayerOffsetMapPosition, this.myLevelManager.PlayerMapHeight);
                    aMissile.UpdateBasedOnMapCenterPosition(this.myLevelManager.PlayerMapPosition, this.myLevelManager.MapScreenCenterAnchorPosition);
                    aMissile.Show(true);
                    aMissile.LifetimeFrames--;
                    if(aMissile.LifetimeFrames < 0)
                    {
                        aMissile.Show(false);
                        aMissile.IsPlaying = false;
                        aMissile.UnprepareItem();
                        this.missiles.RemoveAt(i);
                        this.SpawnSmallExplosion(aMissile.GetPosition(), aMissile.GetHeight());
                    }
                    else
                    {
                        float distance = (this.myLevelManager.PlayerOffsetMapPosition - aMissile.GetPosition()).Length();
                        float heightDistance = System.Math.Abs(this.myLevelManager.PlayerMapHeight - aMissile.GetHeight());
                        if(distance <= 8.0f && heightDistance <= 4.0f)
                        {
                            aMissile.Show(false);
                            aMissile.IsPlaying = false;
                            aMissile.UnprepareItem();
                            this.missiles.RemoveAt(i);
                            this.myLevelManager.DestroyPlayer();
                            // Leaves the loop as soon as the player is destroyed, so the remaining
                            // missiles are not touched in this call.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a position and height are set; how long the explosion plays is left to
        /// SmallExplosion.
        /// </summary>
        private void SpawnSmallExplosion(Vector2 mapPosition, float mapHeight)
        {
            SmallExplosion anExplosion = new SmallExplosion();
            anExplosion.PrepareItem(this.myLevelManager.MyGame);
            anExplosion.SetPosition(mapPosition);
            anExplosion.SetHeight(mapHeight);
            anExplosion.IsPlaying = true;
            this.smallExplosions.Add(anExplosion);
        }
        /// <summary>
        /// This loop never clears IsPlaying itself. An explosion is hidden, released and removed
        /// only after that flag has become false.
        /// </summary>
        private void UpdateSmallExplosionBasedOnMapCenterPosition()
        {
            if(this.smallExplosions.Count <= 0) { return; }
            for(int i = this.smallExplosions.Count-1; i >= 0; i--)
            {
                SmallExplosion anExplosion = this.smallExplosions[i];
                if(anExplosion.IsPlaying)
                {
                    anExplosion.UpdateBasedOnMapCenterPosition(this.myLevelManager.PlayerMapPosition, this.myLevelManager.MapScreenCenterAnchorPosition);
                    anExplosion.Show(true);
                }
                else
                {
                    anExplosion.Show(false);
                    anExplosion.UnprepareItem();
                    this.smallExplosions.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Only stores the level manager; shots, missiles and explosions are created when the enemy
        /// fires.
        /// </summary>
        public void Prepare(LevelManager newLevelManager)
        {
            this.myLevelManager = newLevelManager;
        }
        /// <summary>
        /// Hides and releases every remaining shot, missile and explosion, then empties the lists,
        /// so a later Think starts with nothing in flight. The level manager reference and the
        /// cooldown are kept.
        /// </summary>
        public void Unprepare()
        {
            foreach(EnemyShot aShot in this.shots)
            {
                aShot.Show(false);
                aShot.UnprepareItem();
            }
            this.shots.Clear();
            foreach(EnemyMissile aMissile in this.missiles)
            {
                aMissile.Show(false);
                aMissile.UnprepareItem();
            }
            this.missiles.Clear();
            foreach(SmallExplosion anExplosion in this.smallExplosions)
            {
                anExplosion.Show(false);
                anExplosion.UnprepareItem();
            }
            this.smallExplosions.Clear();
        }
    }
}
