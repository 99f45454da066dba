/*
 * Keeps one shared instance, created by the static constructor and exposed through Current, that
 * records product, machine and session details. Init fills all four properties.
 */
using System.Reflection;

namespace Alvovio.Diag.Framework
{
    public class PingSingleton
    {
        public static PingSingleton Current { get { return _Instance; } }
        private static readonly PingSingleton _Instance;

        public PingSingleton() { }

        static PingSingleton()
        {
            _Instance = new PingSingleton();
        }

        public void Init(string product_id, string machine_id)
        {
            Product = product_id;
            SessionId = SdGuid.Guid();
            MachineId = machine_id;
            // GetCallingAssembly gives the assembly of the method that called Init, so the version
            // is the caller's.
            Version = Assembly.GetCallingAssembly().GetName().Version.ToString();
        }

        public string MachineId { get; set; }

        public string Product { get; set; }

        public string Version { get; set; }

        public string SessionId { get; set; }
    }
}
