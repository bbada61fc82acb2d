namespace Infinity.Client.Components
{
    /// <summary>
    /// Marks a component as the renderer of a DTO type; <see cref="DtoRendererRegistry"/> finds them by this interface.
    /// </summary>
    public interface IDtoRenderer<T>
    {
    }
}
