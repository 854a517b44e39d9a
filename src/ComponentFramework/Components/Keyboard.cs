/*
 * Polls every key once per frame and offers each key's Up, Pressed or Down state as a service. The
 * constructor makes one button per key value, Initialize opens a keyboard-only input engine, and
 * each Update feeds whether a key is held into its button. Initialize must run before the first
 * Update.
 */
using System;
using System.Collections.Generic;
using ComponentFramework.Core;
using ComponentFramework.Structures;
using MTV3D65;

namespace ComponentFramework.Components
{
    public interface IKeyboardService : IService
    {
        ButtonState GetKeyState(CONST_TV_KEY key);
    }

    /// <summary>
    /// Reads every key once per frame, before the game's components update.
    /// </summary>
    [AutoLoad]
    class Keyboard : Component, IKeyboardService
    {
        readonly Dictionary<CONST_TV_KEY, InputButton> keys = new Dictionary<CONST_TV_KEY, InputButton>();
        TVInputEngine input;

        public Keyboard(ICore core) : base(core)
        {
            // Order -100 sorts this ahead of components left at the default Order 0.
            Order = -100;
            foreach (CONST_TV_KEY key in Enum.GetValues(typeof(CONST_TV_KEY)))
                keys[key] = new InputButton();
        }

        public override void Initialize()
        {
            input = new TVInputEngine();
            input.Initialize(true, false);
        }

        public override void Update(TimeSpan elapsedTime)
        {
            foreach (var key in keys)
                key.Value.Update(input.IsKeyPressed(key.Key));
        }

        public ButtonState GetKeyState(CONST_TV_KEY key)
        {
            return keys[key].State;
        }
    }
}
