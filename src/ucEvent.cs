using System;

namespace CyraVo
{
    /// <summary>
    /// evento custom sollevato dagli user control verso la pagina padre
    /// </summary>
    public class ucEvent : EventArgs
    {
        /// <summary>
        /// tipo di evento sollevato
        /// </summary>
        public ucEvType tipo { get; }

        public ucEvent(ucEvType evType)
        {
            tipo = evType;
        }
    }
}
