/*
 * Keeps one current transaction that groups commands for broadcast. StartTransaction creates it,
 * taking its id from the command's TRANSACTION parameter or generating one. Later commands join it
 * through RegisterCommand, and Commit, RollBack and BroadcastTransactionAsync act on it.
 */
using Infinity.Server.Services.InfinityApi;
using Infinity.Server.Transactions;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using System;
using System.Threading.Tasks;

namespace Infinity.Server.Services.Transactions
{
    public class TransactionService
    {
        /// <summary>
        /// Replaced by each StartTransaction and not cleared by this class, so it stays current
        /// after Commit or RollBack.
        /// </summary>
        Transaction? currentTransaction;
        DataService dataService;

        public TransactionService(DataService dataService)
        {
            this.dataService = dataService;
        }

        public Transaction? CurrentTransaction { get { return currentTransaction; } }

        public Transaction StartTransaction(ICommand command)
        {
            ArgumentNullException.ThrowIfNull(command);

            var newTransaction = new Transaction(command.GetParameter<string>("TRANSACTION") ?? Infinity.Shared.Dtos.Data.GenerateId(), dataService);

            currentTransaction = newTransaction;
            currentTransaction.Commands.Add(command);
            command.Parameters.AddOrUpdate("Transaction", currentTransaction.ID);
            return newTransaction;
        }

        public void Commit()
        {
            if (currentTransaction != null)
            {
                currentTransaction.Commit();
            }
        }

        public void RollBack()
        {
            if (currentTransaction != null)
            {
                currentTransaction.RollBack();
            }
        }

        /// <summary>
        /// A null command, no current transaction, or a transaction with an empty id are all
        /// ignored silently. Otherwise the command is stamped with the TRANSACTION parameter and
        /// appended.
        /// </summary>
        public void RegisterCommand(ICommand command)
        {
            if (command != null)
            {
                if (currentTransaction != null)
                {
                    if (!string.IsNullOrEmpty(currentTransaction.ID))
                    {
                        command.Parameters.AddOrUpdate("Transaction".ToUpper(), currentTransaction.ID);
                        currentTransaction.Commands.Add(command);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if the triggering command has an error or there is no current transaction.
        /// Otherwise it broadcasts the transaction's commands in order, wrapped in batch start and
        /// stop messages when ShouldBatch is true.
        /// </summary>
        public async Task BroadcastTransactionAsync(ICommand command, InfinityApiService connectionManager)
        {
            if (command.HasError != true)
            {
                if (currentTransaction != null)
                {
                    if (currentTransaction.ShouldBatch == true)
                    {
                        //send a start 
                        await connectionManager.BroadcastAsync(ApiCommandHelpers.StartBatch(ApiCommand.Create().System()));
                    }

                    for (int i = 0; i < currentTransaction.Commands.Count; i++)
                    {
                        var transactionCommand = currentTransaction.Commands[i];

                        // The operator and Id checks test the triggering command, not the loop
                        // item. A RequestClear or ApiCache trigger therefore suppresses every
                        // command while the batch markers are still sent; for each item, only
                        // SupressBroadcast is checked.
                        if (command.CommandOperator != Shared.CommandOperators.RequestClear && command.Id != "ApiCache" && transactionCommand.SupressBroadcast != true)
                        {
                            await connectionManager.BroadcastAsync(transactionCommand);
                        }
                    }

                    if (currentTransaction.ShouldBatch == true)
                    {
                        //send a stop 
                        await connectionManager.BroadcastAsync(ApiCommandHelpers.StopBatch(ApiCommand.Create().System()));
                    }
                }
            }
        }
    }
}
