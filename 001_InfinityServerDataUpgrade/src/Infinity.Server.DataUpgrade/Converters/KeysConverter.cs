/*
 * Maps an old IntercomKey record onto the shared Key type field by field. Text fields become
 * booleans and ints through the PrimativeTypeConverter extensions, and the key's type is derived
 * from its assignment-type string. Unparseable booleans and numbers fall back to false and 0, but
 * an unknown role name or assignment type throws and aborts that key's conversion.
 */
using System;
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared.Dtos;

namespace Infinity.Server.DataUpgrade
{
    public static class KeysConverter
    {
        public static Key Convert(IntercomKey key)
        {
            var returnKey = new Key();
            returnKey.Id = key.ID;
            returnKey.BackgroundColour = key.BackgroundColour;
            returnKey.ForegroundColour = key.ForegroundColour;
            returnKey.IsManual = key.IsManual.StringToBoolean();
            returnKey.SceneId = DataMigrator.Nullify(key.Scene);
            // A null role means Disabled. Otherwise Enum.Parse needs an exact, case-sensitive
            // RoleTL member name or a numeric string, and anything else throws ArgumentException.
            returnKey.T = key.T == null ? RoleTL.Disabled : (RoleTL)Enum.Parse(typeof(RoleTL), key.T);
            returnKey.L = key.L == null ? RoleTL.Disabled : (RoleTL)Enum.Parse(typeof(RoleTL), key.L);
            returnKey.LastSceneAction = key.LastSceneAction;
            returnKey.ActiveIso = key.ActiveISO.StringToBoolean();
            returnKey.AssignmentId = key.AssignmentID;
            returnKey.Index = key.Index.StringToInt();
            returnKey.IntercomId = key.Intercom;
            returnKey.Label = key.Label;
            returnKey.LatchListenDisabled = key.LatchListenDisabled.StringToBoolean();
            returnKey.LatchTalkDisabled = key.LatchTalkDisabled.StringToBoolean();
            returnKey.Type = CalculateType(key);
            returnKey.VoxAuto = key.VoxAuto.StringToInt();

            return returnKey;
        }

        private static KeyTypes CalculateType(IntercomKey key)
        {
            KeyTypes keyType;
            // Matching is exact and case-sensitive: "GROUP" maps to Group, but "Group" or a null
            // assignment type falls to the default branch and throws.
            switch(key.AssignmentType)
            {
                case "GROUP":
                    keyType = KeyTypes.Group;
                    break;
                case "PARTY":
                    keyType = KeyTypes.PartyLine;
                    break;
                case "IFB":
                    keyType = KeyTypes.Ifb;
                    break;
                case "INTERCOM":
                    keyType = KeyTypes.Intercom;
                    break;
                case "VIRTUALPORT":
                    keyType = KeyTypes.VirtualPort;
                    break;
                case "SOURCE":
                    keyType = KeyTypes.Source;
                    break;
                default:
                    throw new NotImplementedException();
            }
            return keyType;
        }
    }
}
