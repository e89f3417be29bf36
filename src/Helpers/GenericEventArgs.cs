/*
 * Event arguments that carry one message of simple values: a type code, an index, a string and two
 * ushort values.
 */
using System;

namespace ElsaRen.Helpers
{
    ///<summary>
    ///Class for integer, simple type generic event handling 
    ///</summary>
    public class GenericEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves every number at zero and SValue null until the properties are set.
        /// </summary>
        public GenericEventArgs()
        {
        }

        /// <summary>
        /// Copies the five values in as given, with no checks, so a null string stays null.
        /// </summary>
        public GenericEventArgs(ushort msgType, ushort index, string sValue, ushort aValue, ushort dValue)
        {
            MsgType = msgType;
            Index = index;
            SValue = sValue;
            AValue = aValue;
            DValue = dValue;
        }

        public ushort AValue { get; set; }

        public ushort DValue { get; set; }

        public ushort Index { get; set; }

        public ushort MsgType { get; set; }

        public string SValue { get; set; }
    }
}
