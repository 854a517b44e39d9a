/*
 * Drives the level sequence from a table of level flags. For each level the flags set whether ants
 * keep spawning, how many ants and ant lions appear, a time limit, and the win or fail checks.
 * Update polls those checks every frame: one second after a win it advances to the next level, and
 * one second after a loss it restarts the same one, while Escape returns to the splash screen.
 * Each advance or restart clears the counters and raises Restarted, which other components use to
 * rebuild their state. PostDraw draws the fading splash screen, the two-language level titles and
 * a progress bar for timed levels.
 */
using System;
using ComponentFramework;
using ComponentFramework.Components;
using ComponentFramework.Core;
using ComponentFramework.Structures;
using ComponentFramework.Tools;
using MTV3D65;
using SlimDX;

namespace Stimergy
{
    [AutoLoad]
    class GameState : Component, IGameStateService
    {
        /// <summary>
        /// Holds two entries per level, English then French, read at levelNumber * 2. The splash
        /// level uses the empty pair, and the last pair is shown on the final level.
        /// </summary>
        static readonly string[] LevelTitles = new[]
        {
            "", "",
            
            "bring all the ants to the picnic",
            "guidez toutes les fourmis au pique-nique",
            "hurry! bring at least 15 ants to the picnic",
            "en vitesse! guidez au moins 15 fourmis au pique-nique",
            "survival! don't let any ants get eaten",
            "survivez! ne laissez aucune fourmi se faire manger",
            "feed the kitty! 30 ants must be eaten",
            "festin! 30 fourmis doivent se faire manger",

            "you just won the game (escape to restart)",
            "c'est tout! (echap. pour recommencer)",
        };

        private readonly LevelFlags[] LevelFlags;
        private int fontId;

        private bool won;
        private bool lost;
        private TimeSpan sinceChanged;
        private TimeSpan sinceWon;
        private TimeSpan sinceLost;

        private TVViewport viewport;
        
        public event Action Restarted = ActionHelper.NullAction;

        [ServiceDependency]
        IKeyboardService Keyboard { get; set; }
        [ServiceDependency]
        IMouseService Mouse { get; set; }

        public Vector2 LevelSize { get; set; }
        public LevelFlags Flags { get; set; }
        public int SavedAnts { get; set; }
        public int KilledAnts { get; set; }

        /// <summary>
        /// Starts at -1 so that the first Advance, called from Initialize, lands on level 0, the
        /// splash screen.
        /// </summary>
        int levelNumber = -1;

        int bivouacTex;

        public GameState(ICore core)
            : base(core)
        {
            LevelSize = new Vector2(96, 50);
            Order = -10;

            // Duration is in seconds, and -1 means untimed, so no progress bar is drawn. Level 1
            // is won when all 5 of its ants are saved. Level 2 needs 15 saved within 60 s. Level 3
            // is won by surviving 45 s with no ant killed. Level 4 needs 30 ants killed within 45
            // s.
            LevelFlags[] levelFlags =
            {
                new LevelFlags { Splash = true, NoPicnic = true, Duration = -1 },

                new LevelFlags
                {
                    SpawnNearPicnic = true,
                    AntLionCount = 0,
                    AntCount = 5,
                    Duration = -1,
                    WinCondition = WinL1
                },
                new LevelFlags
                {
                    AntLionCount = 1, AntCount = 50, AntsSpawn = true,
                    Duration = 60, 
                    WinCondition = WinL2, FailCondition = LoseL2
                },
                new LevelFlags
                {
                    NoPicnic = true,
                    AntLionCount = 5, AntCount = 50,
                    Duration = 45,
                    WinCondition = WinL3, FailCondition = LoseL3
                },
                new LevelFlags
                {
                    NoPicnic = true,
                    AntLionCount = 1, AntCount = 100, AntsSpawn = true,
                    Duration = 45,
                    WinCondition = WinL4, FailCondition = LoseL4
                },
                new LevelFlags { NoPicnic = true, Duration = -1 }
            };

            this.LevelFlags = levelFlags;
        }

        /// <summary>
        /// Each check is reached only through Flags, so it sees the counters of the current
        /// attempt. The timed checks compare the seconds since the last restart or advance with the
        /// level's Duration.
        /// </summary>
        bool WinL1() { return SavedAnts == Flags.AntCount; }
        bool WinL2() { return SavedAnts == 15; }
        bool WinL3() { return sinceChanged.TotalSeconds >= Flags.Duration; }
        bool WinL4() { return KilledAnts == 30; }
        bool LoseL2() { return sinceChanged.TotalSeconds >= Flags.Duration; }
        bool LoseL3() { return KilledAnts > 0; }
        bool LoseL4() { return sinceChanged.TotalSeconds >= Flags.Duration; }

        public override void Initialize()
        {
            Scene.SetBackgroundColor(4 / 255f, 10 / 255f, 25 / 255f);
            fontId = Screen2DText.TextureFont_Load("04b03.font", true);
            viewport = Core.Engine.GetViewport();
            bivouacTex = TextureFactory.LoadTexture("bivouac_affiche.jpg");
            Advance();
        }

        public void Advance()
        {
            // On the end screen only Escape moves on, because it sets levelNumber to -1 first.
            if (levelNumber == (LevelFlags.Length - 1)) return; // don't overflow

            levelNumber++;
            Flags = LevelFlags[levelNumber];
            // Counters are cleared here and again in Restart. Restart on its own is the path taken
            // after a loss.
            SavedAnts = KilledAnts = 0;
            Restart();
        }

        private void Restart()
        {
            sinceChanged = TimeSpan.Zero;
            SavedAnts = KilledAnts = 0;
            Restarted();
        }

        public override void Update(TimeSpan elapsedTime)
        {
            sinceChanged += elapsedTime;

            // won and lost latch, so each result is acted on once per attempt, after the
            // one-second delay below.
            if (!won && Flags.WinCondition != null && Flags.WinCondition())
            {
                won = true;
                sinceWon = TimeSpan.Zero;
            }

            if (!lost && Flags.FailCondition != null && Flags.FailCondition())
            {
                lost = true;
                sinceLost = TimeSpan.Zero;
            }

            // Both timers run every frame but only matter once they are zeroed when a result
            // latches. This gives a one-second pause, with the level still visible, before Advance
            // or Restart runs.
            sinceWon += elapsedTime;
            sinceLost += elapsedTime;
            
            if (won && sinceWon.TotalSeconds > 1)
            {
                won = false;
                Advance();
            }
            
            if (lost && sinceLost.TotalSeconds > 1)
            {
                lost = false;
                Restart();
            }

            // Setting levelNumber to -1 makes Advance land on level 0, so Escape goes back to the
            // splash screen and play starts again from the first level.
            if (Keyboard.GetKeyState(CONST_TV_KEY.TV_KEY_ESCAPE) == ButtonState.Pressed)
            {
                levelNumber = -1;
                Advance();
            }
        }

        public override void PostDraw()
        {
            if (Flags.Splash)
            {
                // Fits a 4:3 image into the viewport: letterboxed on windows narrower than 4:3,
                // pillarboxed on wider ones, e.g. 1600x900 gives 1200x900 and 1280x1024 gives
                // 1280x960.
                int bivouacWidth = MathHelper.Round(viewport.GetWidth() * 3 < viewport.GetHeight() * 4 ?
                    viewport.GetWidth() : viewport.GetHeight() * 4 / 3f);
                int bivouacHeight = MathHelper.Round(viewport.GetWidth() * 3 < viewport.GetHeight() * 4 ?
                    viewport.GetWidth() / 4f * 3f : viewport.GetHeight());
                // logoTime runs from 0 to 1 over the first 3 seconds. sin(2πt - π/2) + 1, clamped
                // to 1, rises from 0 at t = 0 to 1 at t = 0.25, holds, then falls to 0 at t = 1.
                // So the image fades in over 0.75 s, holds, and is gone by 3 s, drawn at half that
                // opacity.
                double logoTime = sinceChanged.TotalSeconds / 3;
                float logoOpacity = logoTime <= 1 ? MathHelper.Saturate(Math.Sin(logoTime * (float)(Math.PI * 2) - (float)(Math.PI / 2)) + 1) : 0;
                Screen2DImmediate.Settings_SetAlphaBlending(true, CONST_TV_BLENDINGMODE.TV_BLEND_ALPHA);
                Screen2DImmediate.Draw_Texture(bivouacTex,
                    MathHelper.Round(viewport.GetWidth() / 2f - bivouacWidth / 2f),
                    MathHelper.Round(viewport.GetHeight() / 2f - bivouacHeight / 2f) - 1,
                    MathHelper.Round(viewport.GetWidth() / 2f + bivouacWidth / 2f),
                    MathHelper.Round(viewport.GetHeight() / 2f + bivouacHeight / 2f) - 1,
                    Globals.RGBA(1f, 1f, 1f, logoOpacity / 2));

                // The text stays hidden for the first 3 seconds. It fades in on the same curve
                // between logoTime 1 and 1.25 (3 to 3.75 s) and is fully opaque from logoTime 1.5
                // onward.
                float opacitySin = logoTime > 1.5 ? 1 : logoTime < 1 ? 0 : MathHelper.Saturate(Math.Sin(logoTime * (float)(Math.PI * 2) - (float)(Math.PI / 2)) + 1);
                string title = "blue lantern presente";
                float titleWidth = 0, titleHeight = 0;
                Screen2DText.TextureFont_GetTextSize(title, fontId, ref titleWidth, ref titleHeight);
                Screen2DText.TextureFont_DrawTextScaled(title,
                    (float)Math.Round(viewport.GetWidth() / 2f - titleWidth * 1.5f / 2),
                    (float)Math.Round(viewport.GetHeight() / 2f - titleHeight * 1.5f / 2 - 75),
                    Globals.RGBA(0.6f, 0.6f, 0.6f, opacitySin), 1.5f, 1.5f, fontId);

                title = "STIMERGY";
                Screen2DText.TextureFont_GetTextSize(title, fontId, ref titleWidth, ref titleHeight);
                // At scale 2 the drawn width is twice titleWidth, so subtracting one full
                // titleWidth centres it horizontally.
                Screen2DText.TextureFont_DrawTextScaled(title,
                    (float)Math.Round(viewport.GetWidth() / 2f - titleWidth),
                    (float)Math.Round(viewport.GetHeight() / 2f - titleHeight + 50 - 75),
                    Globals.RGBA(1f, 1f, 1f, opacitySin), 2f, 2f, fontId);

                title = "click to start | cliquez pour commencer";
                Screen2DText.TextureFont_GetTextSize(title, fontId, ref titleWidth, ref titleHeight);
                Screen2DText.TextureFont_DrawTextScaled(title,
                    (float)Math.Round(viewport.GetWidth() / 2f - titleWidth / 2),
                    (float)Math.Round(viewport.GetHeight() / 2f - titleHeight / 2 + 150 - 75),
                    Globals.RGBA(0.3f, 0.3f, 0.3f, opacitySin), 1.0f, 1.0f, fontId);

                title = "mouse left button = attraction pheromone";
                // Drawn at a fixed 15 pixels from the left, so no size lookup is needed.
                Screen2DText.TextureFont_DrawTextScaled(title, 15,
                    viewport.GetHeight() - 30, Globals.RGBA(0f, 0.75f, 0f, opacitySin),
                    0.75f, 0.75f, fontId);

                title = "mouse right button = repulsion pheromone";
                Screen2DText.TextureFont_GetTextSize(title, fontId, ref titleWidth, ref titleHeight);
                // Right-aligned: the width is scaled by 0.75 to match the draw scale, leaving a
                // 15-pixel margin.
                Screen2DText.TextureFont_DrawTextScaled(title,
                    viewport.GetWidth() - titleWidth * 0.75f - 15,
                    viewport.GetHeight() - 30, Globals.RGBA(0.75f, 0.5f, 0f, opacitySin),
                    0.75f, 0.75f, fontId);

                // Clicking on the splash screen advances to level 1.
                if (Mouse.LeftButton.State == ButtonState.Pressed)
                    Advance();
            }
            else
            {
                if (sinceChanged.TotalSeconds < 5)
                {
                    // Fades along a half sine over 5 seconds: 0 at the start, fully opaque at 2.5
                    // s, and back to 0 at 5 s.
                    float fade = (float)Math.Sin(MathHelper.Saturate(sinceChanged.TotalSeconds / 5) * (float)Math.PI);
                    int titleIndex = levelNumber * 2;
                    float width = 0, height = 0;
                    Screen2DText.TextureFont_GetTextSize(LevelTitles[titleIndex], fontId, ref width, ref height);
                    Screen2DText.TextureFont_DrawText(LevelTitles[titleIndex],
                        (float)Math.Round(viewport.GetWidth() / 2f - width / 2),
                        (float)Math.Round(viewport.GetHeight() / 2f - height / 2),
                        Globals.RGBA(1f, 1f, 1f, fade), fontId);
                    float width2 = 0, height2 = 0;
                    Screen2DText.TextureFont_GetTextSize(LevelTitles[titleIndex + 1], fontId, ref width2, ref height2);
                    // The French line is placed one English line-height below the English one.
                    Screen2DText.TextureFont_DrawText(LevelTitles[titleIndex + 1],
                        (float)Math.Round(viewport.GetWidth() / 2f - width2 / 2),
                        (float)Math.Round(viewport.GetHeight() / 2f - height2 / 2 + height),
                        Globals.RGBA(1f, 1f, 1f, fade), fontId);
                }

                if (Flags.Duration != -1)
                {
                    // The bar grows across the bottom as time passes; for example, 30 s into a
                    // 60-second level it fills half the width. It is 10 pixels tall.
                    float lineSize = ((float)sinceChanged.TotalSeconds / Flags.Duration) * viewport.GetWidth();
                    Screen2DImmediate.Settings_SetAlphaBlending(true, CONST_TV_BLENDINGMODE.TV_BLEND_ALPHA);
                    Screen2DImmediate.Draw_FilledBox(0, viewport.GetHeight(), lineSize, viewport.GetHeight() - 10,
                        Globals.RGBA(1f, 1f, 1f, 0.25f), Globals.RGBA(1f, 1f, 1f, 0.75f),
                        Globals.RGBA(1f, 1f, 1f, 0.75f), Globals.RGBA(1f, 1f, 1f, 0.25f));
                }
            }
        }
    }
}
