// Walks one driver and two addresses of a module through ZendeRel, on the server that App.config names.
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Net.Sockets;
using LannezoDrivers;
using ValsaRa;
using static ValsaRa.ZendeRel;

// Passes two driver configurations to DriverConfig_Start, a Vending one that the rest uses and an
// ElravioIndoorLocator one whose XML holds a DbOrderManager HardwareConfig. For one IPv4 and one
// IPv6 documentation address, it then calls SetActionAndLastConnectTry, SetConnecting and
// IncConnectionStateTo for the first driver with one module id. It prints what the config table,
// the driver's panel rows, GetLastAddresses and the indoor-locator lookup return. A missing
// ValsaRa connection string gives null from the indexer, and reading ConnectionString then throws.
Guid driver = Guid.NewGuid(), modul = Guid.NewGuid();
using (ZendeRel zendeRel = new ZendeRel(new SqlConnection(ConfigurationManager.ConnectionStrings["ValsaRa"].ConnectionString)))
{
    zendeRel.DriverConfig_Start(driver, LANNEZO3.ConnectionDrivers.Vending, "Panels", true, "<config/>");
    zendeRel.DriverConfig_Start(Guid.NewGuid(), LANNEZO3.ConnectionDrivers.ElravioIndoorLocator, "Locator", true,
        "<DataSetDriverConfig><DbOrderManager><HardwareConfig>HOSTNAME:4000</HardwareConfig></DbOrderManager></DataSetDriverConfig>");
    foreach (var (ip, family) in new[] { ("192.0.2.10", AddressFamily.InterNetwork), ("2001:db8::10", AddressFamily.InterNetworkV6) })
    {
        zendeRel.SetActionAndLastConnectTry(driver, ip, DdActions.Connect, 30m, true, family);
        zendeRel.SetConnecting(driver, ip, family, modul);
        zendeRel.IncConnectionStateTo(driver, ip, DdConnectionStates.HybridOK);
    }

    foreach (DataSetDd.DdDriverConfigRow row in zendeRel.DriverConfig_GetTable())
    {
        // DriverName and Running have no typed properties, so they are read by name from the
        // columns the query brought; ComputerName throws when it is NULL.
        Console.WriteLine($"driver {row["DriverName"]} running {row["Running"]} on {row.ComputerName}");
    }
    foreach (DataSetDd.DdPanelRow row in zendeRel.GetPanel(driver))
    {
        Console.WriteLine($"address {row.IP} action {(DdActions)row["Action"]} state {(DdConnectionStates)row["ConnectionState"]}");
    }
    Console.WriteLine("last addresses: " + string.Join(", ", zendeRel.GetLastAddresses(modul)));
    Console.WriteLine("indoor locator: " + zendeRel.DriverConfig_GetLastIndoorLocatorAddress());
}
