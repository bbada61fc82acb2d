/*
 * Contract for a networked device: id, IP address, flags for online, authorization, error and IP
 * exclusion, last error text, proxy use, and optional Livewire version and last advert time.
 */
using System;

namespace Infinity.Shared.Dtos;
public interface IDevice : INamed, ITyped
{
    CommandStrings CommandString { get; }
    bool IsManual { get; set; }
    string Id { get; set; }
    string IpAddress { get; set; }

    bool IsOnline { get; set; }
    bool IsUnAuthorized { get; set; }

    bool IsErrorState { get; set; }
    bool IsIpExcluded { get; set; }

    string LastError { get; set; }

    bool UseProxy { get; set; }
    uint? LivewireVersionNumber { get; set; }

    DateTime? LastLivewireAdvert { get; set; }
}
