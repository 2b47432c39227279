// Calls each job of Back end for one station and prints what it returns.
// Usage: dotnet run --project example -- CONNECTION_STRING STATION
using System;
using System.Collections.Generic;
using System.Linq;
using PMIS_General;

// The connection string is a static field on DB_BaseClass, so it is set before any job is called.
DB_BaseClass.ConnectionStringStr = args[0];
// STATION is given as a number, so "2" becomes Enum_Stations.Station2. int.Parse throws on text
// that is not a number, and a number with no matching member still casts without error.
Enum_Stations station = (Enum_Stations)int.Parse(args[1]);

static string Panoramas(IEnumerable<VirtualTourClass> vts) =>
    string.Join("; ", vts.Select(vt => $"{vt.VT_ID} {vt.Title} ({vt.VT_PosID}, {vt.VT_Date})"));
static string Links(IEnumerable<VT_LinkClass> links) =>
    string.Join("; ", links.Select(link => $"{link.WVT_ID} {link.Description} -> {link.Target_ID}"));

Console.WriteLine("Panoramas: " + Panoramas(VirtualTourClass.LoadVTs(station)));
Console.WriteLine("Newest at each spot: " + Panoramas(VirtualTourClass.LoadVTsLatest(station)));
string defaultId = VirtualTourClass.GetDefaultPID(station);
Console.WriteLine("Default panorama id: " + defaultId);
VirtualTourClass panorama = new VirtualTourClass(defaultId);
// File_WH is printed as [0]x[1], which is width by height. Test row 4, for example, holds
// 1920!960.
Console.WriteLine("Default panorama: " + Panoramas(new[] { panorama }) + $", {panorama.FileName}, {panorama.File_WH[0]}x{panorama.File_WH[1]}");
// RN numbers the panoramas at this spot, with 1 for the newest.
Console.WriteLine("History of its spot: " + string.Join("; ", VirtualTourClass.LoadVTByPosID(panorama.VT_PosID).Select(vt => $"RN {vt.RN}: {vt.VT_ID} ({vt.VT_Date})")));
List<VT_LinkClass> links = VT_LinkClass.LoadLinks(defaultId);
Console.WriteLine("Its links: " + Links(links));
Console.WriteLine("Its links resolved: " + Links(VT_LinkClass.LoadLinksLatest(defaultId)));
// The first link is loaded again by its WVT_ID through the single-link constructor. The guard
// keeps links[0] from throwing when the panorama has no links.
if (links.Count > 0)
    Console.WriteLine("First link: " + Links(new[] { new VT_LinkClass(links[0].WVT_ID) }));
