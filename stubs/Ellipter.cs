// Stand-in for SeriousBit.Ellipter, the licence-key library. It refuses every key: no key is valid
// here, so the licence check of the program stays in force.
namespace SeriousBit.Ellipter
{
    public enum KeyStrength
    {
        L256
    }

    public class SerialsManager
    {
        public SerialsManager(KeyStrength strength)
        {
        }

        public string DeveloperName { get; set; }
        public string DeveloperSerial { get; set; }
        public string PublicKey { get; set; }

        public void RegisterDeveloper(string name, string serial)
        {
        }

        public bool IsValid(string key)
        {
            return false;
        }

        public string GetInfo(string key)
        {
            return string.Empty;
        }
    }
}
