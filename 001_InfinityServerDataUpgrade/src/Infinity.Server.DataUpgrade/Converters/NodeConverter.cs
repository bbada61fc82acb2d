/*
 * Converts an old node record into the shared Node. The ID is used as the name when the name is
 * blank or whitespace, and runtime state such as the online and authorisation flags is reset to
 * false.
 */
using System;
using Infinity.Server.DataUpgrade.Dtos;
using Node = Infinity.Shared.Dtos.Node;

namespace Infinity.Server.DataUpgrade
{
    public static class NodeConverter
    {
        public static Node Convert(Dtos.Node node)
        {
            var returnNode = new Node();
            returnNode.Name = string.IsNullOrWhiteSpace(node.Name) ? node.ID : node.Name;
            returnNode.Id = node.ID;
            returnNode.IpAddress = node.IPAddress;
            returnNode.IsManual = node.IsManual.StringToBoolean();
            returnNode.IsOnline = false;
            returnNode.LwrpPassword = node.Password;
            returnNode.LwrpUsername = "user";
            returnNode.IsUnAuthorized = false;

            return returnNode;
        }
    }
}
