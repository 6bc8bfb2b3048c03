// The typed DataSet of the Dd tables and their table adapters, in the designer's manner, with the
// members that ZendeRel uses. The schema is in DataSetDd.sql.
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using ValsaRa.Properties;
using static ValsaRa.DataSetDd;

namespace ValsaRa
{
    public partial class DataSetDd : DataSet
    {
        // Each table declares its key and the columns that its rows read; the other columns come from
        // the query when the table is filled.
        public abstract class DdDataTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
        {
            protected DdDataTable(string tableName)
            {
                TableName = tableName;
            }

            /// <summary>
            /// Count and the indexer read Rows directly, so a row marked deleted but not yet
            /// accepted still counts and can be reached; an index outside 0 to Count - 1 throws
            /// from Rows.
            /// </summary>
            public int Count => Rows.Count;

            public TRow this[int index] => (TRow)Rows[index];

            protected override Type GetRowType() => typeof(TRow);

            /// <summary>
            /// Every row that the table creates comes from here as a TRow. Activator.CreateInstance
            /// with arguments finds only public constructors, so each row class needs a public
            /// constructor taking a DataRowBuilder, or creating a row throws
            /// MissingMethodException.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) =>
                (TRow)Activator.CreateInstance(typeof(TRow), builder);
        }

        public class DdDriverConfigDataTable : DdDataTable<DdDriverConfigRow>
        {
            public DdDriverConfigDataTable() : base("DdDriverConfig")
            {
                Columns.Add("DriverID", typeof(Guid));
                Columns.Add("ComputerName", typeof(string));
                Columns.Add("DriverConfigXml", typeof(string));
                // With DriverID as key, a fill into a table that still holds rows updates the row
                // with the same id instead of adding a second one; that only happens when
                // ClearBeforeFill is false.
                PrimaryKey = new[] { Columns["DriverID"] };
            }
        }

        public class DdDriverConfigRow : DataRow
        {
            public DdDriverConfigRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Reading a NULL DriverConfigXml or ComputerName throws InvalidCastException, since
            /// DBNull can't be cast to string.
            /// </summary>
            public string DriverConfigXml => (string)this["DriverConfigXml"];

            public string ComputerName => (string)this["ComputerName"];
        }

        public class DdDriversDataTable : DdDataTable<DdDriversRow>
        {
            public DdDriversDataTable() : base("DdDrivers")
            {
                Columns.Add("DriverID", typeof(Guid));
                PrimaryKey = new[] { Columns["DriverID"] };
            }
        }

        /// <summary>
        /// Declares no typed properties, so callers read the columns that the query brings by name.
        /// </summary>
        public class DdDriversRow : DataRow
        {
            public DdDriversRow(DataRowBuilder builder) : base(builder) { }
        }

        public class DdPanelDataTable : DdDataTable<DdPanelRow>
        {
            public DdPanelDataTable() : base("DdPanel")
            {
                Columns.Add("DriverID", typeof(Guid));
                Columns.Add("IP", typeof(string));
                Columns.Add("AddressFamily", typeof(int));
                // Keyed by driver and address together, so the table holds at most one row per
                // driver and IP, and a later fill without clearing overwrites the row with the
                // same pair.
                PrimaryKey = new[] { Columns["DriverID"], Columns["IP"] };
            }
        }

        public class DdPanelRow : DataRow
        {
            public DdPanelRow(DataRowBuilder builder) : base(builder) { }

            public string IP => (string)this["IP"];

            /// <summary>
            /// Reading a NULL IP or AddressFamily throws InvalidCastException.
            /// </summary>
            public int AddressFamily => (int)this["AddressFamily"];
        }
    }
}

namespace ValsaRa.DataSetDdTableAdapters
{
    /// <summary>
    /// Each query method builds its SqlCommand on the adapter's one Connection, so all calls of an
    /// adapter share it and its open or closed state.
    /// </summary>
    public abstract class DdTableAdapter : Component
    {
        private SqlConnection connection;

        public SqlConnection Connection
        {
            get
            {
                // Built from the valsaRaConnectionString setting when no connection was set or
                // null was set last; this class does not dispose the connection it holds.
                if (connection == null)
                {
                    connection = new SqlConnection(Settings.Default.valsaRaConnectionString);
                }
                return connection;
            }
            set { connection = value; }
        }

        /// <summary>
        /// When false, Fill keeps the table's rows, so a fill of only changed rows, as from
        /// FillByDriverIDAndTimestamp, overwrites the matching keys and leaves the rest.
        /// </summary>
        public bool ClearBeforeFill { get; set; } = true;

        // The values go to the parameters in the order in which their names first appear in the
        // SQL, as the designer orders the parameters of a query.
        private SqlCommand Command(string sql, object[] values)
        {
            SqlCommand command = new SqlCommand(sql, Connection);
            // Distinct gives a name used twice one value: SetIncConnectionStateTo names
            // @ConnectionState, @DriverID, @IP and @ConnectionState again, so its three values
            // fill the first three names in that order. A null value becomes DBNull.Value and
            // stores SQL NULL. Fewer values than names throw IndexOutOfRangeException, and extra
            // values are ignored.
            foreach (string name in Regex.Matches(sql, @"@\w+").Cast<Match>().Select(m => m.Value).Distinct())
            {
                command.Parameters.AddWithValue(name, values[command.Parameters.Count] ?? DBNull.Value);
            }
            return command;
        }

        // A connection that the caller handed in closed is opened only for the call.
        private T Run<T>(string sql, object[] values, Func<SqlCommand, T> run)
        {
            // Only a connection found closed is opened here and closed again in the finally, even
            // when the command throws; one the caller opened stays open, so several calls can
            // share it without reconnecting.
            bool wasClosed = Connection.State == ConnectionState.Closed;
            if (wasClosed)
            {
                Connection.Open();
            }
            try
            {
                return run(Command(sql, values));
            }
            finally
            {
                if (wasClosed)
                {
                    Connection.Close();
                }
            }
        }

        protected int Execute(string sql, params object[] values) =>
            Run(sql, values, command => command.ExecuteNonQuery());

        /// <summary>
        /// Execute returns the number of rows the statement touched, 0 when nothing matches; Scalar
        /// returns null when no row comes back and DBNull when the first value is NULL.
        /// </summary>
        protected object Scalar(string sql, params object[] values) =>
            Run(sql, values, command => command.ExecuteScalar());

        /// <summary>
        /// Doesn't need Run: SqlDataAdapter.Fill itself opens a closed connection and closes it
        /// afterwards, and leaves an open one open. It returns the number of rows added or
        /// refreshed.
        /// </summary>
        protected int Fill(DataTable dataTable, string sql, params object[] values)
        {
            if (ClearBeforeFill)
            {
                dataTable.Clear();
            }
            using (SqlDataAdapter adapter = new SqlDataAdapter(Command(sql, values)))
            {
                return adapter.Fill(dataTable);
            }
        }

        /// <summary>
        /// A new table each time, so ClearBeforeFill has nothing to clear and the caller owns the
        /// result.
        /// </summary>
        protected T GetData<T>(string sql, params object[] values) where T : DataTable, new()
        {
            T dataTable = new T();
            Fill(dataTable, sql, values);
            return dataTable;
        }
    }

    public class DdDriverConfigTableAdapter : DdTableAdapter
    {
        /// <summary>
        /// Returns how many drivers it stopped. The limit is exactly 24 hours back: a row confirmed
        /// at 10:00 is stopped by a call at 10:01 the next day, since the limit is then 10:01 of
        /// the day before. Rows with a NULL confirmation never match.
        /// </summary>
        public int StopUnconfirmedDriversAfterOneDay() =>
            Execute("UPDATE DdDriverConfig SET Running = 0, StopTime = GETDATE() WHERE Running = 1 AND RunningConfirmation < DATEADD(day, -1, GETDATE())");

        /// <summary>
        /// Clears StopTime and sets RunningConfirmation to now, so the one-day stop counts from
        /// this start; returns 0 when no row has the id, and nothing is inserted then.
        /// </summary>
        public int UpdateStart(Guid DriverID) =>
            Execute("UPDATE DdDriverConfig SET Running = 1, StartTime = GETDATE(), StopTime = NULL, RunningConfirmation = GETDATE() WHERE DriverID = @DriverID", DriverID);

        public int AddStartedDriver(Guid DriverID, int DriverType, string DriverName, string ComputerName, bool IsService, string DriverConfigXml) =>
            Execute("INSERT INTO DdDriverConfig (DriverID, DriverType, DriverName, ComputerName, IsService, DriverConfigXml, Running, StartTime, RunningConfirmation) VALUES (@DriverID, @DriverType, @DriverName, @ComputerName, @IsService, @DriverConfigXml, 1, GETDATE(), GETDATE())", DriverID, DriverType, DriverName, ComputerName, IsService, DriverConfigXml);

        public int UpdateConfig(string DriverConfigXml, Guid DriverID) =>
            Execute("UPDATE DdDriverConfig SET DriverConfigXml = @DriverConfigXml WHERE DriverID = @DriverID", DriverConfigXml, DriverID);

        public int UpdateStop(Guid DriverID) =>
            Execute("UPDATE DdDriverConfig SET Running = 0, StopTime = GETDATE() WHERE DriverID = @DriverID", DriverID);

        /// <summary>
        /// Refreshing this within every 24 hours keeps StopUnconfirmedDriversAfterOneDay from
        /// stopping the driver.
        /// </summary>
        public int UpdateRunningConfirmation(Guid DriverID) =>
            Execute("UPDATE DdDriverConfig SET RunningConfirmation = GETDATE() WHERE DriverID = @DriverID", DriverID);

        public DdDriverConfigDataTable GetData() => GetData<DdDriverConfigDataTable>("SELECT * FROM DdDriverConfig");

        public DdDriverConfigDataTable GetDataByDriverID(Guid DriverID) =>
            GetData<DdDriverConfigDataTable>("SELECT * FROM DdDriverConfig WHERE DriverID = @DriverID", DriverID);

        public int DeleteDriver(Guid DriverID) => Execute("DELETE FROM DdDriverConfig WHERE DriverID = @DriverID", DriverID);

        /// <summary>
        /// Counts rows of the type confirmed at or after Since, whatever their Running flag;
        /// COUNT(*) is 0 on no match and never NULL, so the cast holds.
        /// </summary>
        public int CountRunningSince(int DriverType, DateTime Since) =>
            (int)Scalar("SELECT COUNT(*) FROM DdDriverConfig WHERE DriverType = @DriverType AND RunningConfirmation >= @Since", DriverType, Since);

        /// <summary>
        /// Newest confirmation first, so row 0 is the driver of that type confirmed last; SQL
        /// Server puts NULL confirmations at the end of a descending order, and no match gives an
        /// empty table.
        /// </summary>
        public DdDriverConfigDataTable GetDataByLastRunningDriverType(int DriverType) =>
            GetData<DdDriverConfigDataTable>("SELECT * FROM DdDriverConfig WHERE DriverType = @DriverType ORDER BY RunningConfirmation DESC", DriverType);
    }

    public class DdDriversTableAdapter : DdTableAdapter
    {
        /// <summary>
        /// Drivers with at least one address whose Action is neither 0 nor NULL; IN lists each
        /// driver once, however many such addresses it has.
        /// </summary>
        private const string ExistingActions = "SELECT * FROM DdDrivers WHERE DriverID IN (SELECT DriverID FROM DdPanel WHERE Action <> 0)";

        public int UpdateDriver(string ComputerName, string DriverType, string DriverName, Guid DriverID) =>
            Execute("UPDATE DdDrivers SET ComputerName = @ComputerName, DriverType = @DriverType, DriverName = @DriverName WHERE DriverID = @DriverID", ComputerName, DriverType, DriverName, DriverID);

        public int AddDriver(Guid DriverID, string ComputerName, string DriverType, string DriverName) =>
            Execute("INSERT INTO DdDrivers (DriverID, ComputerName, DriverType, DriverName) VALUES (@DriverID, @ComputerName, @DriverType, @DriverName)", DriverID, ComputerName, DriverType, DriverName);

        public DdDriversDataTable GetDataByExistingActions() => GetData<DdDriversDataTable>(ExistingActions);

        public int FillByExistingActions(DdDriversDataTable dataTable) => Fill(dataTable, ExistingActions);
    }

    public class DdPanelTableAdapter : DdTableAdapter
    {
        private const string ByDriverAndIP = " WHERE DriverID = @DriverID AND IP = @IP";
        private const string ByDriverAndModul = " WHERE DriverID = @DriverID AND ModulID = @ModulID";
        private const string SelectByDriver = "SELECT * FROM DdPanel WHERE DriverID = @DriverID";
        private const string InsertRow = "INSERT INTO DdPanel (DriverID, IP, Action, ConnectionState, Connected, LastConnectTry, NextConnectTry, Mac, Hostname, IsActiveModule, AddressFamily) VALUES (@DriverID, @IP, @Action, @ConnectionState, @Connected, GETDATE(), DATEADD(second, @Seconds, GETDATE()), @Mac, @Hostname, @IsActiveModule, @AddressFamily)";

        // Updates the driver's row at the address.
        private int Update(string set, params object[] values) =>
            Execute("UPDATE DdPanel SET " + set + ByDriverAndIP, values);

        /// <summary>
        /// Touches every address of the driver: Action 0, not connected, and the next try at the
        /// given time.
        /// </summary>
        public int DriverStop(DateTime NextConnectTry, Guid DriverID) =>
            Execute("UPDATE DdPanel SET Action = 0, Connected = 0, NextConnectTry = @NextConnectTry WHERE DriverID = @DriverID", NextConnectTry, DriverID);

        /// <summary>
        /// Sets Action and NextConnectTry on every address of the driver and leaves Connected as it
        /// is.
        /// </summary>
        public int DriverStart(int Action, DateTime NextConnectTry, Guid DriverID) =>
            Execute("UPDATE DdPanel SET Action = @Action, NextConnectTry = @NextConnectTry WHERE DriverID = @DriverID", Action, NextConnectTry, DriverID);

        public DdPanelDataTable GetDataByDriverID(Guid DriverID) =>
            GetData<DdPanelDataTable>(SelectByDriver, DriverID);

        public int FillByDriverID(DdPanelDataTable dataTable, Guid DriverID) =>
            Fill(dataTable, SelectByDriver, DriverID);

        /// <summary>
        /// MAX over no rows gives NULL, which ExecuteScalar returns as DBNull and the as turns into
        /// null.
        /// </summary>
        public byte[] GetMaxTimestamp() => Scalar("SELECT MAX(Timestamp) FROM DdPanel") as byte[];

        /// <summary>
        /// Timestamp compares as binary, so only rows written after the given stamp come back. A
        /// null stamp goes as SQL NULL, the comparison is never true and no rows are added, though
        /// with ClearBeforeFill true the table is still emptied first.
        /// </summary>
        public int FillByDriverIDAndTimestamp(DdPanelDataTable dataTable, Guid DriverID, byte[] Timestamp) =>
            Fill(dataTable, "SELECT * FROM DdPanel WHERE DriverID = @DriverID AND Timestamp > @Timestamp", DriverID, Timestamp);

        public int DeleteAllRows(Guid DriverID) => Execute("DELETE FROM DdPanel WHERE DriverID = @DriverID", DriverID);

        public int DeleteRow(Guid DriverID, string IP) => Execute("DELETE FROM DdPanel" + ByDriverAndIP, DriverID, IP);

        public int SetAction(int Action, Guid DriverID, string IP) => Update("Action = @Action", Action, DriverID, IP);

        /// <summary>
        /// Seconds sets the delay from now: 30 puts NextConnectTry 30 seconds after LastConnectTry,
        /// which is also set to now.
        /// </summary>
        public int SetActionAndConnectTimes(int Action, decimal Seconds, bool IsActiveModule, Guid DriverID, string IP) =>
            Update("Action = @Action, LastConnectTry = GETDATE(), NextConnectTry = DATEADD(second, @Seconds, GETDATE()), IsActiveModule = @IsActiveModule", Action, Seconds, IsActiveModule, DriverID, IP);

        public int AddRow(Guid DriverID, string IP, int Action, int ConnectionState, bool Connected, decimal Seconds, string Mac, string Hostname, bool IsActiveModule, int AddressFamily) =>
            Execute(InsertRow, DriverID, IP, Action, ConnectionState, Connected, Seconds, Mac, Hostname, IsActiveModule, AddressFamily);

        /// <summary>
        /// Like SetActionAndConnectTimes, but leaves NextConnectTry as it is.
        /// </summary>
        public int SetActionAndLastConnectTry(int Action, bool IsActiveModule, Guid DriverID, string IP) =>
            Update("Action = @Action, LastConnectTry = GETDATE(), IsActiveModule = @IsActiveModule", Action, IsActiveModule, DriverID, IP);

        // Without a delay the next connect try stays NULL.
        public int AddRowWithNoNextConnect(Guid DriverID, string IP, int Action, int ConnectionState, bool Connected, string Mac, string Hostname, bool IsActiveModule, int AddressFamily) =>
            Execute(InsertRow, DriverID, IP, Action, ConnectionState, Connected, null, Mac, Hostname, IsActiveModule, AddressFamily);

        public int SetNextConnectTryDate(DateTime NextConnectTry, Guid DriverID, string IP) =>
            Update("NextConnectTry = @NextConnectTry", NextConnectTry, DriverID, IP);

        /// <summary>
        /// Rows whose next try equals DisabledDate are skipped, and so are rows where it is NULL,
        /// since &lt;&gt; with NULL is never true; every other matching row gets now as its next
        /// try.
        /// </summary>
        public int SetNextConnectTryNow(Guid DriverID, string IP, DateTime DisabledDate) =>
            Execute("UPDATE DdPanel SET NextConnectTry = GETDATE()" + ByDriverAndIP + " AND NextConnectTry <> @DisabledDate", DriverID, IP, DisabledDate);

        public int SetConnectedData(Guid ModulID, int Action, bool Connected, Guid DriverID, string IP) =>
            Update("ModulID = @ModulID, Action = @Action, Connected = @Connected", ModulID, Action, Connected, DriverID, IP);

        /// <summary>
        /// Unlike SetConnectedData, also stamps LastConnectTry with now.
        /// </summary>
        public int SetConnected(Guid ModulID, int Action, bool Connected, Guid DriverID, string IP) =>
            Update("ModulID = @ModulID, Action = @Action, Connected = @Connected, LastConnectTry = GETDATE()", ModulID, Action, Connected, DriverID, IP);

        // The module leaves the driver's other addresses, so that it stands at one address.
        public int ResetModulData(Guid DriverID, string IP, Guid ModulID) =>
            Execute("UPDATE DdPanel SET ModulID = NULL, IsActiveModule = 0 WHERE DriverID = @DriverID AND IP <> @IP AND ModulID = @ModulID", DriverID, IP, ModulID);

        /// <summary>
        /// Narrower than ResetModulData: only the driver's other addresses of the same family lose
        /// the module, and those also take the given Action. With the module at an IPv4 address,
        /// its rows at IPv6 addresses keep it.
        /// </summary>
        public int ResetModulDataAddressFamily(int Action, Guid DriverID, string IP, int AddressFamily, Guid ModulID) =>
            Execute("UPDATE DdPanel SET Action = @Action, ModulID = NULL, IsActiveModule = 0 WHERE DriverID = @DriverID AND IP <> @IP AND AddressFamily = @AddressFamily AND ModulID = @ModulID", Action, DriverID, IP, AddressFamily, ModulID);

        public int SetConnectedOffline(Guid ModulID, int Action, bool Connected, int ConnectionState, Guid DriverID, string IP) =>
            Update("ModulID = @ModulID, Action = @Action, Connected = @Connected, ConnectionState = @ConnectionState", ModulID, Action, Connected, ConnectionState, DriverID, IP);

        /// <summary>
        /// Marks the address disconnected and sets the next try to Seconds from now.
        /// </summary>
        public int SetDisconnected(int ConnectionState, decimal Seconds, Guid DriverID, string IP) =>
            Update("ConnectionState = @ConnectionState, Connected = 0, NextConnectTry = DATEADD(second, @Seconds, GETDATE())", ConnectionState, Seconds, DriverID, IP);

        /// <summary>
        /// Does the same for every address of the driver that holds the module.
        /// </summary>
        public int SetDisconnectedByModulID(int ConnectionState, decimal Seconds, Guid DriverID, Guid ModulID) =>
            Execute("UPDATE DdPanel SET ConnectionState = @ConnectionState, Connected = 0, NextConnectTry = DATEADD(second, @Seconds, GETDATE())" + ByDriverAndModul, ConnectionState, Seconds, DriverID, ModulID);

        public int SetError(string Error, string ErrorDetails, Guid DriverID, string IP) =>
            Update("Error = @Error, ErrorDetails = @ErrorDetails", Error, ErrorDetails, DriverID, IP);

        public int ClearErrorByIP(Guid DriverID, string IP) => Update("Error = NULL, ErrorDetails = NULL", DriverID, IP);

        public int SetHostname(string Hostname, Guid DriverID, string IP) => Update("Hostname = @Hostname", Hostname, DriverID, IP);

        public int SetMacAndHostname(string Mac, string Hostname, Guid DriverID, string IP) =>
            Update("Mac = @Mac, Hostname = @Hostname", Mac, Hostname, DriverID, IP);

        public int SetConnectionStateTo(int ConnectionState, Guid DriverID, string IP) =>
            Update("ConnectionState = @ConnectionState", ConnectionState, DriverID, IP);

        /// <summary>
        /// Only raises the state: a row at 2 called with 5 becomes 5 and the call returns 1. A row
        /// already at 5 or above, or at NULL, stays as it is and the call returns 0.
        /// </summary>
        public int SetIncConnectionStateTo(int ConnectionState, Guid DriverID, string IP) =>
            Execute("UPDATE DdPanel SET ConnectionState = @ConnectionState" + ByDriverAndIP + " AND ConnectionState < @ConnectionState", ConnectionState, DriverID, IP);

        /// <summary>
        /// The mirror of SetIncConnectionStateTo: it only lowers the state.
        /// </summary>
        public int SetDecConnectionStateTo(int ConnectionState, Guid DriverID, string IP) =>
            Execute("UPDATE DdPanel SET ConnectionState = @ConnectionState" + ByDriverAndIP + " AND ConnectionState > @ConnectionState", ConnectionState, DriverID, IP);

        /// <summary>
        /// Lowers to the given state each address of the driver that is not connected, stands above
        /// that state and whose next try has passed; a NULL next try doesn't match.
        /// </summary>
        public int SetTimeoutConnectionStates(int ConnectionState, Guid DriverID) =>
            Execute("UPDATE DdPanel SET ConnectionState = @ConnectionState WHERE DriverID = @DriverID AND Connected = 0 AND ConnectionState > @ConnectionState AND NextConnectTry < GETDATE()", ConnectionState, DriverID);

        /// <summary>
        /// All eleven SET values come before DriverID and IP, in the order of the SET clause; a
        /// null SerialNumber or ManagerId stores NULL.
        /// </summary>
        public int SetModulData(string AccessPointName, long AccessPointAddress, long Latitude, long Longitude, short SignalStrength, Guid ModulID, int ModulStatus, int ModulAddress, int ModulVersion, int? SerialNumber, Guid? ManagerId, Guid DriverID, string IP) =>
            Update("AccessPointName = @AccessPointName, AccessPointAddress = @AccessPointAddress, Latitude = @Latitude, Longitude = @Longitude, SignalStrength = @SignalStrength, ModulID = @ModulID, ModulStatus = @ModulStatus, ModulAddress = @ModulAddress, ModulVersion = @ModulVersion, SerialNumber = @SerialNumber, ManagerId = @ManagerId", AccessPointName, AccessPointAddress, Latitude, Longitude, SignalStrength, ModulID, ModulStatus, ModulAddress, ModulVersion, SerialNumber, ManagerId, DriverID, IP);

        public int SetModulID(Guid ModulID, Guid DriverID, string IP) => Update("ModulID = @ModulID", ModulID, DriverID, IP);

        /// <summary>
        /// These getters return null when no row matches and DBNull when the column is NULL. The
        /// two by module take the first row the server returns when several addresses hold the
        /// module, in no set order.
        /// </summary>
        public object GetModulID(Guid DriverID, string IP) => Scalar("SELECT ModulID FROM DdPanel" + ByDriverAndIP, DriverID, IP);

        public object GetConnectionState(Guid DriverID, string IP) => Scalar("SELECT ConnectionState FROM DdPanel" + ByDriverAndIP, DriverID, IP);

        public object GetHostNameByIP(Guid DriverID, string IP) => Scalar("SELECT Hostname FROM DdPanel" + ByDriverAndIP, DriverID, IP);

        public object GetIpAddress(Guid DriverID, Guid ModulID) => Scalar("SELECT IP FROM DdPanel" + ByDriverAndModul, DriverID, ModulID);

        public object GetHostName(Guid DriverID, Guid ModulID) => Scalar("SELECT Hostname FROM DdPanel" + ByDriverAndModul, DriverID, ModulID);

        public int? GetSecondsSinceLastConnectTry(Guid DriverID, Guid ModulID)
        {
            object value = Scalar("SELECT DATEDIFF(second, LastConnectTry, GETDATE()) FROM DdPanel" + ByDriverAndModul + " ORDER BY LastConnectTry DESC", DriverID, ModulID);
            // DATEDIFF gives an int, which is unboxed here; no row or a NULL LastConnectTry gives
            // null. The descending order takes the newest try, since SQL Server sorts NULL last
            // there: a try 90 seconds ago among older ones gives 90.
            return value is int ? (int)value : (int?)null;
        }

        /// <summary>
        /// Looks across every driver, newest LastConnectTry first, so row 0 is where the module
        /// tried last.
        /// </summary>
        public DdPanelDataTable GetDataByLastAddress(Guid ModulID) =>
            GetData<DdPanelDataTable>("SELECT * FROM DdPanel WHERE ModulID = @ModulID ORDER BY LastConnectTry DESC", ModulID);
    }

    public class DdQuickTableAdapter : DdTableAdapter
    {
    }
}
