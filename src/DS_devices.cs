/*
 * Maps AnagDevices rows by device secret: getByDeviceSecret reads a device's domain and user, and
 * insertQuery registers a new device. Three delete methods remove devices by secret, by name, or
 * for a whole domain/user pair. Every statement goes through the shared riempi/esegui helpers with
 * each parameter name paired with its value.
 */
using System;
using System.Data;

namespace CyraVo
{
    /// <summary>
    /// DataSet tipizzato dei dispositivi autorizzati tramite cookie
    /// </summary>
    public class DS_devices : DataSet
    {
        public class AnagDevicesDataTable : tabellaTipizzata<AnagDevicesRow>
        {
            /// <summary>
            /// Loads only four of the columns that insertQuery writes; MatrOpr, Description,
            /// DataIns and IPv4 stay in the database and are never read here.
            /// </summary>
            public AnagDevicesDataTable() : base("AnagDevices", "DeviceSecret", typeof(string), "Dominio", typeof(string), "User_Name", typeof(string), "DeviceName", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new AnagDevicesRow(builder); }
        }

        public class AnagDevicesRow : DataRow
        {
            internal AnagDevicesRow(DataRowBuilder rb) : base(rb) { }
            /// <summary>
            /// Casts directly, so reading a DBNull Dominio or User_Name throws
            /// InvalidCastException.
            /// </summary>
            public string Dominio { get { return (string)this["Dominio"]; } set { this["Dominio"] = value; } }
            public string User_Name { get { return (string)this["User_Name"]; } set { this["User_Name"] = value; } }
        }
    }
}

namespace CyraVo.DS_devicesTableAdapters
{
    public class AnagDevicesTableAdapter : adattatoreBase
    {
        public DS_devices.AnagDevicesDataTable getByDeviceSecret(string DeviceSecret)
        {
            return riempi<DS_devices.AnagDevicesDataTable>("SELECT DeviceSecret, Dominio, User_Name, DeviceName FROM AnagDevices WHERE DeviceSecret = @DeviceSecret", "@DeviceSecret", DeviceSecret);
        }

        public int insertQuery(string DeviceSecret, string Dominio, string User_Name, int MatrOpr, string DeviceName, string Description, DateTime? DataIns, string IPv4)
        {
            return esegui("INSERT INTO AnagDevices (DeviceSecret, Dominio, User_Name, MatrOpr, DeviceName, Description, DataIns, IPv4) VALUES (@DeviceSecret, @Dominio, @User_Name, @MatrOpr, @DeviceName, @Description, @DataIns, @IPv4)",
                "@DeviceSecret", DeviceSecret, "@Dominio", Dominio, "@User_Name", User_Name, "@MatrOpr", MatrOpr, "@DeviceName", DeviceName, "@Description", Description, "@DataIns", DataIns, "@IPv4", IPv4);
        }

        public int delByDeviceSecret(string DeviceSecret)
        {
            return esegui("DELETE FROM AnagDevices WHERE DeviceSecret = @DeviceSecret", "@DeviceSecret", DeviceSecret);
        }

        /// <summary>
        /// Matches on name alone, so every device sharing that name is removed, whatever its secret
        /// or owner.
        /// </summary>
        public int delByDeviceName(string DeviceName)
        {
            return esegui("DELETE FROM AnagDevices WHERE DeviceName = @DeviceName", "@DeviceName", DeviceName);
        }

        public int delByDominioUser(string Dominio, string User_Name)
        {
            // Both conditions must match; removes every device registered for that domain and user
            // at once.
            return esegui("DELETE FROM AnagDevices WHERE Dominio = @Dominio AND User_Name = @User_Name", "@Dominio", Dominio, "@User_Name", User_Name);
        }
    }
}
