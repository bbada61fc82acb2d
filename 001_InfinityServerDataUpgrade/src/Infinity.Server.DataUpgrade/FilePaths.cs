/*
 * Computes, from one isLinux flag, the configuration folder and the settings, firmware, log and
 * database file paths beneath it.
 */
using System;

namespace Infinity.Server.DataUpgrade;

public class FilePaths
{
    public string ConfigFolder { get; set; }
    public string ConfigFile { get; set; }
    public string FirmwareFolder { get; set; }
    public string LogFile { get; set; }
    public string PrimaryDatabasePath { get; set; }
    public string TempDatabasePath { get; set; }
    public string BackupDatabasePath { get; set; }

    public FilePaths(bool isLinux)
    {
        SetupPaths(isLinux);
    }

    /// <summary>
    /// Each other path is ConfigFolder plus a name, which relies on ConfigFolder ending in a
    /// separator. On Linux, PrimaryDatabasePath becomes "/Infinity/db.dat". Calling this again
    /// overwrites all seven properties.
    /// </summary>
    public void SetupPaths(bool isLinux)
    {
        ConfigFolder = isLinux 
            ? "/Infinity/" 
            : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Brabevex\\Infinity\\";

        ConfigFile = ConfigFolder + "settings.json";
        FirmwareFolder = ConfigFolder + "Firmware";
        LogFile = ConfigFolder + "Agent.log";
        PrimaryDatabasePath = ConfigFolder + "db.dat";
        TempDatabasePath = ConfigFolder + "db.dat.temp";
        BackupDatabasePath = ConfigFolder + "db.dat.backup";
    }
}
