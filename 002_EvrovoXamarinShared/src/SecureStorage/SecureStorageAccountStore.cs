/*
 * Keeps Xamarin.Auth accounts as one JSON list per service id in Xamarin.Essentials secure
 * storage, replacing entries by Username on save. MigrateAllAccountsAsync merges accounts from
 * another source into that list once, guarded by a flag entry kept in the same storage.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Essentials;

namespace Evrovo.Xamarin.Shared.SecureStorage
{
    public class SecureStorageAccountStore
    {
        public static async Task SaveAsync(Account account, string serviceId)
        {
            var accounts = await FindAccountsForServiceAsync(serviceId);

            // Any stored account with the same Username is replaced, so the saved Username appears
            // once afterwards.
            accounts.RemoveAll((a) => a.Username == account.Username);
            accounts.Add(account);
            var serializedAccounts = JSON.Serialize(accounts);

            await global::Xamarin.Essentials.SecureStorage.SetAsync(serviceId, serializedAccounts);
        }

        public static async Task<List<Account>> FindAccountsForServiceAsync(string serviceId)
        {
            var json = await global::Xamarin.Essentials.SecureStorage.GetAsync(serviceId);

            List<Account> accounts;
            // Any deserialization failure yields an empty list instead of an error.
            try
            {
                accounts = JSON.Deserialize<List<Account>>(json);
            }
            catch
            {
                accounts = new List<Account>();
            }

            return accounts;
        }

        public static async Task MigrateAllAccountsAsync(string serviceId, IEnumerable<Account> accountStoreAccounts)
        {
            var migrated = await global::Xamarin.Essentials.SecureStorage.GetAsync("XamarinAuthAccountStoreMigrated");
            // The flag is set before the merge, so a later call returns early however this one
            // ends.
            if (migrated == "1")
                return;
            else
                await global::Xamarin.Essentials.SecureStorage.SetAsync("XamarinAuthAccountStoreMigrated", "1");

            var secureStorageAccounts = await FindAccountsForServiceAsync(serviceId);

            foreach (var account in accountStoreAccounts)
            {
                // Accounts already in secure storage win; a source account is added only when its
                // Username is absent.
                if (!secureStorageAccounts.Any(a => a.Username == account.Username))
                    secureStorageAccounts.Add(account);
            }

            var serializedAccounts = JSON.Serialize(secureStorageAccounts);
            await global::Xamarin.Essentials.SecureStorage.SetAsync(serviceId, serializedAccounts);
        }
    }
}
