/*
 * Parses SDP text into key/value fields. The text is split into lines on CRLF or LF, each line is
 * split at its first '=', and both parts are trimmed. Lines without '=' are ignored, and repeated
 * keys are joined with ';' in order, so "a=rtpmap:96" followed by "a=recvonly" gives
 * "rtpmap:96;recvonly". SessionName and GetValue return an empty string for a missing key.
 */
using System;
using System.Collections.Generic;

namespace Infinity.Shared.Tools;

public class SdpDecoder
{
    public Dictionary<string, string> Fields { get; private set; }

    public string SessionName => Fields.TryGetValue("s", out var sessionName) ? sessionName : string.Empty;
    public ConnectionInfo Connection
    {
        get
        {
            // A new ConnectionInfo is parsed from the "c" field on every access.
            return new ConnectionInfo(Fields.TryGetValue("c", out var connectionData) ? connectionData : string.Empty);
        }
    }

    public SdpDecoder(string sdp)
    {
        Fields = new Dictionary<string, string>();
        ParseSdp(sdp);
    }

    private void ParseSdp(string sdp)
    {
        var lines = sdp.Split(separator, StringSplitOptions.RemoveEmptyEntries);

        foreach (var line in lines)
        {
            if (line.IndexOf('=') > -1)
            {
                // Splitting into at most two parts keeps later '=' signs in the value, so
                // "a=fmtp:96 x=1" gives the value "fmtp:96 x=1".
                var parts = line.Split(['='], 2);

                if(parts.Length == 2)
                {
                    var key = parts[0].Trim();
                    var value = parts[1].Trim();

                    if (!Fields.TryAdd(key, value))
                    {
                        Fields[key] += ";" + value;
                    }
                }
            }
        }
    }

    public string GetValue(string key)
    {
        return Fields.TryGetValue(key, out var value) ? value : string.Empty;
    }

    private static readonly string[] separator = ["\r\n", "\n"];

    public class ConnectionInfo
    {
        public string NetworkType { get; private set; }
        public string IPVersion { get; private set; }
        public string Address { get; private set; }
        public string Prefix { get; private set; }

        public ConnectionInfo(string connectionData)
        {
            ParseConnectionData(connectionData);
        }

        private void ParseConnectionData(string data)
        {
            var parts = data.Split(' ');
            if (parts.Length >= 3)
            {
                NetworkType = parts[0];
                IPVersion = parts[1];
                var addressParts = parts[2].Split('/');
                Address = addressParts[0];
                Prefix = addressParts.Length > 1 ? addressParts[1] : null;
            }
        }
    }
}
