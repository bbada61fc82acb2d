/*
 * Contract for a command, made of a command string and operator, an id and a named parameter
 * dictionary read through GetParameter. It also covers text parsing and serialization, error
 * state, routing and broadcast flags, the current user and performance metrics.
 * ICommandStringMappable exposes a read-only CommandString for types that map to one.
 */
using System.Collections.Generic;
using Infinity.Shared.Dtos;

namespace Infinity.Shared;

public interface ICommand
{
    CommandStrings CommandString { get; set; }
    CommandOperators CommandOperator { get; set; }
    string Id { get; set; }
    Dictionary<string, object> Parameters { get; set; }

    bool HasError { get; set; }
    void AddError(string message);
    T GetParameter<T>(string name);
    ICommand Parse(string command);
    string Serialize();
    bool ContainsScene();
    bool ContainsParameter(string parameterName, bool falseIfNull = true);
    object Meta { get; set; }

    string Origin { get; set; }

    bool SupressBroadcast { get; set; }

    bool IsTransactionCommand { get; set; }

    bool IsDefferedCommand { get; set; }

    bool RequiresDataRefresh { get; set; }

    User CurrentUser { get; set; }

    CommandPerformanceMetrics CommandPerformanceMetrics { get; set; }
}
public interface ICommandStringMappable
{
    /// <summary>
    /// JsonIgnore keeps CommandString out of System.Text.Json reading and writing.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    [Infinity.Shared.Dtos.Attributes.Ignore]
    public CommandStrings CommandString { get; }

}
