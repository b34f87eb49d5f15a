using System;
using System.Threading.Tasks;
using DaldeVel.Models;
using SQLite;

namespace DaldeVel.Services
{
    //Serviço da configuração local
    public class LocalServices
    {
        static SQLiteAsyncConnection Database;

        /// <summary>
        /// Creates the single instance once and makes sure the ConfigLocal table exists before it
        /// is used.
        /// </summary>
        public static readonly AsyncLazy<LocalServices> Instance = new AsyncLazy<LocalServices>(async () =>
        {
            var instance = new LocalServices();
            await Database.CreateTableAsync<ConfigLocal>();

            return instance;
        });

        public LocalServices()
        {
            // Each new instance replaces the shared static connection.
            Database = new SQLiteAsyncConnection(Helpers.DatabasePath, Helpers.Flags);

        }

        #region Config

        //Salva a configuração
        public Task<int> SaveConfigAsync()
        {
            // The ID is forced to 1, so there is a single config row: inserted the first time,
            // replaced after that.
            Helpers.LocalConfig.ID = 1;

            //Grava no SQLlite
            var config = Helpers.LocalConfig;
            if (config.ID != 0)
            {
                return Database.InsertOrReplaceAsync(config);
            }
            else
            {
                return Database.InsertAsync(config);

            }
        }

        //Obtém a configuração local
        public Task<ConfigLocal> GetConfigAsync()
        {
            // Gives the first row, or null when the table is empty.
            return Database.Table<ConfigLocal>().FirstOrDefaultAsync();
        }

        //Apaga a config
        public Task<int> DeleteItemAsync(ConfigLocal item)
        {
            return Database.DeleteAsync(item);
        }

        #endregion
    }
}
