using Infinity.Shared;

namespace Infinity.Server.Services.CommandPipeline.CommandProcessors;

/// <summary>
/// Handles the pipeline's commands of one <see cref="CommandStrings"/>.
/// </summary>
public interface ICommandProcessor
{
    CommandStrings CommandString { get; }

    Task ProcessCommandAsync(ICommand command);
}
