<%@ Application Language="C#" %>
<script runat="server">
    // al primo avvio crea il DB dell'esempio dallo schema della libreria e dai dati di App_Data;
    // gira fuori dalla richiesta, dove fileMover usa i percorsi fisici senza rimapparli
    void Application_Start(object sender, EventArgs e)
    {
        var avvio = new System.Threading.Thread(creaDb);
        avvio.Start();
        avvio.Join();
    }

    void creaDb()
    {
        string master = CyraVo.memLayer.ML.confReadString("MasterConnectionString");
        var mgr = new CyraVo.dbUpdateManager(master, "~/App_Data/", "{0}_{1}.sql");
        if (!mgr.checkDbExisting("backendexample", master) && mgr.createDb("backendexample", master))
        {
            var db = new CyraVo.dbUpdateManager(CyraVo.memLayer.ML.confReadString("UtenteCdcConnectionString"), "~/App_Data/", "{0}_{1}.sql");
            db.execSql("schema.sql", 60);
            db.execSql("esempio.sql", 60);
        }
    }
</script>
