/*
 * Integration tests that drive ZendeRel against a separate SQL Server-compatible process, which
 * the Database fixture starts from a built project and a schema script. xUnit creates one Database
 * for the whole class and a new ZendeRelTests instance for each test. Every instance opens its own
 * ZendeRel over a fresh SqlConnection and disposes it afterwards. Because all tests share one
 * database, each instance draws new driver and modul Guids so that its rows stay apart from other
 * tests. Most assertions join several panel columns into one string through Values and compare
 * that string with a single expected text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using static LannezoDrivers.LANNEZO3;
using static System.Net.Sockets.AddressFamily;
using static ValsaRa.ZendeRel;
using static ValsaRa.ZendeRel.DdActions;
using static ValsaRa.ZendeRel.DdConnectionStates;

namespace ValsaRa.Tests
{
    // Starts the stand-in for SQL Server (stubs/SqlServer, built with the tests) and stops it.
    public class Database : IDisposable
    {
        /// <summary>
        /// Goes five levels up from the output folder, for example from
        /// tests/ValsaRa.Tests/bin/Debug/net10.0, to the folder that holds src and stubs.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        private readonly List<Process> servers = new List<Process>();

        public string ConnectionString { get; }

        /// <summary>
        /// The script path is quoted so that a Root containing spaces still reaches the process as
        /// one argument.
        /// </summary>
        public Database() => ConnectionString = Start($"\"{Root}/src/DataSetDd.sql\"");

        // Without a script, a database where every statement of the adapters fails.
        public string Start(params string[] scripts)
        {
            // Binding port 0 lets the OS choose a free loopback port. The listener is stopped
            // right after its port is read, so the server process can bind that port itself.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The stand-in is built in the configuration of the tests, beside them.
            string server = Path.Combine(Root, "stubs/SqlServer/bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net10.0/SqlServer.dll");
            // Each script path becomes an argument after the port. Output is redirected so the
            // next line can wait on it.
            Process process = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" {port} " + string.Join(" ", scripts)) { UseShellExecute = false, RedirectStandardOutput = true });
            servers.Add(process);
            // Blocks until the process writes its first line, which is taken as the sign that it
            // accepts connections. If the process exits without writing, ReadLine returns null and
            // the method goes on.
            process.StandardOutput.ReadLine();
            // Encrypt=false keeps SqlClient from negotiating TLS with the local process.
            return $"Data Source=127.0.0.1,{port};User ID=test;Password=test;Encrypt=false";
        }

        /// <summary>
        /// Kills every process this fixture started, including the extra ones that tests create
        /// through Start.
        /// </summary>
        public void Dispose() => servers.ForEach(server => server.Kill());
    }

    public class ZendeRelTests : IClassFixture<Database>, IDisposable
    {
        private readonly Database database;
        private readonly ZendeRel zendeRel;
        /// <summary>
        /// New Guids for each test instance keep one test's drivers and panel rows from mixing with
        /// another's in the shared database.
        /// </summary>
        private readonly Guid driver = Guid.NewGuid(), modul = Guid.NewGuid();

        public ZendeRelTests(Database database)
        {
            this.database = database;
            zendeRel = new ZendeRel(new SqlConnection(database.ConnectionString));
        }

        public void Dispose() => zendeRel.Dispose();

        /// <summary>
        /// Looks up the panel row by its (driver, ip) key and joins the named columns with spaces.
        /// DBNull prints as an empty string, which is why some expected strings have blank gaps. A
        /// missing row throws NullReferenceException.
        /// </summary>
        private string Values(string ip, params string[] columns) =>
            string.Join(" ", columns.Select(column => zendeRel.GetPanel(driver).Rows.Find(new object[] { driver, ip })[column]));

        /// <summary>
        /// The value goes through its default string form and back, which drops fractions of a
        /// second. The wide ranges in the assertions allow for that and for elapsed time.
        /// </summary>
        private double Seconds(string ip) => (DateTime.Parse(Values(ip, "NextConnectTry")) - DateTime.Now).TotalSeconds;

        /// <summary>
        /// Registers an address for this test's driver with the Ping action. The address family
        /// defaults to IPv4.
        /// </summary>
        private void Add(string ip, AddressFamily family = InterNetwork) => zendeRel.SetActionAndLastConnectTry(driver, ip, Ping, true, family);

        [Fact]
        public void DriverConfigStartAndStop()
        {
            zendeRel.DriverConfig_Start(driver, ConnectionDrivers.Vending, " Vend ", true, "<a/>");
            zendeRel.DriverConfig_Start(driver, ConnectionDrivers.Vending, "Other", true, "<b/>");
            zendeRel.DriverConfig_Start(modul, (ConnectionDrivers)99, "Unlisted", true, "");
            zendeRel.DriverConfig_Stop(driver);
            DataSetDd.DdDriverConfigRow row = zendeRel.DriverConfig_GetRow(driver);
            // The name comes from the first call, trimmed. The XML comes from the second call.
            // Running was cleared by DriverConfig_Stop.
            Assert.Equal("Vend <b/> False", $"{row["DriverName"]} {row.DriverConfigXml} {row["Running"]}");
            // A driver type outside the enum leaves no stored row.
            Assert.Null(zendeRel.DriverConfig_GetRow(modul));
        }

        [Fact]
        public void ConstructorStopsDriversUnconfirmedForADay()
        {
            zendeRel.DriverConfig_Start(driver, ConnectionDrivers.MailerService, "Old", true, "");
            zendeRel.DriverConfig_Start(modul, ConnectionDrivers.MailerService, "Confirmed", true, "");
            SqlConnection connection = new SqlConnection(database.ConnectionString);
            // Backdates every MailerService driver by two days, so the refresh on the next-but-one
            // line decides which driver counts as recently confirmed.
            SqlCommand backdate = new SqlCommand("UPDATE DdDriverConfig SET RunningConfirmation = DATEADD(day, -2, GETDATE()) WHERE DriverType = @Type", connection);
            backdate.Parameters.AddWithValue("@Type", (int)ConnectionDrivers.MailerService);
            connection.Open();
            backdate.ExecuteNonQuery();
            zendeRel.DriverConfig_RunningConfirmation(modul);
            // Passing true makes the constructor stop the driver whose confirmation is older than
            // a day. Only modul was refreshed, so it stays running.
            new ZendeRel(connection, true);
            Assert.Equal("False True", $"{zendeRel.DriverConfig_GetRow(driver)["Running"]} {zendeRel.DriverConfig_GetRow(modul)["Running"]}");
        }

        [Fact]
        public void DriverConfigStopThrowsButSetNextConnectTryNowSwallows()
        {
            // With no script, every statement fails. The test expects SetNextConnectTryNow to
            // absorb the error while DriverConfig_Stop throws.
            ZendeRel broken = new ZendeRel(new SqlConnection(database.Start()));
            broken.SetNextConnectTryNow(driver, "a");
            Assert.Contains("DdDriverConfig", Assert.Throws<SqlException>(() => broken.DriverConfig_Stop(driver)).Message);
        }

        [Fact]
        public void DriverConfigGetTableAndDeleteRow()
        {
            zendeRel.DriverConfig_Start(driver, ConnectionDrivers.Service2, "Service", true, "");
            Assert.Contains(zendeRel.DriverConfig_GetTable(), row => driver.Equals(row["DriverID"]));
            Assert.True(zendeRel.DriverConfig_DeleteRow(driver));
            Assert.Null(zendeRel.DriverConfig_GetRow(driver));
        }

        [Fact]
        public void IsDriverRunningWithinLastHours()
        {
            zendeRel.DriverConfig_Start(driver, ConnectionDrivers.PriceService, "Price", true, "");
            Assert.True(zendeRel.DriverConfig_IsDriverRunninWithinLastHours(ConnectionDrivers.PriceService, 1));
            Assert.False(zendeRel.DriverConfig_IsDriverRunninWithinLastHours(ConnectionDrivers.ElravioTypes, 1));
        }

        [Fact]
        public void LastIndoorLocatorAddress()
        {
            // Expects no indoor locator driver in the shared database before this test adds any.
            Assert.Null(zendeRel.DriverConfig_GetLastIndoorLocatorAddress());
            string addresses = string.Join(" ", new[] { "HOSTNAME:4000", "locator.example:5000", "none" }.Select(config =>
            {
                // The pause spaces out the starts, so each call reads back the driver it just
                // started as the latest one.
                Thread.Sleep(20);
                zendeRel.DriverConfig_Start(Guid.NewGuid(), ConnectionDrivers.ElravioIndoorLocator, "Locator", true,
                    $"<c><DbOrderManager><HardwareConfig>{config}</HardwareConfig></DbOrderManager></c>");
                return zendeRel.DriverConfig_GetLastIndoorLocatorAddress();
            }));
            string computer = zendeRel.DriverConfig_GetTable()[0].ComputerName;
            // HOSTNAME is replaced by the machine name and an explicit host is kept. A value
            // without a port falls back to the machine name with port 30000.
            Assert.Equal($"{computer}:4000 locator.example:5000 {computer}:30000", addresses);
        }

        [Fact]
        public void DriversWithExistingActions()
        {
            zendeRel.AddDriver(driver, "PC1", "Panel", "First");
            zendeRel.AddDriver(driver, "PC2", "Panel", "Renamed");
            zendeRel.AddDriver(modul, "PC1", "Panel", "Idle");
            Add("a");
            DataSetDd.DdDriversDataTable drivers = new DataSetDd.DdDriversDataTable();
            zendeRel.FillDrivers(drivers);
            // Adding the same ID again replaces the name. modul has no panel row, so FillDrivers
            // leaves it out.
            Assert.Equal("Renamed", drivers.Rows.Find(driver)["DriverName"]);
            Assert.Null(drivers.Rows.Find(modul));
            Assert.Equal(drivers.Count, zendeRel.GetDrivers().Count);
        }

        [Fact]
        public void DriverStartAndStop()
        {
            Add("a");
            Add("b");
            zendeRel.DriverStart(driver);
            // DriverStart sets Action to 3 on every row of the driver and resets NextConnectTry to
            // Globals.NullDate.
            Assert.Equal($"3 {Globals.NullDate} 3", Values("a", "Action", "NextConnectTry") + " " + Values("b", "Action"));
            zendeRel.DriverStop(driver);
            Assert.Equal("0 0", Values("a", "Action") + " " + Values("b", "Action"));
        }

        [Fact]
        public void FillPanelInFullAndChangedSinceTimestamp()
        {
            Add("a");
            Add("b");
            DataSetDd.DdPanelDataTable panel = new DataSetDd.DdPanelDataTable(), changed = new DataSetDd.DdPanelDataTable();
            byte[] timestamp = zendeRel.FillPanel(panel, driver);
            zendeRel.SetAction(driver, "b", Data);
            zendeRel.FillPanel(changed, driver, timestamp);
            // Filling with the returned timestamp brings back only row b, the row changed after
            // it.
            Assert.Equal("2 b", $"{panel.Count} {string.Join(" ", changed.Select(row => row.IP))}");
            zendeRel.FillPanel(changed, driver, null);
            // A null timestamp fills everything, so the table that already held b now holds both
            // rows.
            Assert.Equal(2, changed.Count);
        }

        [Fact]
        public void DeleteRowAndDeleteAllRows()
        {
            Add("a");
            Add("b");
            zendeRel.DeleteRow(driver, "a");
            Assert.Equal("b", zendeRel.GetPanel(driver).Single().IP);
            zendeRel.DeleteAllRows(driver);
            Assert.Equal(0, zendeRel.GetPanel(driver).Count);
        }

        [Fact]
        public void ActionsAndNextConnectTry()
        {
            zendeRel.SetActionAndLastConnectTry(driver, "a", Ping, DateTime.Now.AddSeconds(90), true);
            // The DateTime overload stores an absolute time 90 seconds ahead. The decimal overload
            // below counts seconds from now.
            Assert.InRange(Seconds("a"), 85, 90);
            zendeRel.SetActionAndLastConnectTry(driver, "a", Connect, 30.5m, false);
            Assert.InRange(Seconds("a"), 25, 30);
            zendeRel.SetActionAndLastConnectTry(driver, "b", Hybrid, Globals.DisabledDate, true);
            zendeRel.SetAction(driver, "b", Data);
            zendeRel.SetNextConnectTryNow(driver, "a");
            zendeRel.SetNextConnectTryNow(driver, "b");
            Assert.InRange(Seconds("a"), -5, 1);
            // SetNextConnectTryNow moved a to the present but left b at Globals.DisabledDate. a
            // keeps Connect (2) with IsActiveModule False. b has Data (4).
            Assert.Equal($"2 False 4 {Globals.DisabledDate}", Values("a", "Action", "IsActiveModule") + " " + Values("b", "Action", "NextConnectTry"));
        }

        [Fact]
        public void ConnectionStatesMoveTheModul()
        {
            string Moduls() => string.Join(" ", new[] { "a", "b", "v6" }.Select(ip => Values(ip, "ModulID")));
            Add("a");
            Add("b");
            Add("v6", InterNetworkV6);
            zendeRel.SetConnectedData(driver, "a", modul);
            zendeRel.SetConnectedData(driver, "v6", modul);
            zendeRel.SetConnecting(driver, "b", InterNetwork, modul);
            // Connecting b over IPv4 takes modul from a, the other IPv4 row, while the IPv6 row
            // keeps it.
            Assert.Equal($" {modul} {modul}", Moduls());
            zendeRel.SetConnecting(driver, "a", modul);
            // The overload without a family hands modul to a and clears it from b and from v6.
            // Action 4 and Connected stay set on a.
            Assert.Equal($"{modul}   4 True", Moduls() + " " + Values("a", "Action", "Connected"));
            zendeRel.SetConnectedOffline(driver, "b", InterNetwork, modul);
            zendeRel.SetConnectedOffline(driver, "v6", modul);
            // The family-less offline call leaves modul only on v6, with state 59 and Connected
            // False.
            Assert.Equal($"  {modul} 59 False", Moduls() + " " + Values("v6", "ConnectionState", "Connected"));
            zendeRel.SetDisconnected(driver, "a", Globals.DisabledDate);
            zendeRel.SetDisconnected(driver, "b", 50m);
            zendeRel.SetDisconnected(driver, modul, 100m);
            // Disconnecting by address or by module both set ConnectionState to 0. An explicit
            // DisabledDate is stored as the next try.
            Assert.Equal($"{Globals.DisabledDate} 0 0", Values("a", "NextConnectTry") + " " + Values("b", "ConnectionState") + " " + Values("v6", "ConnectionState"));
        }

        [Fact]
        public void ErrorsAndHostNames()
        {
            Add("a");
            zendeRel.SetModulID(driver, "a", modul);
            zendeRel.SetException(driver, "a", new TimeoutException("late"));
            zendeRel.SetHostname(driver, "a", "first");
            string first = zendeRel.GetHostName(driver, "a");
            zendeRel.SetMacAndHostname(driver, "a", "00-11", "panel");
            // The host name is read by address and then by module. The later SetMacAndHostname
            // call replaces it. Error keeps only the message.
            Assert.Equal("first panel late 00-11", $"{first} {zendeRel.GetHostName(driver, modul)} " + Values("a", "Error", "Mac"));
            Assert.StartsWith("System.TimeoutException", Values("a", "ErrorDetails"));
        }

        [Fact]
        public void ConnectionStateRaisesLowersAndTimesOut()
        {
            Add("a");
            zendeRel.SetException(driver, "a", new Exception("failed"));
            zendeRel.SetConnectionStateTo(driver, "a", ConnectionOK);
            // Asking to raise from ConnectionOK to PingOK returns 0.
            Assert.Equal(0, zendeRel.IncConnectionStateTo(driver, "a", PingOK));
            zendeRel.IncConnectionStateTo(driver, "a", HybridOK_UnknownType);
            Assert.Equal("50 failed", Values("a", "ConnectionState", "Error"));
            zendeRel.IncConnectionStateTo(driver, "a", HybridOK);
            zendeRel.DecConnectionStateTo(driver, "a", HybridOffline);
            zendeRel.DecConnectionStateTo(driver, "a", HybridOK);
            // Lowering to HybridOK after HybridOffline leaves the state at 59. By now Error is
            // empty and Action is 0.
            Assert.Equal("59  0", Values("a", "ConnectionState", "Error", "Action"));
            // A next try five seconds in the past is what lets SetTimeoutStatesWhereNeeded move
            // the row to Timeout.
            zendeRel.SetDisconnected(driver, "a", DateTime.Now.AddSeconds(-5));
            zendeRel.SetConnectionStateTo(driver, "a", PingOK);
            Assert.True(zendeRel.SetTimeoutStatesWhereNeeded(driver));
            Assert.Equal(DdConnectionStates.Timeout, zendeRel.GetConnectionState(driver, "a"));
        }

        [Fact]
        public void ModulDataAndLastAddresses()
        {
            Assert.Null(zendeRel.GetLastAddresses(modul));
            // An unknown module gives int.MaxValue instead of an error.
            Assert.Equal(int.MaxValue, zendeRel.GetSecondsSinceLastConnectTry(driver, modul));
            AddressFamily[] families = { InterNetworkV6, InterNetwork, Unspecified, InterNetwork, Unix };
            for (int i = 0; i < families.Length; i++)
            {
                // The pauses give the five rows distinct, ordered connect times.
                Thread.Sleep(20);
                Add(i + "", families[i]);
                zendeRel.SetModulID(driver, i + "", modul);
            }
            Guid other = Guid.NewGuid();
            zendeRel.SetModulData(driver, "4", "ap", 5000000000, 1, -2, 70, other, 3, 4, 5, null, null);
            Assert.Equal(other, zendeRel.GetModulID(driver, "4"));
            Assert.Equal("4", zendeRel.GetIpAddress(driver, other));
            // After row 4 moves to the other module, the expected array is 3, then 0, then empty.
            // Rows 1 and 2 do not appear.
            Assert.Equal(new[] { "3", "0", "" }, zendeRel.GetLastAddresses(modul));
            // A single row fills the first slot even though its family is Unix.
            Assert.Equal(new[] { "4", "", "" }, zendeRel.GetLastAddresses(other));
            Assert.InRange(zendeRel.GetSecondsSinceLastConnectTry(driver, modul), 0, 5);
        }

        [Fact]
        public void DisposeLeavesTheConnectionOpen()
        {
            SqlConnection connection = new SqlConnection(database.ConnectionString);
            connection.Open();
            // The connection is already open before construction. Dispose is expected to leave it
            // open.
            new ZendeRel(connection).Dispose();
            Assert.Equal(ConnectionState.Open, connection.State);
        }
    }
}
