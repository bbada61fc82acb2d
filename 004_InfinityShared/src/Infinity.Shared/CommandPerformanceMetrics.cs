/*
 * Holds per-command timing counters as longs plus a queue length. ApiCommand gives each command
 * its own instance, and the code here only stores the values, leaving units and filling to
 * callers.
 */
namespace Infinity.Shared;


public class CommandPerformanceMetrics
{
    public long CompleteAction { get; set; }
    public long TransactionStart { get; set; }
    public long TransactionCommit { get; set; }
    public long TransactionRollback { get; set; }
    public long CommandExecution { get; set; }
    public long RendererValidation { get; set; }
    public long DatabaseUpdate { get; set; }
    public long PanelApiGeneration { get; set; }
    public long PanelApiChangeCheck { get; set; }
    public long PanelApiUploads { get; set; }
    public long FilterByUserGroups { get; set; }
    public int QueueLength { get; set; }

    public CommandPerformanceMetrics()
    {

    }
}
