/*
 * Records driver processes and their per-IP panel rows in a database through four typed table
 * adapters that all share the one SqlConnection passed to the constructor. The driver-config
 * methods log a driver's start, config, stop and heartbeat. The panel methods track, for each
 * driver and IP, the requested action, the connection state, the module data and when the next
 * connect attempt is due. Many writes use update-then-insert: if the update affects zero rows, a
 * new row is added. The scalar getters unwrap query results and return a default when the value is
 * null or of another type.
 */
using ValsaRa;
using ValsaRa.Properties;
using LannezoDrivers;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using static ValsaRa.DataSetDd;

namespace ValsaRa
{
    /// <summary>
    /// Holds no connection logic of its own; each public method maps to one or two adapter queries,
    /// and the enum values are converted to int before they are stored.
    /// </summary>
    public class ZendeRel : IDisposable
    {
        /// <summary>
        /// Stored as given; Dispose releases only the adapters, so closing or disposing the
        /// connection is left to the caller.
        /// </summary>
        private SqlConnection connection;
        private DataSetDdTableAdapters.DdDriverConfigTableAdapter taDdDriverConfig;
        private DataSetDdTableAdapters.DdDriversTableAdapter taDdDrivers;
        private DataSetDdTableAdapters.DdPanelTableAdapter taDdPanel;
        /// <summary>
        /// Public so callers can run its queries directly; it is bound to the same connection as
        /// the private adapters.
        /// </summary>
        public DataSetDdTableAdapters.DdQuickTableAdapter taDdQuick;


        /// <summary>
        /// Each value is written to panel rows as its int (SetAction, AddRow, DriverStart), so the
        /// numbers must stay stable for rows already stored.
        /// </summary>
        public enum DdActions { None = 0, Ping = 1, Connect = 2, Hybrid = 3, Data = 4 }

        /// <summary>
        /// Stored as ints and read back by a plain cast in GetConnectionState, so existing numbers
        /// must not change; IncConnectionStateTo also relies on the ordering by comparing against
        /// HybridOK.
        /// </summary>
        public enum DdConnectionStates
        {
            Off = 0,
            No = 1,
            Timeout = 2,
            Unknown = 3,
            MacError = 18,
            CodError = 19,
            PingOK = 20,
            ToManyConnections = 36,
            ModulLocked = 37,
            WrongPasswordError = 38,
            MissingPasswordError = 39,
            ConnectionOK = 40,
            HybridOK_UnknownType = 50,
            HybridOffline = 59,
            HybridOK = 60
        }



        /// <summary>
        /// When ClearUnconfirmedDrivers is true, the adapter's StopUnconfirmedDriversAfterOneDay
        /// query runs once, right after every adapter has its connection.
        /// </summary>
        public ZendeRel(SqlConnection Connection, bool ClearUnconfirmedDrivers = false)
        {
            connection = Connection;

            taDdDriverConfig = new DataSetDdTableAdapters.DdDriverConfigTableAdapter();
            taDdDriverConfig.Connection = Connection;

            taDdDrivers = new DataSetDdTableAdapters.DdDriversTableAdapter();
            taDdDrivers.Connection = Connection;

            taDdPanel = new DataSetDdTableAdapters.DdPanelTableAdapter();
            // With ClearBeforeFill off, each Fill merges into the caller's table instead of
            // emptying it; this lets the incremental FillPanel add only changed rows, so the full
            // reload clears the table itself.
            taDdPanel.ClearBeforeFill = false;
            taDdPanel.Connection = Connection;

            taDdQuick = new DataSetDdTableAdapters.DdQuickTableAdapter();
            taDdQuick.Connection = Connection;

            if (ClearUnconfirmedDrivers)
            {
                taDdDriverConfig.StopUnconfirmedDriversAfterOneDay();
            }
        }

        public void Dispose()
        {
            taDdDriverConfig?.Dispose();
            taDdDrivers?.Dispose();
            taDdPanel?.Dispose();
            taDdQuick?.Dispose();
        }

        /// <summary>
        /// Only the driver types listed below are recorded; any other type is ignored without
        /// error. UpdateStart returns the affected row count: 0 means no row exists for driverID
        /// yet, so one is inserted with the trimmed name (a null name would throw) and this
        /// machine's name; otherwise only the config XML is refreshed.
        /// </summary>
        public void DriverConfig_Start(Guid driverID, LANNEZO3.ConnectionDrivers DriverType, string DriverName, bool IsService, string DriverConfigXml)
        {
            switch (DriverType)
            {
                case LANNEZO3.ConnectionDrivers.Vending:
                case LANNEZO3.ConnectionDrivers.Service2:
                case LANNEZO3.ConnectionDrivers.Advertiser:
                case LANNEZO3.ConnectionDrivers.PriceService:
                case LANNEZO3.ConnectionDrivers.Vending2:
                case LANNEZO3.ConnectionDrivers.MailerService:
                case LANNEZO3.ConnectionDrivers.ElravioTypes:
                case LANNEZO3.ConnectionDrivers.ElravioIndoorLocator:
                case LANNEZO3.ConnectionDrivers.ElravioOrderManager:
                    if (taDdDriverConfig.UpdateStart(driverID) == 0)
                    {
                        taDdDriverConfig.AddStartedDriver(driverID, (int)DriverType, DriverName.Trim(), SystemInformation.ComputerName, IsService, DriverConfigXml);
                    }
                    else
                    {
                        taDdDriverConfig.UpdateConfig(DriverConfigXml, driverID);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Tries UpdateStop up to four times, sleeping one second after each SqlException. The
        /// fourth failure propagates, so the calling thread can block for about three seconds
        /// before it throws.
        /// </summary>
        public void DriverConfig_Stop(Guid driverID)
        {
            try
            {
                taDdDriverConfig.UpdateStop(driverID);
            }
            catch (SqlException)
            {
                Thread.Sleep(1000);
                try
                {
                    taDdDriverConfig.UpdateStop(driverID);
                }
                catch (SqlException)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        taDdDriverConfig.UpdateStop(driverID);
                    }
                    catch (SqlException)
                    {
                        Thread.Sleep(1000);
                        taDdDriverConfig.UpdateStop(driverID);
                    }
                }
            }
        }

        public void DriverConfig_RunningConfirmation(Guid driverID)
        {
            taDdDriverConfig.UpdateRunningConfirmation(driverID);
        }

        public DataSetDd.DdDriverConfigDataTable DriverConfig_GetTable()
        {
            return taDdDriverConfig.GetData();
        }

        /// <summary>
        /// GetDataByDriverID may return several rows; only the first is used, and null means the
        /// driver has no config row.
        /// </summary>
        public DataSetDd.DdDriverConfigRow DriverConfig_GetRow(Guid ID)
        {
            DdDriverConfigDataTable dt = taDdDriverConfig.GetDataByDriverID(ID);
            if (dt.Count > 0)
            {
                return dt[0];
            }
            else
            {
                return null;
            }
        }

        public bool DriverConfig_DeleteRow(Guid ID)
        {
            // True only when the delete removed at least one row.
            return taDdDriverConfig.DeleteDriver(ID) > 0;
        }

        /// <summary>
        /// The cutoff is local time minus Hours; for example, Hours = 2 at 14:00 asks whether any
        /// driver of that type counts as running since 12:00.
        /// </summary>
        public bool DriverConfig_IsDriverRunninWithinLastHours(LANNEZO3.ConnectionDrivers DriverType, int Hours)
        {
            return taDdDriverConfig.CountRunningSince((int)DriverType, DateTime.Now.AddHours(-Hours)) > 0;
        }

        public string DriverConfig_GetLastIndoorLocatorAddress()
        {
            DataSetDd.DdDriverConfigDataTable dt = taDdDriverConfig.GetDataByLastRunningDriverType((int)LANNEZO3.ConnectionDrivers.ElravioIndoorLocator);
            if (dt.Count > 0)
            {
                using (StringReader stringReader = new StringReader(dt[0].DriverConfigXml))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader))
                    {
                        DataSetDriverConfig.DbOrderManagerDataTable deviceConfigTable = new DataSetDriverConfig.DbOrderManagerDataTable();
                        // The XML is parsed into the order-manager table schema, whose first row
                        // supplies HardwareConfig.
                        deviceConfigTable.ReadXml(xmlReader);

                        if (deviceConfigTable.Rows.Count > 0 && !string.IsNullOrEmpty(deviceConfigTable[0].HardwareConfig) && deviceConfigTable[0].HardwareConfig.Contains(":"))
                        {
                            if (deviceConfigTable[0].HardwareConfig.StartsWith("HOSTNAME:"))
                            {
                                string[] config = deviceConfigTable[0].HardwareConfig.Split(':');

                                return dt[0].ComputerName + ":" + config[1];
                            }

                            return deviceConfigTable[0].HardwareConfig;
                        }
                    }
                }

                return dt[0].ComputerName + ":30000";
            }

            return null;
        }

        /// <summary>
        /// Update-then-insert keyed by driverID, so calling it repeatedly keeps a single row per
        /// driver.
        /// </summary>
        public void AddDriver(Guid driverID, string Computername, string DriverType, string DriverName)
        {
            if (taDdDrivers.UpdateDriver(Computername, DriverType, DriverName, driverID) == 0)
            {
                taDdDrivers.AddDriver(driverID, Computername, DriverType, DriverName);
            }
        }

        /// <summary>
        /// GetDrivers returns a new table, while FillDrivers loads into a table the caller already
        /// holds, for example one that is bound to a grid.
        /// </summary>
        public DataSetDd.DdDriversDataTable GetDrivers()
        {
            return taDdDrivers.GetDataByExistingActions();
        }

        public void FillDrivers(DataSetDd.DdDriversDataTable dt)
        {
            taDdDrivers.FillByExistingActions(dt);
        }

        public void DriverStop(Guid driverID)
        {
            // Passes the null-date marker as the date argument of the adapter's stop query.
            taDdPanel.DriverStop(LANNEZO3.Globals.NullDate, driverID);
        }

        public void DriverStart(Guid driverID)
        {
            // Starting requests the Hybrid action, together with the null-date marker.
            taDdPanel.DriverStart((int)DdActions.Hybrid, LANNEZO3.Globals.NullDate, driverID);
        }

        public DataSetDd.DdPanelDataTable GetPanel(Guid driverID)
        {
            return taDdPanel.GetDataByDriverID(driverID);
        }

        /// <summary>
        /// Full reload. The maximum timestamp is read before the fill, so a row that changes
        /// between the two queries is at or above the returned value and shows up again in the next
        /// incremental fill instead of being missed.
        /// </summary>
        public byte[] FillPanel(DataSetDd.DdPanelDataTable dtPanel, Guid driverID)
        {
            dtPanel.Clear();

            byte[] maxTimestamp = taDdPanel.GetMaxTimestamp();

            taDdPanel.FillByDriverID(dtPanel, driverID);

            return maxTimestamp;
        }
        /// <summary>
        /// Only detects a nested or overlapping incremental FillPanel and writes a console line;
        /// the call still proceeds.
        /// </summary>
        bool reenter = false;
        /// <summary>
        /// Incremental reload; a caller would typically do ts = FillPanel(dt, id) and then
        /// repeatedly ts = FillPanel(dt, id, ts). A null timestamp falls back to the full reload,
        /// which clears the table. Otherwise the rows selected by the given timestamp are merged
        /// in, and the maximum read before that fill is returned for the next call.
        /// </summary>
        public byte[] FillPanel(DataSetDd.DdPanelDataTable dtPanel, Guid driverID, byte[] maxTimestamp)
        {
            if (reenter)
            {
                Console.WriteLine("DdPanelDataTable FillPanel reenter");
            }
            reenter = true;

            try
            {
                if (maxTimestamp == null)
                {
                    return FillPanel(dtPanel, driverID);
                }

                byte[] oldmaxTimestamp = taDdPanel.GetMaxTimestamp();

                taDdPanel.FillByDriverIDAndTimestamp(dtPanel, driverID, maxTimestamp);

                return oldmaxTimestamp;
            }
            finally
            {
                // Runs on the early return and on exceptions too, so the flag never stays set.
                reenter = false;
            }
        }

        public void DeleteAllRows(Guid driverID)
        {
            taDdPanel.DeleteAllRows(driverID);
        }

        public void DeleteRow(Guid driverID, string ip)
        {
            taDdPanel.DeleteRow(driverID, ip);
        }

        public void SetAction(Guid driverID, string ip, DdActions action)
        {
            taDdPanel.SetAction((int)action, driverID, ip);
        }

        /// <summary>
        /// NullDate and DisabledDate are stored as explicit dates. A future date is turned into
        /// whole seconds from now: 90.7 s ahead gives 907,000,000 ticks, and integer division by
        /// 10,000,000 gives 90. A date now or in the past uses the overload without a delay.
        /// </summary>
        public void SetActionAndLastConnectTry(Guid driverID, string ip, DdActions action, DateTime nextConnect, bool SetIsActiveModule, AddressFamily addressFamily = AddressFamily.Unknown)
        {
            if (nextConnect == LANNEZO3.Globals.NullDate || nextConnect == LANNEZO3.Globals.DisabledDate)
            {
                SetActionAndLastConnectTryAndNextTryDate(driverID, ip, action, nextConnect, SetIsActiveModule, addressFamily);
            }
            else
            {
                long ticks = nextConnect.Ticks - DateTime.Now.Ticks;

                if (ticks > 0)
                {
                    SetActionAndLastConnectTry(driverID, ip, action, ticks / TimeSpan.TicksPerSecond, SetIsActiveModule, addressFamily);
                }
                else
                {
                    SetActionAndLastConnectTry(driverID, ip, action, SetIsActiveModule, addressFamily);
                }
            }
        }

        /// <summary>
        /// Update-then-insert. A new row starts in state No, with the boolean column false and
        /// empty strings, and stores the given delay in seconds.
        /// </summary>
        public void SetActionAndLastConnectTry(Guid driverID, string ip, DdActions action, decimal nextConnectInSeconds, bool SetIsActiveModule, AddressFamily addressFamily = AddressFamily.Unknown)
        {
            if (taDdPanel.SetActionAndConnectTimes((int)action, nextConnectInSeconds, SetIsActiveModule, driverID, ip) == 0)
            {
                taDdPanel.AddRow(driverID, ip, (int)action, (int)DdConnectionStates.No, false, nextConnectInSeconds, "", "", SetIsActiveModule, (int)addressFamily);
            }
        }

        /// <summary>
        /// Like the seconds overload, but an inserted row gets a delay of 0 seconds.
        /// </summary>
        public void SetActionAndLastConnectTry(Guid driverID, string ip, DdActions action, bool SetIsActiveModule, AddressFamily addressFamily = AddressFamily.Unknown)
        {
            if (taDdPanel.SetActionAndLastConnectTry((int)action, SetIsActiveModule, driverID, ip) == 0)
            {
                taDdPanel.AddRow(driverID, ip, (int)action, (int)DdConnectionStates.No, false, 0, "", "", SetIsActiveModule, (int)addressFamily);
            }
        }

        /// <summary>
        /// Inserts without a next-connect delay when no row matched, then always writes
        /// NextTryDate, so existing and new rows end up with the same date.
        /// </summary>
        private void SetActionAndLastConnectTryAndNextTryDate(Guid driverID, string ip, DdActions action, DateTime NextTryDate, bool SetIsActiveModule, AddressFamily addressFamily = AddressFamily.Unknown)
        {
            if (taDdPanel.SetActionAndLastConnectTry((int)action, SetIsActiveModule, driverID, ip) == 0)
            {
                taDdPanel.AddRowWithNoNextConnect(driverID, ip, (int)action, (int)DdConnectionStates.No, false, "", "", SetIsActiveModule, (int)addressFamily);
            }

            taDdPanel.SetNextConnectTryDate(NextTryDate, driverID, ip);
        }


        /// <summary>
        /// Any SqlException is swallowed, so a failed request leaves the row unchanged and the
        /// caller is not told.
        /// </summary>
        public void SetNextConnectTryNow(Guid driverID, string ip)
        {
            try
            {
                taDdPanel.SetNextConnectTryNow(driverID, ip, LANNEZO3.Globals.DisabledDate);
            }
            catch (SqlException)
            {
            }
        }

        public void SetConnectedData(Guid driverID, string ip, Guid ModulID)
        {
            taDdPanel.SetConnectedData(ModulID, (int)DdActions.Data, true, driverID, ip);
        }

        public void SetConnecting(Guid driverID, string ip, Guid ModulID)
        {
            // An empty module ID skips the reset, and only the connected flags and Data action are
            // written.
            if (ModulID != Guid.Empty)
            {
                taDdPanel.ResetModulData(driverID, ip, ModulID);
            }

            taDdPanel.SetConnected(ModulID, (int)DdActions.Data, true, driverID, ip);
        }
        /// <summary>
        /// Same as the overload above, but the reset also stores the address family and the Hybrid
        /// action.
        /// </summary>
        public void SetConnecting(Guid driverID, string ip, AddressFamily addressFamily, Guid ModulID)
        {
            if (ModulID != Guid.Empty)
            {
                taDdPanel.ResetModulDataAddressFamily((int)DdActions.Hybrid, driverID, ip, (int)addressFamily, ModulID);
            }

            taDdPanel.SetConnected(ModulID, (int)DdActions.Data, true, driverID, ip);
        }

        /// <summary>
        /// Marks the row offline: action None, boolean column false and state HybridOffline, after
        /// the same optional module reset as SetConnecting.
        /// </summary>
        public void SetConnectedOffline(Guid driverID, string ip, AddressFamily addressFamily, Guid ModulID)
        {
            if (ModulID != Guid.Empty)
            {
                taDdPanel.ResetModulDataAddressFamily((int)DdActions.Hybrid, driverID, ip, (int)addressFamily, ModulID);
            }

            taDdPanel.SetConnectedOffline(ModulID, (int)DdActions.None, false, (int)DdConnectionStates.HybridOffline, driverID, ip);
        }
        public void SetConnectedOffline(Guid driverID, string ip, Guid ModulID)
        {
            if (ModulID != Guid.Empty)
            {
                taDdPanel.ResetModulData(driverID, ip, ModulID);
            }

            taDdPanel.SetConnectedOffline(ModulID, (int)DdActions.None, false, (int)DdConnectionStates.HybridOffline, driverID, ip);
        }

        /// <summary>
        /// Two separate statements: state Off with a delay of 0 seconds, then the explicit date
        /// overwrites the next try. They are not atomic, so a reader between the two can see the
        /// delay of 0.
        /// </summary>
        public void SetDisconnected(Guid driverID, string ip, DateTime nextConnectTry)
        {
            taDdPanel.SetDisconnected((int)DdConnectionStates.Off, 0, driverID, ip);
            taDdPanel.SetNextConnectTryDate(nextConnectTry, driverID, ip);
        }

        public void SetDisconnected(Guid driverID, string ip, decimal nextConnectInSeconds)
        {
            taDdPanel.SetDisconnected((int)DdConnectionStates.Off, nextConnectInSeconds, driverID, ip);
        }

        /// <summary>
        /// Matches rows by module ID instead of IP, so every row of that module under the driver is
        /// reset.
        /// </summary>
        public void SetDisconnected(Guid driverID, Guid modulID, decimal nextConnectInSeconds)
        {
            taDdPanel.SetDisconnectedByModulID((int)DdConnectionStates.Off, nextConnectInSeconds, driverID, modulID);
        }

        public void SetException(Guid driverID, string ip, Exception ex)
        {
            // Stores both the short message and the full ToString, which includes the stack trace.
            taDdPanel.SetError(ex.Message, ex.ToString(), driverID, ip);
        }

        public void SetHostname(Guid driverID, string ip, string hostname)
        {
            taDdPanel.SetHostname(hostname, driverID, ip);
        }

        public void SetMacAndHostname(Guid driverID, string ip, string mac, string hostname)
        {
            taDdPanel.SetMacAndHostname(mac, hostname, driverID, ip);
        }

        public void SetConnectionStateTo(Guid driverID, string ip, DdConnectionStates state)
        {
            taDdPanel.SetConnectionStateTo((int)state, driverID, ip);
        }

        /// <summary>
        /// Only HybridOK among the named states passes the &gt;= check, so the stored error is
        /// cleared just for that state. The return value is the row count from the increment query.
        /// </summary>
        public int IncConnectionStateTo(Guid driverID, string ip, DdConnectionStates state)
        {
            if (state >= DdConnectionStates.HybridOK)
            {
                taDdPanel.ClearErrorByIP(driverID, ip);
            }
            return taDdPanel.SetIncConnectionStateTo((int)state, driverID, ip);
        }

        /// <summary>
        /// Also resets the action to None, so no further action stays requested for that IP.
        /// </summary>
        public void DecConnectionStateTo(Guid driverID, string ip, DdConnectionStates state)
        {
            taDdPanel.SetDecConnectionStateTo((int)state, driverID, ip);
            taDdPanel.SetAction((int)DdActions.None, driverID, ip);
        }

        public void SetModulData(Guid driverID, string ip, string AccessPointName, long AccessPointAddress, long Latitude, long Longitude, int SignalStrength, Guid ModulID, int ModulStatus, int ModulAddress, int ModulVersion, int? SerialNumber, Guid? ManagerId)
        {
            // SignalStrength is narrowed to short; in the default unchecked context, 40000 wraps
            // to -25536.
            taDdPanel.SetModulData(AccessPointName, AccessPointAddress, Latitude, Longitude, (short)SignalStrength, ModulID, ModulStatus, ModulAddress, ModulVersion, SerialNumber, ManagerId, driverID, ip);
        }

        public void SetModulID(Guid driverID, string ip, Guid ModulID)
        {
            taDdPanel.SetModulID(ModulID, driverID, ip);
        }

        /// <summary>
        /// A DBNull or null result fails the type check and yields Guid.Empty, the same value as
        /// when no row exists.
        /// </summary>
        public Guid GetModulID(Guid driverID, string ip)
        {
            object value = taDdPanel.GetModulID(driverID, ip);
            if (value != null && value.GetType() == typeof(Guid))
            {
                return (Guid)value;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Needs an exact int; anything else reads as Off. The cast does not validate, so an
        /// unlisted stored number becomes an unnamed enum value.
        /// </summary>
        public DdConnectionStates GetConnectionState(Guid driverID, string ip)
        {
            object value = taDdPanel.GetConnectionState(driverID, ip);
            if (value != null && value.GetType() == typeof(int))
            {
                return (DdConnectionStates)value;
            }
            return DdConnectionStates.Off;
        }

        public string GetIpAddress(Guid driverID, Guid modulID)
        {
            object value = taDdPanel.GetIpAddress(driverID, modulID);
            if (value != null && value.GetType() == typeof(string))
            {
                return (string)value;
            }
            return "";
        }

        /// <summary>
        /// Walks the rows in query order and keeps the first IPv4 address, the first IPv6 address
        /// and the first address of any other family except Unspecified, stopping once all three
        /// are found. The result is null when nothing matched; otherwise it is padded to three
        /// entries in the order found. For example, rows v6 A, v4 B, v6 C give [A, B, ""].
        /// </summary>
        public string[] GetLastAddresses(Guid modulID)
        {
            bool ipv4Done = false;
            bool ipv6Done = false;
            bool unknownDone = false;

            List<string> addresses = new List<string>();

            foreach (DataSetDd.DdPanelRow row in taDdPanel.GetDataByLastAddress(modulID))
            {
                switch ((AddressFamily)row.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        if (!ipv4Done)
                        {
                            addresses.Add(row.IP);
                            ipv4Done = true;
                        }
                        break;
                    case AddressFamily.InterNetworkV6:
                        if (!ipv6Done)
                        {
                            addresses.Add(row.IP);
                            ipv6Done = true;
                        }
                        break;
                    case AddressFamily.Unspecified:
                        //do nothing
                        break;
                    default:
                        if (!unknownDone)
                        {
                            addresses.Add(row.IP);
                            unknownDone = true;
                        }
                        break;
                }
                if (ipv4Done && ipv6Done && unknownDone)
                {
                    break;
                }
            }

            if (addresses.Count == 0)
            {
                return null;
            }

            while (addresses.Count < 3)
            {
                addresses.Add("");
            }

            return addresses.ToArray();
        }


        public string GetHostName(Guid driverID, string ip)
        {
            object value = taDdPanel.GetHostNameByIP(driverID, ip);
            if (value != null && value.GetType() == typeof(string))
            {
                return (string)value;
            }
            return "";
        }

        public string GetHostName(Guid driverID, Guid modulID)
        {
            object value = taDdPanel.GetHostName(driverID, modulID);
            if (value != null && value.GetType() == typeof(string))
            {
                return (string)value;
            }
            return "";
        }

        public int GetSecondsSinceLastConnectTry(Guid driverID, Guid modulID)
        {
            // A null result becomes int.MaxValue, meaning no attempt is known. Math.Abs drops the
            // sign, so -30 and 30 both give 30.
            return Math.Abs(taDdPanel.GetSecondsSinceLastConnectTry(driverID, modulID) ?? int.MaxValue);
        }

        /// <summary>
        /// returns true if changes were performed
        /// </summary>
        /// <returns></returns>
        public bool SetTimeoutStatesWhereNeeded(Guid driverID)
        {
            // Sets the Timeout state where the adapter's query decides it is due; true when at
            // least one row changed.
            return taDdPanel.SetTimeoutConnectionStates((int)DdConnectionStates.Timeout, driverID) > 0;
        }
    }



}
