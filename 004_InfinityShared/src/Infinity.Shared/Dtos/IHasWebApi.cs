/*
 * Contract for web credentials and an optional port number.
 */
namespace Infinity.Shared.Dtos;
public interface IHasWebApi
{
    string WebPassword { get; set; }

    string WebUsername { get; set; }

    int? WebPort { get; set; }
}
