namespace ComponentFramework.Structures
{
    public enum ButtonState
    {
        Up,
        /// <summary>
        /// Went down since the last frame.
        /// </summary>
        Pressed,
        /// <summary>
        /// Held since an earlier frame.
        /// </summary>
        Down
    }

    /// <summary>
    /// A key or mouse button, as the input services read it once per frame.
    /// </summary>
    public class InputButton
    {
        public ButtonState State { get; private set; }

        internal void Update(bool isDown)
        {
            State = !isDown ? ButtonState.Up : State == ButtonState.Up ? ButtonState.Pressed : ButtonState.Down;
        }
    }
}
