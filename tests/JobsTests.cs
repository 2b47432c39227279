/*
 * Checks the library's panorama and link jobs against the SqlServer class, which serves Schema.sql
 * and Rows.sql from SQLite over the SQL Server protocol. The static constructor starts it once and
 * points the shared connection string at it before any test reaches the library. The Fields
 * helpers flatten an object into one string, with fields split by '|' and arrays by '!', so each
 * comparison covers every property.
 */
using System;
using System.IO;
using System.Linq;
using PMIS_General;
using Xunit;

/// <summary>
/// The library's jobs, run against the SQL Server stand-in started here on a free port with
/// src/Schema.sql and Rows.sql.
/// </summary>
public class JobsTests
{
    static JobsTests()
    {
        // Port 0 lets the operating system choose a free port, which is then read back through
        // Port. The .sql files are found next to the test assembly.
        var server = new SqlServer(0, Path.Combine(AppContext.BaseDirectory, "Schema.sql"), Path.Combine(AppContext.BaseDirectory, "Rows.sql"));
        // The server accepts any login, so the user and password only satisfy the connection
        // string.
        DB_BaseClass.ConnectionStringStr = "Data Source=127.0.0.1," + server.Port + ";User ID=sa;Password=x";
    }

    static string Fields(VirtualTourClass vt) =>
        string.Join("|", vt.VT_ID, vt.FileName, vt.Title, vt.Description, vt.VT_Station, vt.VT_Date,
            string.Join("!", vt.VT_Position), vt.VT_Status, string.Join("!", vt.File_WH), vt.IsDefault, vt.VT_PosID);

    static string Fields(VT_LinkClass link) =>
        string.Join("|", link.WVT_ID, link.VT_ID, string.Join("!", link.Coords), link.Description, link.Target_ID);

    [Fact]
    public void LoadsOnePanoramaById()
    {
        Assert.Equal("4|yard-2024-02.jpg|Yard|Yard, February|Station2|2024-02-01 10:00:00|5!5|DeActive|1920!960|0|Q1",
            Fields(new VirtualTourClass("4")));
    }

    [Theory]
    [InlineData("999")]
    [InlineData(null)]
    public void AnUnknownOrNullIdGivesAnEmptyPanorama(string id)
    {
        // An id with no row and a null id both leave VT_ID null instead of throwing.
        Assert.Null(new VirtualTourClass(id).VT_ID);
    }

    [Fact]
    public void ListsEveryStationOrOneNewestFirst()
    {
        // A null station lists all five rows, newest first.
        Assert.Equal(new[] { "5", "2", "3", "4", "1" }, VirtualTourClass.LoadVTs(null).Select(vt => vt.VT_ID));
        var station2 = VirtualTourClass.LoadVTs(Enum_Stations.Station2);
        // Each listed row must match, field for field, the same panorama loaded by its id.
        Assert.Equal(new[] { Fields(new VirtualTourClass("5")), Fields(new VirtualTourClass("4")) }, station2.Select(Fields));
    }

    [Fact]
    public void KeepsTheNewestPanoramaAtEachSpot()
    {
        // The rows are sorted by VT_ID because the order of LoadVTsLatest is not under test.
        var latest = VirtualTourClass.LoadVTsLatest(Enum_Stations.Station1).OrderBy(vt => vt.VT_ID);
        // At spot P1 only panorama 2 is kept and panorama 1 is dropped.
        Assert.Equal(new[] { Fields(new VirtualTourClass("2")), Fields(new VirtualTourClass("3")) }, latest.Select(Fields));
    }

    [Fact]
    public void TheDefaultPanoramaIsTheOneFlaggedIsDefault()
    {
        Assert.Equal("3", VirtualTourClass.GetDefaultPID(Enum_Stations.Station1));
    }

    [Fact]
    public void NumbersTheHistoryOfASpotFromTheNewest()
    {
        var history = VirtualTourClass.LoadVTByPosID("P1");
        Assert.Equal(new[] { 1, 2 }, history.Select(vt => vt.RN));
        Assert.Equal(new[] { Fields(new VirtualTourClass("2")), Fields(new VirtualTourClass("1")) }, history.Select(Fields));
        // A null position id gives an empty list.
        Assert.Empty(VirtualTourClass.LoadVTByPosID(null));
    }

    [Fact]
    public void LoadsOneLinkById()
    {
        Assert.Equal("1|3|10!20!110!60|To the gate|P1", Fields(new VT_LinkClass("1")));
    }

    [Fact]
    public void ListsThePanoramasLinksWithTheStoredTarget()
    {
        // Target_ID stays the stored spot id, P9 or P1.
        Assert.Equal(new[] { "2|3|200!20!260!80|To the old store|P9", "1|3|10!20!110!60|To the gate|P1" },
            VT_LinkClass.LoadLinks("3").Select(Fields));
    }

    [Fact]
    public void ResolvesEachLinkToTheNewestPanoramaAtItsSpot()
    {
        // The spot P1 becomes 2, the newest panorama there. Link 2, aimed at P9, is missing from
        // the result.
        Assert.Equal(new[] { "1|3|10!20!110!60|To the gate|2" }, VT_LinkClass.LoadLinksLatest("3").Select(Fields));
        Assert.Equal(new[] { "4|4|0!0!40!40|To the yard today|5" }, VT_LinkClass.LoadLinksLatest("4").Select(Fields));
    }
}
