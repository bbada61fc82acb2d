namespace Infinity.Server.Services.Environment
{
    /// <summary>
    /// Every string property here is declared non-nullable but has no initializer, so each stays
    /// null until something assigns it; reading one earlier gives null despite the type.
    /// </summary>
    public class EnvironmentService
    {
        /// <summary>
        /// The application data folder.
        /// </summary>
        public string AppDataPath { get; set; }

        /// <summary>
        /// Path of the configuration file.
        /// </summary>
        public string ConfigFilePath { get; set; }

        /// <summary>
        /// Where the logfile will be placed.
        /// </summary>
        public string LogFilePath { get; set; }

        /// <summary>
        /// Where the updated firmware file will be placed before distribution.
        /// </summary>
        public string FilesPath { get; set; }

        /// <summary>
        /// If Infinity Server is running on a Linux OS.
        /// </summary>
        public bool IsLinux { get; set; }

        /// <summary>
        /// The IP of the hosting server.
        /// </summary>
        public string DashboardIP { get; set; }

        /// <summary>
        /// Full path to the database file, including the file name.
        /// </summary>
        public string DatabasePath { get; set; }

        /// <summary>
        /// The default admin username from the config file.
        /// </summary>
        public string DefaultAdminUser { get; set; }

        /// <summary>
        /// The default admin password from the config file.
        /// </summary>
        public string DefaultAdminPassword { get; set; }
    }
}
