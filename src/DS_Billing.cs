namespace CyraVo.DS_BillingTableAdapters
{
    // adapter del DataSet fatturazione: al momento si usa solo la connessione

    public class clientiTableAdapter : adattatoreBase
    {
    }

    public class CostiAssorbitiTableAdapter : adattatoreBase
    {
    }

    public class DocumentiTableAdapter : adattatoreBase
    {
    }

    public class RigheTableAdapter : adattatoreBase
    {
    }

    public class ScadenzeTableAdapter : adattatoreBase
    {
    }

    public class VATTableAdapter : adattatoreBase
    {
    }
}
