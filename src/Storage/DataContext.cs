/*
 * Wraps a LINQ to SQL context around a SQL Server Compact connection to read and write the
 * plugin's payment and transaction rows. Every internal query and write runs through
 * ExecuteDatabaseOperation, which logs a failure and rethrows it unchanged, so callers still get
 * the original exception. Each write calls SubmitChanges inside the same wrapped delegate, so the
 * insert or update is committed before the method returns. The context takes ownership of the
 * connection it is built with and disposes it along with itself.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.Linq;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Storage
{
    internal sealed class DataContext : System.Data.Linq.DataContext
    {
        /// <summary>
        /// GetTable returns the context's table for the mapped type; a query built on it runs
        /// against the database only when it is enumerated.
        /// </summary>
        private Table<PaymentEntity> Payments => GetTable<PaymentEntity>();
        private Table<TransactionEntity> Transactions => GetTable<TransactionEntity>();

        private static ILog Log => PluginContext.Log;

        /// <summary>
        /// The same instance handed to the base constructor, held here only so Dispose can release
        /// it.
        /// </summary>
        private readonly SqlCeConnection connection;

        public DataContext(SqlCeConnection fileOrServerOrConnection)
            : base(fileOrServerOrConnection)
        {
            connection = fileOrServerOrConnection;
        }

        /// <summary>
        /// The base context does not own a connection it is given; this one owns it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs only on explicit disposal; the connection is closed before base.Dispose
                // finishes the context's own cleanup.
                connection.Dispose();
            }

            base.Dispose(disposing);
        }

        internal PaymentEntity TryGetPaymentById(Guid paymentId)
        {
            // Returns null when no row has this key; the query runs inside the wrapper because
            // FirstOrDefault executes it at once.
            return ExecuteDatabaseOperation(() =>
                Payments.FirstOrDefault(item => item.PaymentId == paymentId));
        }

        internal IEnumerable<PaymentEntity> TryGetCurrentSessionPaymentsByOrderIds(IEnumerable<Guid> orderIds, Guid cafeSessionId)
        {
            PluginContext.Log.Info("Function TryGetCurrentSessionPaymentsByOrderIds :: start");
            // ToList runs the query inside the wrapper; without it the deferred query would run
            // later, outside the try, and a failure there would not be logged. The local orderIds
            // list is sent as an IN list, so an empty list matches no rows.
            var result = ExecuteDatabaseOperation(() =>
                Payments.Where(x =>
                        x.CafeSessionId == cafeSessionId && orderIds.Contains(x.OrderId))
                    .ToList());
            PluginContext.Log.Info($"Function TryGetCurrentSessionPaymentsByOrderIds :: end. {result.Count()} payments selected");
            return result;
        }

        internal void Insert(PaymentEntity paymentEntity)
        {
            ExecuteDatabaseOperation(() =>
            {
                Payments.InsertOnSubmit(paymentEntity);
                SubmitChanges();
            });
        }

        internal void InsertOrUpdate(PaymentEntity paymentEntity)
        {
            ExecuteDatabaseOperation(() =>
            {
                // The lookup goes through this context, so a found row is tracked and changes made
                // to that object are sent as an UPDATE by SubmitChanges; a missing row is inserted
                // instead.
                var currentPayment = TryGetPaymentById(paymentEntity.PaymentId);
                if (currentPayment == null)
                {
                    Payments.InsertOnSubmit(paymentEntity.ToEntity());
                }
                else
                {
                    paymentEntity.CopyTo(currentPayment);
                }

                SubmitChanges();
            });
        }
        
        internal void Insert(TransactionEntity transactionEntity)
        {
            ExecuteDatabaseOperation(() =>
            {
                Transactions.InsertOnSubmit(transactionEntity);
                SubmitChanges();
            });
        }

        /// <summary>
        /// Logs any exception and rethrows it with a bare throw, which keeps the original stack
        /// trace; no failure is swallowed.
        /// </summary>
        private static void ExecuteDatabaseOperation(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception exception)
            {
                Log.Error("Database operation failed.", exception);
                throw;
            }
        }

        private static T ExecuteDatabaseOperation<T>(Func<T> func)
        {
            try
            {
                return func.Invoke();
            }
            catch (Exception exception)
            {
                Log.Error("Database operation failed.", exception);
                throw;
            }
        }
    }
}
