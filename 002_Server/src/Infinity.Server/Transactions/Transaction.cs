/*
 * Holds a transaction's ID and commands, plus snapshots of DataService.Data and
 * ApiCache.DeviceApis. Commit discards the snapshots; RollBack writes them back into those shared
 * locations. Committing after a rollback, or rolling back after a commit, throws.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Infinity.Server.Services;
using Infinity.Server.Services.IntercomApi;
using Infinity.Shared;
using Infinity.Shared.Dtos;

namespace Infinity.Server.Transactions;

public class Transaction
{
    public const string TRANSACTION_ID_PARAMETER = "TRANSACTION";
    private readonly DataService DataService;
    public string ID { get; set; }
    public Data DatabaseBackup { get; set; }
    /// <summary>
    /// Starts empty rather than null, so unless it is replaced, RollBack installs it in
    /// ApiCache.DeviceApis even when no entries were added.
    /// </summary>
    public ConcurrentDictionary<string, ApiD> IntercomApiBackups { get; set; } = new();
    public List<ICommand> Commands { get; set; } = new();
    public bool IsCommitted { get; set; }
    public bool ShouldBatch { get; set; }
    public bool IsRolledBack { get; set; }

    public Transaction(string id, DataService dataService)
    {
        // Trimmed, so IDs that differ only in surrounding whitespace become equal; a null id
        // throws here.
        ID = id.Trim();
        DataService = dataService;
    }

    internal void Commit()
    {
        if (IsRolledBack)
            throw new InvalidOperationException("can't commit a rolled back transaction");

        IsCommitted = true;
        IntercomApiBackups = null;
        DatabaseBackup = null;
    }

    internal void RollBack()
    {
        if (IsCommitted)
            throw new InvalidOperationException("Can't roll back a commited transaction");
        
        if (IntercomApiBackups != null)
            ApiCache.DeviceApis = IntercomApiBackups;

        if (DatabaseBackup is not null)
            DataService.Data = DatabaseBackup;

        IsCommitted = false;
        IsRolledBack = true;
    }
}
