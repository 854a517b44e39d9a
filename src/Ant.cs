/*
 * Moves one ant around a grid and ends it as saved or killed. Every quarter second, Update either
 * counts down a pause or calls Move, so the ant alternates runs of MovingTime+1 steps with pauses
 * of StopTime+1 ticks. Move leaves an AntTrail cell behind and then steps toward the youngest
 * nearby player trail cell, away from repelling cells, or at random onto a free neighbour. It
 * wraps the ant around the level and ends it as saved near the picnic cloth or killed near an ant
 * lion. Draw tints the ant once it smells a trail, and after it is gone grows and fades it for one
 * second before removing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ComponentFramework.Components;
using ComponentFramework.Core;
using ComponentFramework.Tools;
using IrrKlang;
using MTV3D65;
using SlimDX;

namespace Stimergy
{
    internal class Ant : Component
    {
        #region Initialization

        public Ant(ICore core) : base(core)
        {
            // Order becomes 5, and OnOrderChanged is called, once the ant is saved or killed.
            Order = 3;
            // Starting at SmellTime makes Draw paint the ant plain white on its first frame and
            // keeps the smell sound from playing, since that sound needs sinceSmelled to be
            // exactly zero.
            sinceSmelled = SmellTime;
        }

        #endregion

        #region Boilerplate code

        [ServiceDependency]
        private IAntsService Ants { get; set; }

        [ServiceDependency]
        private IGameStateService GameState { get; set; }

        [ServiceDependency]
        private IPlayerTrailService PlayerTrail { get; set; }

        [ServiceDependency]
        private IPicnicClothService PicnicCloth { get; set; }

        [ServiceDependency]
        private ISoundPlayerService SoundPlayer { get; set; }

        [ServiceDependency]
        private IAntLionsService AntLions { get; set; }

        #endregion boilerplate code
        
        /// <summary>
        /// Grid cell of the ant; it must be set before Initialize, which marks a trail cell there.
        /// </summary>
        public Vector2 Emplacement { get; set; }

        /// <summary>
        /// Each counter must exceed its limit, so the ant moves MovingTime+1 times and then waits
        /// StopTime+1 ticks; MovingTime 3 gives four moves in a row.
        /// </summary>
        public int MovingTime { get; set; }
        public int StopTime { get; set; }

        private static readonly TimeSpan MoveTime = TimeSpan.FromSeconds(0.25);

        private static readonly TimeSpan SmellTime = TimeSpan.FromSeconds(6);

        private static readonly Color4 RepelColor = new Color4(12f / 255f, 206f / 255f, 1);
        private static readonly Color4 AttractColor = new Color4(222f / 255f, 241f / 255f, 9f / 255f);

        /// <summary>
        /// SmellRadius/2 is 5, so Move scans an 11 by 11 square of cells centred on the ant.
        /// </summary>
        private const int SmellRadius = 10;

        private TVMesh mesh;

        /// <summary>
        /// Time since the ant began following a trail; Draw fades the tint to white over SmellTime
        /// from this.
        /// </summary>
        private TimeSpan sinceSmelled;
        private TimeSpan sinceMoved;
        /// <summary>
        /// Time since the ant was saved or killed; it drives the one-second exit animation in Draw.
        /// </summary>
        private TimeSpan sinceGone;
        private int materialId;
        private bool stopped;
        private bool following;
        private bool repelled;
        private bool saved;
        private bool killed;
        private int consequentMoves;
        private int consequentStops;

        /// <summary>
        /// Used three ways: WinScale/50 = 2 is the win distance, 100 is the final exit scale, and
        /// WinScale/2 lifts the saved count text 50 units.
        /// </summary>
        private const int WinScale = 100;
        /// <summary>
        /// Distinct neighbour offsets found blocked in the current random step; there are 8 nonzero
        /// offsets, so 8 entries mean every neighbour is taken.
        /// </summary>
        private readonly HashSet<Vector2> tries = new HashSet<Vector2>();

        private ISoundSource DisappointedSound;
        private ISoundSource SurpriseSound;
        private ISoundSource WalkSound;
        private ISoundSource DeathSound;

        private ISoundSource WinSound;

        /// <summary>
        /// Shared by all ants, and Move starts a walk sound only while this is null.
        /// </summary>
        public static ISound ActiveWalkSound;

        #region Public members

        public override void Initialize()
        {
            // Marks the spawn cell at once, so wandering ants treat it as taken.
            MarkTrail();

            materialId = MaterialFactory.CreateMaterial();
            // Ambient and diffuse are black, so the visible colour comes only from the emissive
            // value that Draw rewrites.
            MaterialFactory.SetEmissive(materialId, 1f, 1f, 1f, 1f);
            MaterialFactory.SetAmbient(materialId, 0f, 0f, 0f, 1f);
            MaterialFactory.SetDiffuse(materialId, 0f, 0f, 0f, 1f);
            MaterialFactory.SetOpacity(materialId, 1f);

            mesh = Scene.CreateMeshBuilder();

            // Each ant gets its own random size between 0.85 and 0.95 of a cell.
            var sz = RandomHelper.Between(0.85f, 0.95f);
            mesh.AddWall(-1, 0, 0, sz, 0, sz, 0);

            mesh.SetBlendingMode(CONST_TV_BLENDINGMODE.TV_BLEND_ALPHA);

            mesh.SetAlphaTest(false);

            mesh.SetMaterial(materialId);
            mesh.SetLightingMode(CONST_TV_LIGHTINGMODE.TV_LIGHTING_NORMAL);

            DisappointedSound = SoundPlayer.Load("AntDisappointed.wav");
            SurpriseSound = SoundPlayer.Load("AntSurprise.wav");
            WalkSound = SoundPlayer.Load("AntWalk.wav");
            DeathSound = SoundPlayer.Load("Death.wav");
            WinSound = SoundPlayer.Load("AntOnBlanket_sine.wav");

            WalkSound.DefaultVolume = 0.35f;
            WinSound.DefaultVolume = 0.4f;
            DisappointedSound.DefaultVolume = 0.6f;
        }

        /// <summary>
        /// Replaces any older trail at this cell so its fade restarts; the older one is unloaded
        /// and its key removed first because Dictionary.Add throws on a duplicate key.
        /// </summary>
        private void MarkTrail()
        {
            var cell = new AntTrail(Core) {Emplacement = Emplacement};

            if (Ants.TrailCells.ContainsKey(Emplacement))
            {
                Core.UnloadComponent(Ants.TrailCells[Emplacement]);
                Ants.TrailCells.Remove(Emplacement);
            }

            Ants.TrailCells.Add(Emplacement, cell);
            Core.LoadComponent(cell);
        }

        public override void Update(TimeSpan elapsedTime)
        {
            // Both timers run every frame, even after the ant is gone.
            sinceMoved += elapsedTime;
            sinceSmelled += elapsedTime;

            if (saved || killed)
            {
                sinceGone += elapsedTime;
            }
            else
            {
                // A step happens once per MoveTime. Resetting to zero instead of subtracting drops
                // any overshoot, so each step comes at least 0.25 s after the last.
                if (sinceMoved > MoveTime)
                {
                    if (stopped)
                    {
                        consequentStops++;

                        if (consequentStops > StopTime)
                        {
                            stopped = false;
                            consequentStops = 0;
                        }
                    }
                    else
                    {
                        Move();

                        consequentMoves++;

                        if (consequentMoves > MovingTime)
                        {
                            stopped = true;
                            consequentMoves = 0;
                        }
                    }

                    sinceMoved = TimeSpan.Zero;
                }
            }

            mesh.SetPosition(Emplacement.X, Emplacement.Y, 0);
        }

        private void Move()
        {
            // Marks the cell being left before moving, so the random walk treats it as occupied.
            MarkTrail();
            
            var repell = Vector2.Zero;
            var repels = 0;

            PlayerTrailCell nearest = null;
            var minAge = long.MaxValue;

            // Finds the youngest player trail cell. A cell adds to the repulsion only when it is
            // younger than every cell scanned before it, so older repelling cells met later are
            // ignored.
            for (var i = -SmellRadius / 2; i <= SmellRadius / 2; i++)
            {
                for (var j = -SmellRadius / 2; j <= SmellRadius / 2; j++)
                {
                    var pos = Emplacement + new Vector2(i, j);

                    PlayerTrailCell e;
                    if (!PlayerTrail.TrailCells.TryGetValue(pos, out e))
                        continue;

                    if (e.Age.Ticks >= minAge)
                        continue;

                    if (e.Repels)
                    {
                        // Adds a pull toward the repelling cell, weighted by its remaining life; a
                        // cell at half its LifeTime adds half a unit vector.
                        repell += Vector2.Normalize(e.Emplacement - Emplacement) *
                                  (1 - (float) e.Age.Ticks/PlayerTrailCell.LifeTime.Ticks);

                        repels++;
                    }

                    minAge = e.Age.Ticks;

                    nearest = e;
                }
            }

            var jammed = false;

            var direction = Vector2.Zero;

            if (nearest != null)
            {
                if (!following)
                {
                    following = true;
                    // Zero marks the start of following: it plays the surprise or disappointed
                    // sound at the end of this Move and restarts the tint fade in Draw.
                    sinceSmelled = TimeSpan.Zero;
                }

                // Steps one cell toward the target on each axis; an offset of (3, -2) becomes (1,
                // -1).
                direction = Vector2.Clamp(nearest.Emplacement - Emplacement, new Vector2(-1), new Vector2(1));
                repelled = repels > 0;

                if (repelled)
                {
                    // Moves away from the average repulsion: an average along (1, 0) normalizes
                    // and rounds to (1, 0), so the step is (-1, 0).
                    direction = -MathHelper.Round(Vector2.Normalize(repell/repels));
                }

                // An ant on the target cell blocks the step, and this ant waits for the next tick.
                if (Ants.AntActors.Any(x => x.Emplacement == direction + Emplacement))
                {
                    jammed = true;
                }
            }
            else
            {
                if (following)
                {
                    following = false;
                    // Setting SmellTime instead of zero lets Draw settle on white without a sound.
                    sinceSmelled = SmellTime;
                }

                tries.Clear();

                direction = new Vector2(
                    RandomHelper.Random.Next(-1, 2),
                    RandomHelper.Random.Next(-1, 2));

                // Keeps drawing offsets in -1..1 until one lands on a cell with no ant trail and
                // no ant. Zero offsets are redrawn without counting and blocked ones go into
                // tries. The set ignores repeats, so the loop gives up only after all 8 neighbours
                // have been found blocked.
                while (tries.Count != 8)
                {
                    if (direction == Vector2.Zero)
                    {
                        direction = new Vector2(
                            RandomHelper.Random.Next(-1, 2),
                            RandomHelper.Random.Next(-1, 2));

                        continue;
                    }

                    if (!Ants.TrailCells.ContainsKey(direction + Emplacement) &&
                        !Ants.AntActors.Any(x => x.Emplacement == direction + Emplacement))
                        break;

                    tries.Add(direction);

                    direction = new Vector2(
                        RandomHelper.Random.Next(-1, 2),
                        RandomHelper.Random.Next(-1, 2));
                }

                jammed = tries.Count == 8;
            }

            if (jammed)
                return;

            Emplacement += direction;

            ClampEmplacement();

            var diff = MathHelper.Abs(Emplacement - PicnicCloth.Emplacement);

            // The ant is saved when it is within 2 cells of the cloth on both axes, unless the
            // level sets NoPicnic.
            if (!GameState.Flags.NoPicnic && Math.Max(diff.X, diff.Y) <= WinScale/50)
            {
                Emplacement = PicnicCloth.Emplacement;

                saved = true;

                Order = 5;
                OnOrderChanged();

                SoundPlayer.Play(WinSound);

                GameState.SavedAnts += 1;

                // Returning here skips the walk and smell sounds on the step that saves the ant.
                return;
            }
            else
            {
                // An ant lion within 2 cells on both axes catches the ant, and the first match in
                // the list is used. A killed ant still runs the sound code below.
                var chaser =
                    AntLions.AntLionActors.FirstOrDefault(
                        x => Math.Max(MathHelper.Abs(Emplacement - x.Emplacement).X, MathHelper.Abs(Emplacement - x.Emplacement).Y) <= 2);

                if (chaser != null)
                {
                    Emplacement = chaser.Emplacement;

                    killed = true;

                    Order = 5;
                    OnOrderChanged();

                    SoundPlayer.Play(DeathSound);

                    GameState.KilledAnts += 1;
                }
            }

            if (ActiveWalkSound == null)
            {
                ActiveWalkSound = SoundPlayer.Play(WalkSound);
                ActiveWalkSound.PlaybackSpeed = RandomHelper.Centered(0.1, 1);
            }

            // True only in the Move that began following, because sinceSmelled was set to zero
            // earlier in the same call.
            if (sinceSmelled.Ticks == 0)
            {
                if (repelled)
                {
                    var sound = SoundPlayer.Play(DisappointedSound);
                    // Pans by horizontal position: x = 0 gives 0.25, and x at the level width
                    // gives -0.25.
                    sound.Pan = -MathHelper.Clamp((Emplacement.X/GameState.LevelSize.X)*0.5f - 0.25f, -1, 1);
                }
                else
                {
                    var sound = SoundPlayer.Play(SurpriseSound);
                    sound.Pan = -MathHelper.Clamp((Emplacement.X/GameState.LevelSize.X)*0.5f - 0.25f, -1, 1);
                }
            }
        }

        /// <summary>
        /// Wraps each axis into [0, size). Modulate multiplies per component, which picks one axis
        /// of LevelSize. The checks run twice, so a position up to one more level size out still
        /// ends inside; with a 40 by 30 level, (40, -1) becomes (0, 29).
        /// </summary>
        public void ClampEmplacement()
        {
            if (Emplacement.X >= GameState.LevelSize.X)
                Emplacement -= Vector2.Modulate(GameState.LevelSize, Vector2.UnitX);

            if (Emplacement.Y >= GameState.LevelSize.Y)
                Emplacement -= Vector2.Modulate(GameState.LevelSize, Vector2.UnitY);

            if (Emplacement.X < 0)
                Emplacement += Vector2.Modulate(GameState.LevelSize, Vector2.UnitX);

            if (Emplacement.Y < 0)
                Emplacement += Vector2.Modulate(GameState.LevelSize, Vector2.UnitY);

            if (Emplacement.X >= GameState.LevelSize.X)
                Emplacement -= Vector2.Modulate(GameState.LevelSize, Vector2.UnitX);

            if (Emplacement.Y >= GameState.LevelSize.Y)
                Emplacement -= Vector2.Modulate(GameState.LevelSize, Vector2.UnitY);

            if (Emplacement.X < 0)
                Emplacement += Vector2.Modulate(GameState.LevelSize, Vector2.UnitX);

            if (Emplacement.Y < 0)
                Emplacement += Vector2.Modulate(GameState.LevelSize, Vector2.UnitY);
        }

        public override void Draw()
        {
            // After following begins, the tint fades from the attract or repel colour to white
            // over SmellTime; at SmellTime it is set to white and then left alone.
            if (sinceSmelled <= SmellTime)
            {
                var whiteness = MathHelper.Saturate((float) sinceSmelled.Ticks/SmellTime.Ticks);
                var tint = Color4.Lerp(repelled ? RepelColor : AttractColor, new Color4(1, 1, 1), whiteness);

                MaterialFactory.SetEmissive(materialId, tint.Red, tint.Green, tint.Blue, 1);
            }

            if (saved || killed)
            {
                // Exit progress over one second of sinceGone, clamped to 0..1 and eased.
                var t = Easing.EaseOut(
                    MathHelper.Saturate((float) sinceGone.TotalSeconds),
                    EasingType.Sine);

                if (saved)
                {
                    MaterialFactory.SetEmissive(materialId, 1, 1, 1, 1);
                }
                else
                {
                    MaterialFactory.SetEmissive(materialId, 1, 0, 0, 1);
                }

                // Opacity falls from 0.5 to 0 while the scale grows from 0 to 100; at t = 0.5 the
                // scale is 50 and the mesh shifts by 24.5 on each axis.
                MaterialFactory.SetOpacity(materialId, (1 - t)/2);

                var scale = t*WinScale;

                mesh.SetScale(scale, scale, 1);

                mesh.SetPosition(
                    Emplacement.X - (scale - 1)/2,
                    Emplacement.Y - (scale - 1)/2,
                    1);

                if (saved)
                {
                    var x = 0f;
                    var y = 0f;

                    Screen2DImmediate.Math_3DPointTo2D(
                        new TV_3DVECTOR(
                            PicnicCloth.Emplacement.X,
                            PicnicCloth.Emplacement.Y, 0),
                        ref x, ref y);

                    Screen2DImmediate.Settings_SetAlphaBlending(true, CONST_TV_BLENDINGMODE.TV_BLEND_ALPHA);
                    // Draws the saved total 50 units above the screen point of the cloth, fading
                    // as t grows.
                    Screen2DText.TextureFont_DrawText(
                        GameState.SavedAnts.ToString(),
                        x, y - WinScale/2,
                        Globals.RGBA(1, 1, 1, 1 - t),
                        1);
                }
                else
                {
                    var x = 0f;
                    var y = 0f;

                    Screen2DImmediate.Math_3DPointTo2D(
                        new TV_3DVECTOR(Emplacement.X, Emplacement.Y, 0), ref x, ref y);

                    Screen2DImmediate.Settings_SetAlphaBlending(true, CONST_TV_BLENDINGMODE.TV_BLEND_ALPHA);
                    // Draws the killed total 75 units above the ant.
                    Screen2DText.TextureFont_DrawText(
                        GameState.KilledAnts.ToString(),
                        x, y - 75,
                        Globals.RGBA(1, 0.5f, 0.5f, 1 - t),
                        1);
                }

                // When the animation ends, the ant leaves the shared list and unloads; returning
                // skips the final Render.
                if (t >= 1)
                {
                    Ants.AntActors.Remove(this);

                    Core.UnloadComponent(this);

                    return;
                }
            }

            mesh.Render();
        }

        #endregion

        /// <summary>
        /// Frees the mesh and material made in Initialize.
        /// </summary>
        protected override void DisposeInternal()
        {
            mesh.Destroy();
            MaterialFactory.DeleteMaterial(materialId);
        }
    }
}
