/*
 * Turns one virtual port DTO into the shared VirtualPort model. Convert resolves the source and
 * destination, copies the display and scene fields across, and always sets the type to Device. The
 * two private helpers also pick the first list entry, but they return null where Convert's
 * fallback gives an empty string.
 */
using Infinity.Shared.Dtos;
using Infinity.Shared.Virtual;
using Serilog;
using System;

namespace Infinity.Server.DataUpgrade
{
    public static class VirtualPortConverter
    {
        public static VirtualPort Convert(Dtos.VirtualPort virtualPort, Data newDatabase)
        {
            // The single Source wins, then the first Sources entry, then an empty string. Example:
            // Source null and Sources ["a","b"] gives "a"; both null gives "".
            var source = virtualPort.Source ?? virtualPort.Sources?.FirstOrDefault() ?? string.Empty;
            var destination = virtualPort.Destination ?? virtualPort.Destinations?.FirstOrDefault() ?? string.Empty;

            return new VirtualPort
            {
                Id = virtualPort.ID,
                BackgroundColour = virtualPort.BackgroundColour,
                ForegroundColour = virtualPort.ForegroundColour,
                IsManual = PrimativeTypeConverter.StringToBoolean(virtualPort.IsManual),
                SceneId = DataMigrator.Nullify(virtualPort.Scene),
                LastSceneAction = virtualPort.LastSceneAction,
                Name = virtualPort.Name,
                Destination = destination,
                Source = source,
                Type = VirtualPortType.Device
            };
        }

        /// <summary>
        /// Returns the first Destinations entry, or null when the list is null or empty.
        /// </summary>
        private static string? CalculateDestination(Dtos.VirtualPort virtualPort, Data newDatabase)
        {
            var destination = newDatabase.Destinations.FirstOrDefault(x => x.Id == virtualPort.Destinations?.FirstOrDefault());

            if (virtualPort.Destinations != null && virtualPort.Destinations.Count != 0)
            {
                if (virtualPort.Destinations.First() == null)
                    return null;
                else
                    return virtualPort.Destinations.First();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Applies the same rule to Sources: the first entry, or null.
        /// </summary>
        private static string? CalculateSource(Dtos.VirtualPort virtualPort)
        {
            if (virtualPort.Sources != null && virtualPort.Sources.Count != 0)
            {
                if (virtualPort.Sources.First() == null)
                    return null;
                else
                    return virtualPort.Sources.First();
            }

            return null;
        }
    }
}
