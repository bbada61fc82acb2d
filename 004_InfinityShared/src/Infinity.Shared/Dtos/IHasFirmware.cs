/*
 * Contract exposing a settable flag for whether firmware is valid.
 */
namespace Infinity.Shared.Dtos;
public interface IHasFirmware
{
    bool IsFirmwareValid { get; set; }
}
