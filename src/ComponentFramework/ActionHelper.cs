using System;

namespace ComponentFramework
{
    public static class ActionHelper
    {
        /// <summary>
        /// Does nothing; an event can start as this and be raised without a null check.
        /// </summary>
        public static readonly Action NullAction = delegate { };
    }
}
