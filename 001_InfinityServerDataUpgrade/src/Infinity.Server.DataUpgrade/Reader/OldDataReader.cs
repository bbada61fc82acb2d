/*
 * Loads the old database by trying the primary, temp and backup files in that order, returning the
 * first that deserializes into a Database, or null if none does. Each file is read as text,
 * decrypted when it doesn't look like a JSON object, and parsed with Json.NET settings that
 * tolerate member errors and understand IP addresses and endpoints. A file that yields null or
 * throws while parsing is renamed with a .damaged suffix, and the next path is tried.
 */
using Infinity.Server.DataUpgrade.Dtos;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;

namespace Infinity.Server.DataUpgrade
{
    class OldDataReader
    {
        public static Database? InitialiseDatabase(string primaryDatabasePath, string tempDatabasePath, string backupDatabasePath)
        {
            var crypto = new Cryptography("<database-encryption-key>");

            Database? database = null;

            List<String> paths = new List<string>()
            {
                primaryDatabasePath,
                tempDatabasePath,
                backupDatabasePath
            };

            // If none of the three files exists, the loop is skipped and null is returned.
            if (File.Exists(primaryDatabasePath) || File.Exists(tempDatabasePath) || File.Exists(backupDatabasePath))
            {
                var settings = new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    Error = (s1, e1) =>
                    {
                        // Marking errors handled makes Json.NET skip the member that failed and
                        // keep going, so a bad field leaves its default instead of aborting the
                        // whole load.
                        e1.ErrorContext.Handled = true;
                    }
                };
                settings.Converters.Add(new IPAddressConverter());
                settings.Converters.Add(new IPEndPointConverter());

                foreach (var path in paths)
                {
                    // Once a file has loaded, the later paths are still visited but not read, so a
                    // valid primary file shadows the temp and backup copies.
                    if (database == null)
                    {
                        if (File.Exists(path))
                        {
                            var data = ReadFile(path);

                            if (!String.IsNullOrEmpty(data))
                            {
                                // Anything not starting with '{' is treated as encrypted and
                                // passed to Decrypt; leading whitespace before the brace also
                                // sends plain JSON this way.
                                if (!data.StartsWith('{'))
                                {
                                    data = crypto.Decrypt(data);
                                }

                                // An empty result after decryption skips this file without
                                // renaming it.
                                if (!String.IsNullOrEmpty(data))
                                {
                                    try
                                    {
                                        Log.Information("Attempting to load database file " + path);

                                        database = JsonConvert.DeserializeObject<Database>(data, settings);
                                        if (database != null)
                                        {
                                            Log.Information("Database file " + path + " was successfully loaded.");
                                        }
                                        else
                                        {
                                            Log.Error("Database file " + path + " failed to load and has been removed.");
                                            // Renaming moves the bad file away from this path, so
                                            // the same file is not found here again, and the loop
                                            // goes on to the next path.
                                            File.Move(path, path + ".damaged");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error("Database file " + path + $" failed to load ({ex.Message}) and has been removed.");
                                        File.Move(path, path + ".damaged");
                                    }
                                }
                            }
                        }
                        else
                        {
                            Log.Warning("Database file " + path + " doesn't exist.");
                        }
                    }
                }
            }

            return database;
        }

        /// <summary>
        /// Returns the whole file as text, or null when the file is missing or reading throws; both
        /// cases are logged rather than raised.
        /// </summary>
        private static string? ReadFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    string? result = null;
                    using (FileStream fs = new FileStream(path, FileMode.Open))
                    {
                        StreamReader reader = new StreamReader(fs);
                        result = reader.ReadToEnd();
                        fs.Close();
                    }

                    return result;
                }
                else
                {
                    Log.Error("Failed to read file " + path + " it doesn't exist");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to read file " + path + ": " + ex.Message);
            }

            return null;
        }
    }
}
