/*
 * Reads 360° tour data from SQL Server: panoramas from the VirtualTours table and the clickable
 * links between them from VT_Links. Each loader opens its own connection from
 * DB_BaseClass.ConnectionStringStr, fills a DataTable, closes the connection and then maps rows to
 * objects by column position, not by name. Composite values are stored as decimals joined by '!'
 * and are parsed with the invariant culture. A caller can get a station's starting panorama id
 * from GetDefaultPID, build it with the VirtualTourClass constructor, and get its hotspots from
 * VT_LinkClass.LoadLinksLatest. Each hotspot's Target_ID is again a panorama id that can be fed
 * back to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using PMIS_General;



    /// <summary>
    /// The integer in the status column is cast straight to this enum, so 0 reads as Active and 1
    /// as DeActive. Any other integer is cast without a check and gives an unnamed value. Because
    /// Active is 0, it is also the status of an object that was never filled.
    /// </summary>
    public enum ENUM_VT_Status
    {
        Active = 0,
        DeActive = 1,
    }

    class Enumerator
    {

    }

    /// <summary>
    /// Holds one VirtualTours row. The constructor and every static loader read the same eleven
    /// columns in the same order: id, file name, title, description, station, date, position,
    /// status, size, default flag and position id. Adding or reordering table columns shifts every
    /// index below.
    /// </summary>
    public class VirtualTourClass : DB_BaseClass
    {
        /// <summary>
        /// RN is set only by LoadVTByPosID, where 1 marks the newest panorama at the spot. Every
        /// other path leaves it at 0.
        /// </summary>
        public int RN { get; set; }
        public string VT_ID { get; set; }
        public string FileName { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Enum_Stations VT_Station { get; set; }
        /// <summary>
        /// VT_Date is kept as the text that ToString gives for the stored value. Ordering by date
        /// therefore happens only in SQL, never on this string.
        /// </summary>
        public string VT_Date { get; set; }
        public decimal[] VT_Position { get; set; }
        public ENUM_VT_Status VT_Status { get; set; }
        /// <summary>
        /// File_WH uses the same two-part '!' format as the position. For example, "800!600" gives
        /// {800, 600}.
        /// </summary>
        public decimal[] File_WH { get; set; }
        /// <summary>
        /// GetDefaultPID sorts on this value in descending order, so the highest value wins when
        /// choosing a station's starting panorama.
        /// </summary>
        public int IsDefault { get; set; }
        /// <summary>
        /// Panoramas that share a VT_PosID are versions of one spot. LoadVTsLatest keeps the newest
        /// per VT_PosID, LoadVTByPosID lists them all, and a link's stored Target is matched
        /// against this value.
        /// </summary>
        public string VT_PosID { get; set; }

        public VirtualTourClass() { }
        /// <summary>
        /// Loads a single panorama by id. If no row matches, every property keeps its default: null
        /// strings and arrays, RN 0 and VT_Status Active.
        /// </summary>
        public VirtualTourClass(string myVT_ID)
        {
            DataTable VT_DT = new DataTable();

            SqlConnection ConnectionS = new SqlConnection(DB_BaseClass.ConnectionStringStr);
            ConnectionS.Open();

            string DataCommandStr = "SELECT * FROM [dbo].[VirtualTours] T WHERE T.VT_ID = @VT_ID";
            SqlCommand SqlCmd = new SqlCommand(DataCommandStr, ConnectionS);
            // A null id is sent as an empty string, so it matches only a row whose VT_ID is empty.
            SqlCmd.Parameters.AddWithValue("@VT_ID", (object)myVT_ID ?? "");
            SqlDataAdapter da = new SqlDataAdapter(SqlCmd);
            da.Fill(VT_DT);
            ConnectionS.Close();

            // Only the first row is read. Because VT_ID is compared for equality, more than one
            // row would only appear if ids were duplicated.
            if (VT_DT.Rows.Count > 0)
            {
                this.VT_ID = myVT_ID;
                this.FileName = VT_DT.Rows[0][1].ToString();
                this.Title = VT_DT.Rows[0][2].ToString();
                this.Description = VT_DT.Rows[0][3].ToString();
                // Convert.ToInt32 is given the text form of the cell. A NULL cell becomes "" and
                // throws FormatException, and the same holds for the status and default-flag
                // columns.
                this.VT_Station = (Enum_Stations)Convert.ToInt32(VT_DT.Rows[0][4].ToString());
                this.VT_Date = VT_DT.Rows[0][5].ToString();
                // The position is stored as two decimals joined by '!', for example "12.5!40"
                // gives {12.5, 40}. Fewer than two parts throws IndexOutOfRange, and
                // the decimals are read with a dot, whatever the current culture.
                string[] Temp = VT_DT.Rows[0][6].ToString().Split('!');
                this.VT_Position = new decimal[2];
                this.VT_Position[0] = Convert.ToDecimal(Temp[0], CultureInfo.InvariantCulture);
                this.VT_Position[1] = Convert.ToDecimal(Temp[1], CultureInfo.InvariantCulture);
                this.VT_Status = (ENUM_VT_Status)Convert.ToInt32(VT_DT.Rows[0][7].ToString());
                // The size column needs at least two '!'-separated parts, just like the position
                // column. A NULL or empty cell throws.
                string[] Temp1 = VT_DT.Rows[0][8].ToString().Split('!');
                this.File_WH = new decimal[2];
                this.File_WH[0] = Convert.ToDecimal(Temp1[0], CultureInfo.InvariantCulture);
                this.File_WH[1] = Convert.ToDecimal(Temp1[1], CultureInfo.InvariantCulture);
                this.IsDefault = Convert.ToInt32(VT_DT.Rows[0][9].ToString());
                this.VT_PosID = VT_DT.Rows[0][10].ToString();
            }
        }

        /// <summary>
        /// Returns every panorama, newest first, or only those of one station. mySt is an object so
        /// that null can mean "all stations".
        /// </summary>
        public static List<VirtualTourClass> LoadVTs(object mySt)
        {
            List<VirtualTourClass> myVTs = new List<VirtualTourClass>();
            SqlConnection ConnectionS = new SqlConnection(DB_BaseClass.ConnectionStringStr);
            ConnectionS.Open();

            string DataCommandStr = "SELECT T.* FROM [dbo].[VirtualTours] T ";
            // A non-null mySt is unboxed to Enum_Stations, so it has to hold a value that unboxes
            // to that enum.
            if (mySt != null)
            {
                Enum_Stations ES = (Enum_Stations)mySt;
                // The station's integer value is compared as quoted text. For example, a station
                // whose value is 3 adds WHERE T.Station_ID = '3'.
                DataCommandStr += "WHERE T.Station_ID = '" + ((int)ES).ToString() + "' ";
            }
            DataCommandStr += " ORDER BY T.VT_Date DESC";



            SqlDataAdapter DataAdapter = new SqlDataAdapter(DataCommandStr, ConnectionS);
            DataTable VersionDataTable = new DataTable();
            DataAdapter.Fill(VersionDataTable);//Fill table with search results according to the query
            ConnectionS.Close();
            // With no rows, the caller gets an empty list rather than null. The same holds for
            // every list loader in this file.
            if (VersionDataTable.Rows.Count > 0)
            {
                foreach (DataRow DR in VersionDataTable.Rows)
                {
                    VirtualTourClass VT = new VirtualTourClass();
                    VT.VT_ID = DR[0].ToString();
                    VT.FileName = DR[1].ToString();
                    VT.Title = DR[2].ToString();
                    VT.Description = DR[3].ToString();
                    VT.VT_Station = (Enum_Stations)Convert.ToInt32(DR[4].ToString());
                    VT.VT_Date = DR[5].ToString();
                    VT.VT_Position = new decimal[2];
                    string[] Temp = DR[6].ToString().Split('!');
                    VT.VT_Position[0] = Convert.ToDecimal(Temp[0], CultureInfo.InvariantCulture);
                    VT.VT_Position[1] = Convert.ToDecimal(Temp[1], CultureInfo.InvariantCulture);
                    VT.VT_Status = (ENUM_VT_Status)Convert.ToInt32(DR[7].ToString());
                    string[] Temp1 = DR[8].ToString().Split('!');
                    VT.File_WH = new decimal[2];
                    VT.File_WH[0] = Convert.ToDecimal(Temp1[0], CultureInfo.InvariantCulture);
                    VT.File_WH[1] = Convert.ToDecimal(Temp1[1], CultureInfo.InvariantCulture);
                    VT.IsDefault = Convert.ToInt32(DR[9].ToString());
                    VT.VT_PosID = DR[10].ToString();
                    myVTs.Add(VT);
                }
            }

            return myVTs;
        }

        /// <summary>
        /// Returns one panorama per spot of a station: for each VT_PosID, the row with the latest
        /// VT_Date.
        /// </summary>
        public static List<VirtualTourClass> LoadVTsLatest(object mySt)
        {
            List<VirtualTourClass> myVTs = new List<VirtualTourClass>();
            SqlConnection ConnectionS = new SqlConnection(DB_BaseClass.ConnectionStringStr);
            ConnectionS.Open();

            // Unlike LoadVTs, there is no null branch here, so a null mySt throws when it is
            // unboxed.
            Enum_Stations ES = (Enum_Stations)mySt;
            // ROW_NUMBER restarts for each VT_PosID. For example, spot A with panoramas dated D1 >
            // D2 numbers them 1 and 2, and only the D1 row survives the filter W.RN = 1. Ties on
            // date pick an arbitrary row.
            string DataCommandStr = @"SELECT W.* FROM(SELECT ROW_NUMBER() OVER (PARTITION BY T.VT_PosID ORDER BY T.VT_Date DESC) RN, T.*
                                FROM [dbo].[VirtualTours] T WHERE T.Station_ID = '" + ((int)ES).ToString() + "' ) W WHERE W.RN = 1 ";

            SqlDataAdapter DataAdapter = new SqlDataAdapter(DataCommandStr, ConnectionS);
            DataTable VersionDataTable = new DataTable();
            DataAdapter.Fill(VersionDataTable);//Fill table with search results according to the query
            ConnectionS.Close();
            if (VersionDataTable.Rows.Count > 0)
            {
                foreach (DataRow DR in VersionDataTable.Rows)
                {
                    VirtualTourClass VT = new VirtualTourClass();
                    // The query adds RN as column 0, so each table column is read one index later
                    // than in LoadVTs. RN itself is not copied into the object here.
                    VT.VT_ID = DR[1].ToString();
                    VT.FileName = DR[2].ToString();
                    VT.Title = DR[3].ToString();
                    VT.Description = DR[4].ToString();
                    VT.VT_Station = (Enum_Stations)Convert.ToInt32(DR[5].ToString());
                    VT.VT_Date = DR[6].ToString();
                    VT.VT_Position = new decimal[2];
                    string[] Temp = DR[7].ToString().Split('!');
                    VT.VT_Position[0] = Convert.ToDecimal(Temp[0], CultureInfo.InvariantCulture);
                    VT.VT_Position[1] = Convert.ToDecimal(Temp[1], CultureInfo.InvariantCulture);
                    VT.VT_Status = (ENUM_VT_Status)Convert.ToInt32(DR[8].ToString());
                    string[] Temp2 = DR[9].ToString().Split('!');
                    VT.File_WH = new decimal[2];
                    VT.File_WH[0] = Convert.ToDecimal(Temp2[0], CultureInfo.InvariantCulture);
                    VT.File_WH[1] = Convert.ToDecimal(Temp2[1], CultureInfo.InvariantCulture);
                    VT.IsDefault = Convert.ToInt32(DR[10].ToString());
                    VT.VT_PosID = DR[11].ToString();
                    myVTs.Add(VT);
                }
            }

            return myVTs;
        }


        /// <summary>
        /// Returns only the VT_ID of the chosen panorama, ready to pass to the
        /// VirtualTourClass(string) constructor.
        /// </summary>
        public static string GetDefaultPID(Enum_Stations ES)
        {
            string myPID = "";

            SqlConnection ConnectionS = new SqlConnection(DB_BaseClass.ConnectionStringStr);
            ConnectionS.Open();

            // Ordering by IsDefault descending puts a flagged row first, and with no flagged row
            // some other panorama of the station is returned instead. A station with no panoramas
            // gives an empty string.
            string DataCommandStr = "SELECT T.VT_ID FROM [dbo].[VirtualTours] T WHERE T.Station_ID = '" + ((int)ES).ToString() + "' ORDER BY T.IsDefault DESC";


            SqlDataAdapter DataAdapter = new SqlDataAdapter(DataCommandStr, ConnectionS);
            DataTable VersionDataTable = new DataTable();
            DataAdapter.Fill(VersionDataTable);//Fill table with search results according to the query
            ConnectionS.Close();
            if (VersionDataTable.Rows.Count > 0)
                myPID = VersionDataTable.Rows[0][0].ToString();

            return myPID;
        }


        /// <summary>
        /// Lists every panorama recorded for one spot, across all stations, newest first.
        /// </summary>
        public static List<VirtualTourClass> LoadVTByPosID(string myPosID)
        {
            List<VirtualTourClass> myVTs = new List<VirtualTourClass>();
            SqlConnection ConnectionS = new SqlConnection(DB_BaseClass.ConnectionStringStr);
            ConnectionS.Open();

            // RN numbers the whole result by date. For example, three versions of a spot, dated
            // from newest to oldest, get RN 1, 2 and 3.
            string DataCommandStr = "SELECT ROW_NUMBER() OVER (ORDER BY T.VT_Date DESC) RN, T.* FROM [dbo].[VirtualTours] T WHERE T.VT_PosID = @VT_PosID";

            SqlDataAdapter DataAdapter = new SqlDataAdapter(DataCommandStr, ConnectionS);
            // Here a null id becomes DBNull rather than "". In SQL, "= NULL" matches no row, so
            // the list comes back empty.
            DataAdapter.SelectCommand.Parameters.AddWithValue("@VT_PosID", (object)myPosID ?? DBNull.Value);
            DataTable VersionDataTable = new DataTable();
            DataAdapter.Fill(VersionDataTable);//Fill table with search results according to the query
            if (VersionDataTable.Rows.Count > 0)
            {
                foreach (DataRow DR in VersionDataTable.Rows)
                {
                    VirtualTourClass VT = new VirtualTourClass();
                    // This is the only loader that copies RN, which lets a caller tell how many
                    // versions older a panorama is.
                    VT.RN = Convert.ToInt32(DR[0].ToString());
                    VT.VT_ID = DR[1].ToString();
                    VT.FileName = DR[2].ToString();
                    VT.Title = DR[3].ToString();
                    VT.Description = DR[4].ToString();
                    VT.VT_Station = (Enum_Stations)Convert.ToInt32(DR[5].ToString());
                    VT.VT_Date = DR[6].ToString();
                    VT.VT_Position = new decimal[2];
                    string[] Temp = DR[7].ToString().Split('!');
                    VT.VT_Position[0] = Convert.ToDecimal(Temp[0], CultureInfo.InvariantCulture);
                    VT.VT_Position[1] = Convert.ToDecimal(Temp[1], CultureInfo.InvariantCulture);
                    VT.VT_Status = (ENUM_VT_Status)Convert.ToInt32(DR[8].ToString());
                    string[] Temp1 = DR[9].ToString().Split('!');
                    VT.File_WH = new decimal[2];
                    VT.File_WH[0] = Convert.ToDecimal(Temp1[0], CultureInfo.InvariantCulture);
                    VT.File_WH[1] = Convert.ToDecimal(Temp1[1], CultureInfo.InvariantCulture);
                    VT.IsDefault = Convert.ToInt32(DR[10].ToString());
                    VT.VT_PosID = DR[11].ToString();
                    myVTs.Add(VT);
                }
            }
            ConnectionS.Close();
            return myVTs;
        }
    }

    /// <summary>
    /// Holds one VT_Links row: a hotspot drawn on a source panorama that leads to another panorama.
    /// Its members are public fields, not properties.
    /// </summary>
    public class VT_LinkClass : DB_BaseClass
    {

        public string WVT_ID;
        public string VT_ID;
        /// <summary>
        /// Coords holds four decimals parsed from a '!'-joined cell.
        /// </summary>
        public decimal[] Coords;
        /// <summary>
        /// What Target_ID holds depends on the loader. The constructor and LoadLinks store the raw
        /// fifth column of VT_Links, while LoadLinksLatest stores the resolved panorama VT_ID.
        /// </summary>
        public string Target_ID;
        public string Description;

        public VT_LinkClass() { }
        /// <summary>
        /// Loads one link by its WVT_ID. With no match, every field stays null.
        /// </summary>
        public VT_LinkClass(string myWVT_ID)
        {
            DataTable VT_DT = new DataTable();

            SqlConnection ConnectionS = new SqlConnection(DB_BaseClass.ConnectionStringStr);
            ConnectionS.Open();

            string DataCommandStr = "SELECT * FROM [dbo].[VT_Links] T WHERE T.WVT_ID = @WVT_ID";
            SqlCommand SqlCmd = new SqlCommand(DataCommandStr, ConnectionS);
            SqlCmd.Parameters.AddWithValue("@WVT_ID", (object)myWVT_ID ?? "");
            SqlDataAdapter da = new SqlDataAdapter(SqlCmd);
            da.Fill(VT_DT);
            ConnectionS.Close();

            if (VT_DT.Rows.Count > 0)
            {
                WVT_ID = myWVT_ID;
                VT_ID = VT_DT.Rows[0][1].ToString();
                // The coordinate cell must have at least four parts, such as "0.1!0.2!0.3!0.4".
                // Fewer parts throw IndexOutOfRange, and any parts beyond the fourth are ignored.
                string[] Temp = VT_DT.Rows[0][2].ToString().Split('!');
                Coords = new decimal[4];
                Coords[0] = Convert.ToDecimal(Temp[0], CultureInfo.InvariantCulture);
                Coords[1] = Convert.ToDecimal(Temp[1], CultureInfo.InvariantCulture);
                Coords[2] = Convert.ToDecimal(Temp[2], CultureInfo.InvariantCulture);
                Coords[3] = Convert.ToDecimal(Temp[3], CultureInfo.InvariantCulture);
                Description = VT_DT.Rows[0][3].ToString();
                Target_ID = VT_DT.Rows[0][4].ToString();
            }
        }

        /// <summary>
        /// Returns every link stored for one source panorama, with Target_ID left as the stored
        /// value.
        /// </summary>
        public static List<VT_LinkClass> LoadLinks(string myVT_ID)
        {
            List<VT_LinkClass> myLinks = new List<VT_LinkClass>();
            SqlConnection ConnectionS = new SqlConnection(DB_BaseClass.ConnectionStringStr);
            ConnectionS.Open();

            string DataCommandStr = "SELECT T.* FROM [dbo].[VT_Links] T ";

            DataCommandStr += "WHERE T.VT_ID = @VT_ID ";

            // The links are ordered by WVT_ID as that column sorts in SQL, descending.
            DataCommandStr += " ORDER BY T.WVT_ID DESC";



            SqlDataAdapter DataAdapter = new SqlDataAdapter(DataCommandStr, ConnectionS);
            DataAdapter.SelectCommand.Parameters.AddWithValue("@VT_ID", (object)myVT_ID ?? "");
            DataTable VersionDataTable = new DataTable();
            DataAdapter.Fill(VersionDataTable);//Fill table with search results according to the query
            ConnectionS.Close();
            if (VersionDataTable.Rows.Count > 0)
            {
                foreach (DataRow DR in VersionDataTable.Rows)
                {
                    VT_LinkClass VT = new VT_LinkClass();
                    // VT_ID is copied from the argument rather than from column 1. Because the
                    // filter is an equality on VT_ID, the two normally agree.
                    VT.VT_ID = myVT_ID;
                    VT.WVT_ID = DR[0].ToString();
                    VT.Coords = new decimal[4];
                    string[] Temp = DR[2].ToString().Split('!');
                    VT.Coords[0] = Convert.ToDecimal(Temp[0], CultureInfo.InvariantCulture);
                    VT.Coords[1] = Convert.ToDecimal(Temp[1], CultureInfo.InvariantCulture);
                    VT.Coords[2] = Convert.ToDecimal(Temp[2], CultureInfo.InvariantCulture);
                    VT.Coords[3] = Convert.ToDecimal(Temp[3], CultureInfo.InvariantCulture);
                    VT.Description = DR[3].ToString();
                    VT.Target_ID = DR[4].ToString();
                    myLinks.Add(VT);
                }
            }

            return myLinks;
        }


        /// <summary>
        /// Returns links whose targets are resolved to the newest panorama of each target spot. A
        /// caller can follow a hotspot to current imagery without knowing which version is newest.
        /// </summary>
        public static List<VT_LinkClass> LoadLinksLatest(string myVT_ID)
        {
            List<VT_LinkClass> myLinks = new List<VT_LinkClass>();
            SqlConnection ConnectionS = new SqlConnection(DB_BaseClass.ConnectionStringStr);
            ConnectionS.Open();

            // Links are kept only when their Target equals the VT_PosID of the newest panorama at
            // that spot, and the fifth column returned is that panorama's VT_ID, not the stored
            // Target. A link whose target spot has no panorama is dropped by the inner join. The
            // spot ranking here covers the station of the source panorama.
            string DataCommandStr = @"SELECT K.WVT_ID, K.VT_ID, K.Coords, K.[Description], R.VT_ID FROM 
(SELECT * FROM dbo.VT_Links F WHERE F.VT_ID = @VT_ID) K 
JOIN ( SELECT W.* FROM(SELECT ROW_NUMBER() OVER (PARTITION BY T.VT_PosID ORDER BY T.VT_Date DESC) RN, T.*
                FROM [dbo].[VirtualTours] T WHERE T.Station_ID = (SELECT S.Station_ID FROM [dbo].[VirtualTours] S WHERE S.VT_ID = @VT_ID) ) W WHERE W.RN = 1 ) R
ON R.VT_PosID = K.[Target]";



            SqlDataAdapter DataAdapter = new SqlDataAdapter(DataCommandStr, ConnectionS);
            // The single @VT_ID parameter is used twice: once to pick the links and once to look
            // up the source panorama's station.
            DataAdapter.SelectCommand.Parameters.AddWithValue("@VT_ID", (object)myVT_ID ?? "");
            DataTable VersionDataTable = new DataTable();
            DataAdapter.Fill(VersionDataTable);//Fill table with search results according to the query
            ConnectionS.Close();
            if (VersionDataTable.Rows.Count > 0)
            {
                foreach (DataRow DR in VersionDataTable.Rows)
                {
                    VT_LinkClass VT = new VT_LinkClass();
                    VT.VT_ID = myVT_ID;
                    VT.WVT_ID = DR[0].ToString();
                    VT.Coords = new decimal[4];
                    string[] Temp = DR[2].ToString().Split('!');
                    VT.Coords[0] = Convert.ToDecimal(Temp[0], CultureInfo.InvariantCulture);
                    VT.Coords[1] = Convert.ToDecimal(Temp[1], CultureInfo.InvariantCulture);
                    VT.Coords[2] = Convert.ToDecimal(Temp[2], CultureInfo.InvariantCulture);
                    VT.Coords[3] = Convert.ToDecimal(Temp[3], CultureInfo.InvariantCulture);
                    VT.Description = DR[3].ToString();
                    // Column 4 is R.VT_ID from the join, so this is a panorama id that can be
                    // passed directly to VirtualTourClass(string).
                    VT.Target_ID = DR[4].ToString(); //PID
                    myLinks.Add(VT);
                }
            }

            return myLinks;
        }


    }
