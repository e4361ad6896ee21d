using System;

namespace CyraVo {

    /// <summary>
    /// Definisce un turno di lavoro...
    /// </summary>
    public struct turnoLavoro {

        public string codTurno { get; set; }

        public DateTime inizio { get; set; }

        public DateTime fine { get; set; }

        public intervalloDate periodo { get; set; }

        public int durataMinuti { get; set; }

        public int TNum { get; set; }
    }

    /// <summary>
    /// intervallo di date (START e STOP...)
    /// </summary>
    [Serializable]
    public struct intervalloDate {
        /// <summary>
        /// Unassigned bounds keep DateTime.MinValue, which isValid treats as not set.
        /// </summary>
        public DateTime inizio;
        public DateTime fine;

        ///<summary>
        ///verifica che questo intervallo sia validamente impostato...
        ///le date devono essere valorizzate e la data FINE deve essere posteriore alla data INIZIO
        ///</summary>
        ///<returns>true se è corretto, false in caso contrario</returns>
        public bool isValid
        {
            get
            {
                bool dI = false;
                bool dF = false;
                bool dIf = false;
                // 01/01/0001 reads as DateTime.MinValue in either day-first or month-first
                // culture, so this rejects only an unset bound.
                try { dI = inizio > Convert.ToDateTime(@"01/01/0001"); } catch { }
                try { dF = fine > Convert.ToDateTime(@"01/01/0001"); } catch { }
                // Needs fine strictly after inizio. Any positive span passes, e.g. one minute
                // gives about 0.0167 hours.
                try { dIf = fine.Subtract(inizio).TotalHours > 0; } catch { }
                return dI && dF && dIf;
            }
        }
    }
}
