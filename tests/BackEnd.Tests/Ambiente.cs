using System.IO;

namespace BackEnd.Tests
{
    /// <summary>
    /// base di tutte le classi di test: prepara l'ambiente prima del primo test
    /// </summary>
    public abstract class Prova
    {
        protected Prova()
        {
            Ambiente.Prepara();
        }

        /// <summary>
        /// ricarica il vocabolario; sta qui perché Mono inizializza DataWrap (che legge il DB) già
        /// quando compila un metodo che lo nomina, e i costruttori dei test vengono prima del DB
        /// </summary>
        protected static void ricaricaVocabolario()
        {
            CyraVo.DataWrap.DW.resetVocabolario();
        }
    }

    /// <summary>
    /// preparazione comune a tutti i test: cartella dei log e DB di test
    /// </summary>
    internal static class Ambiente
    {
        public const string cartellaLog = "/tmp/backend-tests/logs/";

        internal static void Prepara()
        {
            Directory.CreateDirectory(cartellaLog);
            Db.Pronto();
        }
    }
}
