/*
 * Empty class whose only member is a parameterless constructor that does nothing.
 */
using System.Timers;

namespace ElsaRen.DisplayDrivers.BaseObjects
{
    public class IrBase
    {
        public IrBase()
        {
        }
    }
}
