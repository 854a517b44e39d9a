/*
 * Lets the player paint trail cells with the mouse, left button for attracting cells and right for
 * repelling ones, each new cell costing one unit of the matching juice. Update projects the cursor
 * onto the z = 0 plane, floors it to a cell, fills gaps since the previous update's cell with a
 * line of cells, drives the spray and depletion sounds, and refills juice. Draw shows two juice
 * bars beside the level with eased heights and a fading flash on the bar last used. Restart,
 * hooked to the game state, unloads every cell and refills both juices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ComponentFramework.Core;
using SlimDX;
using ComponentFramework.Tools;
using ComponentFramework.Components;
using ComponentFramework.Structures;
using MTV3D65;
using IrrKlang;

namespace Stimergy {
    [AutoLoad]
    class PlayerTrail : Component, IPlayerTrailService {
        [ServiceDependency]
        IMouseService Mouse { get; set; }

        [ServiceDependency]
        IGameStateService GameState { get; set; }

        [ServiceDependency]
        ISoundPlayerService SoundPlayer { get; set; }

        /// <summary>
        /// Spent one per newly created cell in MarkTrail and refilled one per refresh tick in
        /// Update, which stops adding once the count reaches MaximumJuice.
        /// </summary>
        public int AttractJuiceLeft { get; set; }
        public int RepelJuiceLeft { get; set; }

        /// <summary>
        /// Keyed by floored cell coordinates, so each cell holds at most one trail component;
        /// MarkTrail replaces rather than duplicates.
        /// </summary>
        public Dictionary<Vector2, PlayerTrailCell> TrailCells { get; set; }

        #region Private stuff

        const int MaximumJuice = 30;
        /// <summary>
        /// Each counter gains 1 whenever more than 0.25 s has built up, so refilling an empty
        /// counter to 30 takes a little over 7.5 s.
        /// </summary>
        static readonly TimeSpan JuiceRefreshRate = TimeSpan.FromSeconds(0.25);
        TimeSpan sinceRefreshed, sinceSprayed, sinceStartedSpray;

        /// <summary>
        /// Chosen in Update while a button is held and kept after release, so Draw's flash and
        /// MarkTrail's cell kind follow the last choice.
        /// </summary>
        bool shouldRepel;

        TVMesh AttractJuiceBar;
        TVMesh RepelJuiceBar;

        TVMesh AttractJuiceFlash;
        TVMesh RepelJuiceFlash;

        ISoundSource SpraySound;
        ISoundSource DepleteSound;

        ISound activeSpraySound;
        ISound activeDepleteSound;

        int attFlashMat;
        int repFlashMat;

        float attractScale, repelScale;

        /// <summary>
        /// (-1, -1) means no cell was sprayed on the previous update; only X is compared against
        /// -1.
        /// </summary>
        Vector2 lastClicked = new Vector2(-1);
        #endregion

        public PlayerTrail(ICore core) : base(core) {
            this.TrailCells = new Dictionary<Vector2, PlayerTrailCell>();
            this.AttractJuiceLeft = this.RepelJuiceLeft = MaximumJuice;
        }

        public override void Initialize() {
            this.GameState.Restarted += Restart;
            this.AttractJuiceBar = this.Scene.CreateMeshBuilder();
            // Bars are full-height strips just outside the level, left for attract (x from -1 to
            // -0.2) and right for repel, scaled vertically in Draw.
            this.AttractJuiceBar.AddWall(this.TextureFactory.LoadTexture("AttractGradient.png"), -1, 0, -0.2f, 0, this.GameState.LevelSize.Y, 0);
            this.AttractJuiceBar.SetTextureClamping(true);
            this.RepelJuiceBar = this.Scene.CreateMeshBuilder();
            this.RepelJuiceBar.AddWall(this.TextureFactory.LoadTexture("RepelGradient.png"), this.GameState.LevelSize.X + 0.2f, 0, this.GameState.LevelSize.X + 1, 0, this.GameState.LevelSize.Y, 0);
            this.RepelJuiceBar.SetTextureClamping(true);

            this.attFlashMat = this.MaterialFactory.CreateMaterial();
            this.MaterialFactory.SetEmissive(attFlashMat, 1, 1, 1, 1);
            this.MaterialFactory.SetAmbient(attFlashMat, 0, 0, 0, 1);
            this.MaterialFactory.SetDiffuse(attFlashMat, 0, 0, 0, 1);
            this.MaterialFactory.SetOpacity(attFlashMat, 1);

            this.repFlashMat = this.MaterialFactory.Duplicate(attFlashMat);

            this.AttractJuiceFlash = this.Scene.CreateMeshBuilder();
            // Each flash is one juice unit tall (level height / 30); Draw moves it to the top of
            // its bar.
            this.AttractJuiceFlash.AddWall(this.TextureFactory.LoadTexture("BlackWhiteGradient.png"), -1, 0, -0.2f, 0, this.GameState.LevelSize.Y / MaximumJuice, 0);
            this.AttractJuiceFlash.SetBlendingMode(CONST_TV_BLENDINGMODE.TV_BLEND_ADDALPHA);
            this.AttractJuiceFlash.SetLightingMode(CONST_TV_LIGHTINGMODE.TV_LIGHTING_NORMAL);
            this.AttractJuiceFlash.SetAlphaTest(false);
            this.AttractJuiceFlash.SetTextureClamping(true);
            this.AttractJuiceFlash.SetMaterial(attFlashMat);
            this.RepelJuiceFlash = this.Scene.CreateMeshBuilder();
            this.RepelJuiceFlash.AddWall(this.TextureFactory.LoadTexture("BlackWhiteGradient.png"), this.GameState.LevelSize.X + 0.2f, 0, this.GameState.LevelSize.X + 1, 0, this.GameState.LevelSize.Y / MaximumJuice, 0);
            this.RepelJuiceFlash.SetBlendingMode(CONST_TV_BLENDINGMODE.TV_BLEND_ADDALPHA);
            this.RepelJuiceFlash.SetLightingMode(CONST_TV_LIGHTINGMODE.TV_LIGHTING_NORMAL);
            this.RepelJuiceFlash.SetAlphaTest(false);
            this.RepelJuiceFlash.SetTextureClamping(true);
            this.RepelJuiceFlash.SetMaterial(repFlashMat);

            this.SpraySound = this.SoundPlayer.Load("JuiceSprayLoop.wav");
            this.DepleteSound = this.SoundPlayer.Load("JuiceDeplete1.wav");
            this.SpraySound.DefaultVolume = 0.5f;
            this.DepleteSound.DefaultVolume = 0.25f;
        }

        public override void Update(TimeSpan elapsedTime) {
            var attractPressed = this.Mouse.LeftButton.State == ButtonState.Down;
            var repelPressed = this.Mouse.RightButton.State == ButtonState.Down;
            var overallPressed = attractPressed || repelPressed;

            this.sinceStartedSpray += elapsedTime;

            if (overallPressed) {
                // When both buttons are held, repel takes priority while it has juice, or while
                // attract is empty too.
                this.shouldRepel = repelPressed && (this.RepelJuiceLeft > 0 || !attractPressed || this.AttractJuiceLeft <= 0);
                // Spraying needs juice for the pressed kind. If attract is empty but repel is not,
                // holding both still sprays repel; if repel is empty but attract is not, attract.
                if ((repelPressed && this.RepelJuiceLeft > 0) || (attractPressed && this.AttractJuiceLeft > 0)) {
                    // A finished depletion sound is forgotten here, once spraying works again, so
                    // the next time juice runs out it can play anew.
                    if (this.activeDepleteSound != null && this.activeDepleteSound.Finished) {
                        this.activeDepleteSound = null;
                    }

                    // Held at zero on every sprayed update, so Draw keeps the flash at its
                    // starting opacity while spraying and fades it over the second after.
                    this.sinceStartedSpray = TimeSpan.Zero;
                    TV_3DVECTOR rayStart = new TV_3DVECTOR(), rayEnd = new TV_3DVECTOR();
                    // Casts the mouse ray onto the plane z = 0 and floors the hit to a cell; a hit
                    // at (12.7, 5.2) marks cell (12, 5).
                    MathLibrary.GetMousePickVectors(this.Mouse.Position.X, this.Mouse.Position.Y, ref rayStart, ref rayEnd);
                    TV_PLANE groundPlane = new TV_PLANE(new TV_3DVECTOR(0, 0, -1), 0);
                    TV_3DVECTOR point = new TV_3DVECTOR();
                    MathLibrary.TVPlaneIntersectLine(ref point, groundPlane, rayStart, rayEnd);
                    var vector = MathHelper.Floor(new Vector2(point.x, point.y));
                    this.sinceSprayed += elapsedTime;

                    if (activeSpraySound == null) {
                        this.activeSpraySound = this.SoundPlayer.GetSound(this.SpraySound, true, false);
                    }

                    // Speed wobbles by ±0.025 around 1 for attract or 0.9 for repel; repel at the
                    // top of the wobble plays at 0.925.
                    activeSpraySound.PlaybackSpeed = 0.025f * (float)Math.Sin(sinceSprayed.TotalSeconds * 15) + (this.shouldRepel ? 0.9f : 1f);
                    // Pan follows the cell's X: x = 0 gives 0.25, the level's middle 0, and its
                    // right edge -0.25.
                    activeSpraySound.Pan = -MathHelper.Clamp(vector.X / this.GameState.LevelSize.X * 0.5f - 0.25f, -1, 1);
                    if (activeSpraySound.Paused) {
                        activeSpraySound.Paused = false;
                    }

                    // Cells more than one unit apart, diagonal neighbors included (length about
                    // 1.41), are joined by a line so fast moves leave no holes; the previous cell
                    // is marked again and replaced at no cost. Same or side-by-side cells mark
                    // only the current one.
                    if (this.lastClicked.X != -1) {
                        var dist = lastClicked - vector;
                        var len = dist.Length();
                        if (len > 1) {
                            this.MarkTrail(lastClicked, vector);
                        } else {
                            this.MarkTrail(vector);
                        }
                    } else {
                        this.MarkTrail(vector);
                    }
                    this.lastClicked = vector;
                } else {
                    this.lastClicked = new Vector2(-1);
                    this.sinceSprayed = TimeSpan.Zero;
                    if (this.activeSpraySound != null) {
                        this.activeSpraySound.Paused = true;
                    }
                    // Held with no juice for the pressed kind: the depletion sound starts only if
                    // no instance is held, and resets the refill timer so the next unit arrives a
                    // full 0.25 s later.
                    if (this.activeDepleteSound == null) {
                        this.sinceRefreshed = TimeSpan.Zero;
                        this.activeDepleteSound = this.SoundPlayer.GetSound(this.DepleteSound, false, false);
                        this.activeDepleteSound.Paused = false;
                    }
                    // sinceRefreshed restarts at every refill tick, so the pan sweeps from 0 to
                    // about 0.0625 (negative for repel) and jumps back.
                    this.activeDepleteSound.Pan = (float)this.sinceRefreshed.TotalSeconds * (shouldRepel ? -0.25f : 0.25f);
                }
            } else {
                this.lastClicked = new Vector2(-1);
                this.sinceSprayed = TimeSpan.Zero;

                if (this.activeSpraySound != null) {
                    this.activeSpraySound.Stop();
                    this.activeSpraySound = null;
                }
            }

            this.sinceRefreshed += elapsedTime;
            if (this.sinceRefreshed > JuiceRefreshRate) {
                this.sinceRefreshed = TimeSpan.Zero;

                if (this.AttractJuiceLeft < MaximumJuice) {
                    this.AttractJuiceLeft += 1;
                }
                if (this.RepelJuiceLeft < MaximumJuice) {
                    this.RepelJuiceLeft += 1;
                }
            }
        }

        void Restart() {
            // The eased bar scales in Draw climb back to full over several frames rather than
            // jumping.
            foreach (var trailCell in this.TrailCells.Values) {
                this.Core.UnloadComponent(trailCell);
            }
            this.TrailCells.Clear();
            this.AttractJuiceLeft = MaximumJuice;
            this.RepelJuiceLeft = MaximumJuice;
        }

        public override void Draw() {
            // Each draw closes 10% of the gap to the juice ratio: a bar going from 0 to full reads
            // 0.1, 0.19, 0.271, so its speed follows the frame rate.
            this.attractScale = MathHelper.Lerp(attractScale, (float)this.AttractJuiceLeft / MaximumJuice, 0.1);
            this.AttractJuiceBar.SetScale(1f, this.attractScale, 1f);
            this.AttractJuiceBar.Render();

            this.repelScale = MathHelper.Lerp(repelScale, (float)this.RepelJuiceLeft / MaximumJuice, 0.1);
            this.RepelJuiceBar.SetScale(1f, this.repelScale, 1f);
            this.RepelJuiceBar.Render();

            if (this.sinceStartedSpray.TotalSeconds < 1) {
                var alpha = 1 - Easing.EaseOut((float)this.sinceStartedSpray.TotalSeconds, EasingType.Cubic);
                if (shouldRepel) {
                    this.MaterialFactory.SetOpacity(repFlashMat, alpha);
                    this.MaterialFactory.SetOpacity(attFlashMat, 0);
                } else {
                    this.MaterialFactory.SetOpacity(attFlashMat, alpha);
                    this.MaterialFactory.SetOpacity(repFlashMat, 0);
                }
            } else {
                this.MaterialFactory.SetOpacity(attFlashMat, 0);
                this.MaterialFactory.SetOpacity(repFlashMat, 0);
            }

            // Puts each flash's top at its bar's top: with scale 1 and a level 30 high, the flash
            // spans y 29 to 30.
            this.AttractJuiceFlash.SetPosition(0, (this.attractScale - 1f / MaximumJuice) * this.GameState.LevelSize.Y, 0);
            this.RepelJuiceFlash.SetPosition(0, (this.repelScale - 1f / MaximumJuice) * this.GameState.LevelSize.Y, 0);
            this.AttractJuiceFlash.Render();
            this.RepelJuiceFlash.Render();
        }

        /// <summary>
        /// Marks every cell on the line between two cells, both ends included, stepping along the
        /// longer axis and moving on the shorter one when the accumulated slope reaches 0.5. From
        /// (0, 0) to (3, 1): slope 1/3 marks (0, 0), (1, 0), then err 0.67 steps y and marks (2,
        /// 1), (3, 1).
        /// </summary>
        void MarkTrail(Vector2 from, Vector2 to) {
            int x1 = (int)from.X,
                y1 = (int)from.Y,
                x2 = (int)to.X,
                y2 = (int)to.Y;
            // For steep lines X and Y trade places so the loop walks the longer axis, and marks
            // swap them back; dX is then at least 1, since the caller only comes here for distinct
            // cells.
            bool steep = Math.Abs(y2 - y1) > Math.Abs(x2 - x1);
            if (steep) {
                Swap(ref x1, ref y1);
                Swap(ref x2, ref y2);
            }
            if (x1 > x2) {
                Swap(ref x1, ref x2);
                Swap(ref y1, ref y2);
            }
            int dX = (x2 - x1);
            int dY = Math.Abs(y2 - y1);
            float err = 0;
            float derr = (float)dY / dX;
            int yStep;
            int y = y1;
            yStep = y1 < y2 ? 1 : -1;
            for (int x = x1; x <= x2; ++x) {
                if (steep) {
                    this.MarkTrail(new Vector2(y, x));
                } else {
                    this.MarkTrail(new Vector2(x, y));
                }

                err += derr;
                if (err >= 0.5) {
                    y += yStep;
                    err -= 1.0f;
                }
            }
        }

        static void Swap(ref int a, ref int b) {
            var temp = b;
            b = a;
            a = temp;
        }

        /// <summary>
        /// An existing cell is unloaded and replaced free of charge, which also lets it switch
        /// kind; only a new cell costs one unit of the current kind. The new cell enters TrailCells
        /// before it is loaded.
        /// </summary>
        void MarkTrail(Vector2 emplacement) {
            if (this.TrailCells.ContainsKey(emplacement)) {
                this.Core.UnloadComponent(this.TrailCells[emplacement]);
                this.TrailCells.Remove(emplacement);
            } else {
                if (this.shouldRepel) {
                    this.RepelJuiceLeft -= 1;
                } else {
                    this.AttractJuiceLeft -= 1;
                }
            }

            var cell = new PlayerTrailCell(this.Core) { Emplacement = emplacement, Repels = this.shouldRepel };
            TrailCells.Add(emplacement, cell);
            this.Core.LoadComponent(cell);
        }
    }
}
