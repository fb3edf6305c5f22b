// Stand-in for Xamarin.Auth (package Xamarin.Auth, not served): an account (user name and properties, kept as JSON by
// the app's own secure-storage store) and the older account store the app migrates from. The stand-in phone never had
// that older store, so it holds no accounts.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public class AccountStore
    {
        AccountStore()
        {
        }

        public static AccountStore Create() => new AccountStore();

        public IEnumerable<Account> FindAccountsForService(string serviceId) => Enumerable.Empty<Account>();

        /// <summary>
        /// The store is empty, so there is nothing to delete.
        /// </summary>
        public void Delete(Account account, string serviceId)
        {
        }
    }
}
