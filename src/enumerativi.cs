/*
 * Declares plain enumerations whose members take implicit values counted from zero. The default
 * value of each enum is therefore its first member.
 */
namespace CyraVo
{
    /// <summary>
    /// An uninitialized ucMode is readOnly, because that member is zero.
    /// </summary>
    public enum ucMode
    {
        readOnly,
        editEnabled
    }

    public enum tipoVistaMod
    {
        selezione,
        editing,
        inserting
    }

    public enum ucEvType
    {
        Delete,
        Edit,
        New,
        Reset,
        ReqUpdateParent,
        Selected
    }

    public enum tipoImg
    {
        annulla,
        approva,
        barcode,
        barcodeArancio,
        clona,
        conferma,
        elimina,
        modifica,
        notepad,
        notepadPdf,
        nuovo,
        seleziona,
        semaforoGiallo,
        semaforoRosso,
        semaforoVerde,
        stampa
    }

    /// <summary>
    /// Members are in alphabetical order, so their numbers don't rank severity: DEBUG is 0, ERROR
    /// is 2, FATAL is 4 and INFO is 5.
    /// </summary>
    public enum tipoLog
    { 
        DEBUG,
        DUMP_DIAGN,
        ERROR,
        EXCEPTION,
        FATAL,
        INFO,
        LEMMA,
        STARTUP,
        WARNING,
    }

    public enum siteNodeType
    {
        startContainer,
        endContainer,
        leaf
    }

    public enum runModes
    {
        normal,
        echoLemmi
    }

    /// <summary>
    /// Standard is the only member, and so also the default.
    /// </summary>
    public enum tipoAnagrafica
    {
        Standard
    }

    public enum dimImg
    {
        small,
        medium,
        large
    }

    public enum tipoFileImg
    {
        gif,
        jpg,
        png
    }

    public enum ChartType
    {
        due_D,
        tre_D
    }
}
