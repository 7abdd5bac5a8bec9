/*
 * Keeps payment and transaction records in a local SQL Server Compact file under the integration's
 * data storage directory, in a subfolder named after this assembly. Constructing a Storage builds
 * the connection string and creates the folder, and it creates a fresh database when the file is
 * missing. Each public method opens its own DataContext on a new connection and disposes it when
 * done, so no connection is held between calls. The reads and writes themselves are delegated to
 * DataContext extension methods.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlServerCe;
using System.IO;

using Brarovo.Front.Api;

namespace Brarovo.Front.Api.VivaWalletPaymentPlugin.Storage
{
    public class Storage
    {
        #region private static fields

        private static readonly ILog Log = PluginContext.Log;
        #endregion

        #region private fields

        /// <summary>
        /// Data Source is filled with the database file path, and the string is built once in
        /// PrepareEnvironment.
        /// </summary>
        private const string ConnectionStringFormat =
            "Persist Security Info = False; Data Source = {0}; File Mode = 'Read Write'; SSCE:Default Lock Timeout=300000; Flush interval = 1";

        private string connectionString;
        #endregion

        #region db config fields

        private const string DbExtension = ".sdf";

        private static string DbName => "VivaWalletNextStorage";

        private string DbFileName => DbName + DbExtension;

        private static string RootFolderName => PluginContext.Integration.GetDataStorageDirectoryPath();

        private string SubFolderName => GetType().Assembly.GetName().Name;

        private string StorageFolderPath
        {
            get { return Path.Combine(RootFolderName, SubFolderName); }
        }

        private string DatabaseFileFullPath
        {
            get { return Path.Combine(StorageFolderPath, DbFileName); }
        }
        #endregion

        #region ctor

        /// <summary>
        /// Construction touches the file system and may create the database, so it can throw on I/O
        /// or database errors.
        /// </summary>
        public Storage()
        {
            PrepareEnvironment();
        }
        #endregion

        #region public methods

        public IEnumerable<PaymentEntity> TryGetCurrentSessionPaymentsByOrderIds(IEnumerable<Guid> orderIds, Guid cafeSessionId)
        {
            using (var context = GetDataContext())
            {
                var result = context.TryGetCurrentSessionPaymentsByOrderIds(orderIds, cafeSessionId);

                return result;
            }
        }

        public void Insert(PaymentEntity paymentEntity)
        {
            using (var context = GetDataContext())
            {
                context.Insert(paymentEntity);
            }
        }

        internal void Insert(TransactionEntity transactionEntity)
        {
            using (var context = GetDataContext())
            {
                context.Insert(transactionEntity);
            }
        }

        public void InsertOrUpdate(PaymentEntity paymentEntity)
        {
            using (var context = GetDataContext())
            {
                context.InsertOrUpdate(paymentEntity);
            }
        }
        #endregion

        #region private methods
        private void PrepareEnvironment()
        {
            Log.InfoFormat("Path to db: {0}", DatabaseFileFullPath);
            connectionString = string.Format(
                ConnectionStringFormat,
                DatabaseFileFullPath);
            Log.InfoFormat("Connection string: {0}", connectionString);

            Log.Info("Check and open db..");
            CheckStorageFolder();
            Log.Info("Db opened");
        }

        /// <summary>
        /// Each context gets a new connection from the stored connection string, so
        /// PrepareEnvironment must have run first, which the constructor ensures.
        /// </summary>
        private DataContext GetDataContext()
        {
            return new DataContext(new SqlCeConnection(connectionString));
        }

        /// <summary>
        /// Used only when recreating the database; a null connection throws ArgumentNullException.
        /// </summary>
        private DataContext GetDataContext(SqlCeConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            return new DataContext(connection);
        }

        /// <summary>
        /// Create database folder if it doesn't exists.
        /// </summary>
        private void CheckStorageFolder()
        {
            // CreateDirectory leaves an existing folder as it is, so this step can run on every
            // start.
            Directory.CreateDirectory(StorageFolderPath);

            // An existing file is kept as it is, and the database is created only when the file is
            // missing.
            if (!File.Exists(DatabaseFileFullPath))
            {
                RecreateDatabaseAndTryRestoreDatabaseData();
            }
        }

        /// <summary>
        /// Recreate data base.
        /// </summary>
        private void RecreateDatabaseAndTryRestoreDatabaseData()
        {
            Log.Info("Started restoring DB");
            // Closes the connection, then deletes and recreates the database, which leaves an
            // empty database at the configured path.
            using (var context = GetDataContext(new SqlCeConnection(connectionString)))
            {
                Log.Info("Creating clean DB");
                context.Connection.Close();
                context.DeleteDatabase();
                context.CreateDatabase();
            }
        }
        #endregion

    }
}
