// Replacement for the drivers library that ZendeRel imports, which can't be had here: only the
// members that ZendeRel names.
using System;
using System.Data;

namespace LannezoDrivers
{
    public static class LANNEZO3
    {
        public enum ConnectionDrivers
        {
            Vending = 1,
            Service2 = 2,
            Advertiser = 3,
            PriceService = 4,
            Vending2 = 5,
            MailerService = 6,
            ElravioTypes = 7,
            ElravioIndoorLocator = 8,
            ElravioOrderManager = 9
        }

        public static class Globals
        {
            // Both fit SQL Server's datetime, which starts in 1753.
            public static readonly DateTime NullDate = new DateTime(1900, 1, 1);
            public static readonly DateTime DisabledDate = new DateTime(9999, 12, 31);
        }
    }

    public class DataSetDriverConfig : DataSet
    {
        public class DbOrderManagerDataTable : DataTable
        {
            public DbOrderManagerDataTable()
            {
                TableName = "DbOrderManager";
                Columns.Add("HardwareConfig", typeof(string));
            }

            public DbOrderManagerRow this[int index] => (DbOrderManagerRow)Rows[index];

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new DbOrderManagerRow(builder);
        }

        public class DbOrderManagerRow : DataRow
        {
            internal DbOrderManagerRow(DataRowBuilder builder) : base(builder) { }

            public string HardwareConfig => this["HardwareConfig"] as string;
        }
    }
}
