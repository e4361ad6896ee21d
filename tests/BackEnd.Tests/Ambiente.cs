using System.IO;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace BackEnd.Tests
{
    /// <summary>
    /// preparazione comune a tutti i test: cartelle di lavoro
    /// </summary>
    internal static class Ambiente
    {
        public const string cartellaLog = "/tmp/backend-tests/logs/";

        [ModuleInitializer]
        internal static void Prepara()
        {
            Directory.CreateDirectory(cartellaLog);
            Db.Pronto();
        }
    }
}
