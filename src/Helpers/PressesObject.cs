using System;

namespace ElsaRen.Helpers
{
    ///<summary>
    /// Used for IR Buttons
    ///</summary>
    public class PressesObject
    {
        /// <summary>
        /// Each action may be null when the button has no behaviour for that gesture.
        /// </summary>
        public Action Press { get; set; }
        public Action Release { get; set; }
        public Action DblTap { get; set; }
        public Action Hold { get; set; }
    }
}
