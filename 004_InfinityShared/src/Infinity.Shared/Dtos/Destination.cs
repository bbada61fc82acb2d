/*
 * Holds audio destinations and lookups over them, and keeps each destination's SDP text in step
 * with its address, channel and name. The setters for MulticastAddress, SourceAddress, Channel and
 * Name each rebuild SDP, and setting the multicast address also derives the channel from it.
 */
using System.Net;
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;

namespace Infinity.Shared.Dtos;

public class DestinationList : List<Destination>, ICommandStringMappable
{
    [JsonIgnore]
    [Ignore]
    public CommandStrings CommandString => CommandStrings.Destination;

    public List<Destination> GetSapEnabledDestinations()
    {
        return this.Where(x => x.SapEnabled).ToList();
    }

    /// <summary>
    /// Every lookup here returns the first match or null. Scene ids are compared by plain equality,
    /// so a null sceneId only finds destinations that have no scene.
    /// </summary>
    public Destination? GetDestination(string id, string scene = null)
    {
        return this.FirstOrDefault(x => x.Id == id && x.SceneId == scene);
    }

    public Destination? MatchDestination(int? channelNumber, string name, string sceneId)
    {
        return this.FirstOrDefault(x => x.Channel == channelNumber && x.Name == name && x.SceneId == sceneId);
    }

    public Destination? GetSourceByNodeAndInex(string nodeId, int index, string sceneId)
    {
        return this.FirstOrDefault(x => x.Node == nodeId && x.Index == index && x.SceneId == sceneId);
    }

    public Destination? GetDestinationByChannelOnly(int? channelNumber, string sceneId = null)
    {
        return this.FirstOrDefault(x => x.Channel == channelNumber && x.SceneId == sceneId);
    }

    public Destination? MatchTempDestinationByChannelOnly(int? channelNumber, string sceneId)
    {
        return this.FirstOrDefault(x => x.Channel == channelNumber && x.IsTemp && x.SceneId == sceneId);
    }
}

public class Destination(ICommand? command = null) : DataObjectBase(command), ICommandStringMappable, ISceneMember,
    IZoneMember, INodeChild, INamed
{
    public Destination() : this(null)
    {
    }

    [JsonIgnore]
    [Ignore]
    public CommandStrings CommandString => CommandStrings.Destination;

    public string? LastSceneAction { get; set; }

    public bool SapEnabled { get; set; }
    public string? SceneId { get; set; }
    public string? Node { get; set; }

    private string? multicastAddress;
    private string? sourceAddress;

    public string? MulticastAddress
    {
        get => multicastAddress;
        set
        {
            multicastAddress = value;
            // SetMulticastChannel clears both the address and the channel before reapplying them,
            // so a null, empty or unparseable address leaves Channel null. EncodeSDP then runs
            // with the cleaned address.
            SetMulticastChannel(value);
            EncodeSDP();
        }
    }

    public string? SourceAddress
    {
        get => sourceAddress;
        set
        {
            sourceAddress = value;
            EncodeSDP();
        }
    }

    public bool Enabled { get; set; }
    public int BitRate { get; set; }

    private int? channelNumber;

    public int? Channel
    {
        get => channelNumber;
        set
        {
            // Setting Channel only stores the number and rebuilds SDP; it does not change
            // MulticastAddress.
            channelNumber = value;
            EncodeSDP();
        }
    }

    public int Index { get; set; }

    /// <summary>
    /// Hides the base Name: this setter writes the shared field without the base's quote stripping,
    /// then rebuilds SDP.
    /// </summary>
    public new string? Name
    {
        get => name;
        set
        {
            name = value;
            EncodeSDP();
        }
    }

    public bool IsTemp { get; set; }
    public bool IsIntercom { get; set; }
    public string? SDP { get; set; }

    public void EncodeSDP()
    {
        var sdp =
            $"v=0\r\no=- 0 0 IN IP4 {SourceAddress ?? "127.0.0.1"}\r\ns={Name}\r\nc=IN IP4 {MulticastAddress}/64\r\nt=0 0\r\nm=audio 5004 RTP/AVP 96\r\na=rtpmap:96 L24/48000/2\r\na=ptime:1\r\na=maxptime:5\r\na=ts-refclk:ptp=IEEE1588-2008:5850ab.fffe.402c14:0\r\na=mediaclk:direct=0\r\na=sync-time:0";
        SDP = sdp;
    }

    public string OldEncodeSDP()
    {
        // Returns the text without storing it in SDP.
        return
            $"v=0\r\no=-0 0 IN IP4 {SourceAddress}\r\ns={Name}\r\nc=IN IP4 {MulticastAddress}/1/1\r\nt=0 0\r\nm=audio 5004 RTP/AVP 96\r\na=rtpmap:96 L24/48000/2\r\na=ptime:1\r\na=maxptime:5\r\na=ts-refclk:IEEE1588-2008:5850ab.fffe.402c14: 0\r\na=mediaclk:direct=0\r\na=sync-time:0";
    }

    private void SetMulticastChannel(string? multicastAddress)
    {
        this.multicastAddress = null;
        channelNumber = null;
        if (!string.IsNullOrEmpty(multicastAddress))
        {
            multicastAddress = multicastAddress.Replace("\"", string.Empty);
            this.multicastAddress = multicastAddress;
            if (IPAddress.TryParse(multicastAddress, out var addr))
            {
                channelNumber = addr.ToLivewireChannel();
            }
        }
    }

    /// <summary>
    /// Works the other way from SetMulticastChannel: clears both fields, then fills the address
    /// from the channel when one is given. It does not rebuild SDP.
    /// </summary>
    private void SetMulticastAddress(int? channelNumber)
    {
        multicastAddress = null;
        this.channelNumber = null;
        if (channelNumber is { } c)
        {
            this.channelNumber = channelNumber;
            multicastAddress = c.ToLivewireAddress().ToString();
        }
    }
}
