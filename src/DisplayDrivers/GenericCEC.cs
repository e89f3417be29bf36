/*
 * Empty class whose only member is a parameterless constructor that does nothing.
 */
namespace ElsaRen.DisplayDrivers
{
    public class GenericCEC
    {
        public GenericCEC()
        {
        }
    }
}
