namespace PMIS_General
{
    /// <summary>
    /// Base of the data classes. The program that uses the library sets the connection string
    /// that every loader opens.
    /// </summary>
    public class DB_BaseClass
    {
        public static string ConnectionStringStr;
    }

    /// <summary>
    /// The stations, numbered as Station_ID in table VirtualTours.
    /// </summary>
    public enum Enum_Stations
    {
        Station1 = 1,
        Station2 = 2,
    }
}
