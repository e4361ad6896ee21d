/*
 * Builds selector tables of the CDC rows, each with the label "DESCRIZIONE (COD_CDC)" and the code
 * as value. caricaCdC loads the table once through the adapter and then reuses it from session or
 * cache storage under the "_tblCdC" key, and both public methods call it before they read _tblCdC.
 */
namespace CyraVo
{
    /// <summary>
    /// mgr dati selettori
    /// </summary>
    public class selettori
    {
        protected DataLayer_AnagGen.CDCDataTable _tblCdC;

        // ctor
        public selettori() { }

        protected virtual void caricaCdC()
        {
            // The adapter and its connection string are set up on every call, even when the cached
            // table is then used instead.
            CyraVo.DataLayer_AnagGenTableAdapters.CDCTableAdapter taSA = new CyraVo.DataLayer_AnagGenTableAdapters.CDCTableAdapter();
            taSA.Connection.ConnectionString = memLayer.ML.CRS("UtenteCdcConnectionString");
            // Controllo se esiste in cache un mio oggetto "convertibile"...
            if (memLayer.ML.isInCacheObject("_tblCdC"))
            {
                if (memLayer.ML.serializeSession)
                {
                    _tblCdC = DataSetAdapter<DataLayer_AnagGen.CDCDataTable>.convert(memLayer.ML.dsSessionObj("_tblCdC"));
                }
                else
                {
                    _tblCdC = (DataLayer_AnagGen.CDCDataTable)memLayer.ML.objCacheObj("_tblCdC");
                }
            }
            else
            {
                // load
                _tblCdC = taSA.GetData();
                // store
                if (memLayer.ML.serializeSession)
                {
                    memLayer.ML.setSessionDataTable("_tblCdC", _tblCdC);
                }
                else
                {
                    memLayer.ML.setCacheVal("_tblCdC", _tblCdC);
                }
                // index
                memLayer.ML.addTabInCache("_tblCdC");
            }
        }

        public virtual DataLayer_generic.selettoreDataTable getSelAllCdC()
        {
            caricaCdC();
            // output
            DataLayer_generic.selettoreDataTable output = new DataLayer_generic.selettoreDataTable();
            string lbl;
            // scorro
            foreach (DataLayer_AnagGen.CDCRow riga in _tblCdC)
            {
                try
                {
                    // Example label: DESCRIZIONE "Magazzino" and COD_CDC "C01" give "Magazzino
                    // (C01)". A row whose typed column read throws, such as a DBNull value, is
                    // skipped by the empty catch.
                    lbl = $"{riga.DESCRIZIONE} ({riga.COD_CDC})";
                    // aggiungo
                    output.AddselettoreRow(lbl, riga.COD_CDC);
                }
                catch
                {
                }
            }
            return output;
        }

        public virtual DataLayer_generic.selettoreDataTable getSelCdCGer()
        {
            caricaCdC();
            // filtro su resultato filtrato
            DataLayer_AnagGen.CDCRow[] righeDaInserire = (DataLayer_AnagGen.CDCRow[])_tblCdC.Select(memLayer.ML.StringSessionObj("_AuthCdC"));
            // prep output
            DataLayer_generic.selettoreDataTable output = new DataLayer_generic.selettoreDataTable();
            string lbl;
            // scorro
            foreach (DataLayer_AnagGen.CDCRow riga in righeDaInserire)
            {
                try
                {
                    lbl = $"{riga.DESCRIZIONE} ({riga.COD_CDC})";
                    // aggiungo
                    output.AddselettoreRow(lbl, riga.COD_CDC);
                }
                catch
                {
                }
            }
            return output;
        }
    }
}
