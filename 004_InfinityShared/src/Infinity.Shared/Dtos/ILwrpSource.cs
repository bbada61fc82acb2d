/*
 * Device contract extended with an Lwrp username, password and port.
 */
namespace Infinity.Shared.Dtos;
public interface ILwrpSource : IDevice, INamed, ITyped
{
    string LwrpUsername { get; set; }

    string LwrpPassword { get; set; }

    int LwrpPort { get; set; }
}
