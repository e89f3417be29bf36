/*
 * Empty class whose only member is a parameterless constructor that does nothing.
 */
using System.Timers;

namespace ElsaRen.DisplayDrivers.BaseObjects
{
    public class Rs232Base
    {
        public Rs232Base()
        {
        }
    }
}
