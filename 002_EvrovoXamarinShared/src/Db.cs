using System.Linq;
using Evrovo.Xamarin.Shared.DBClasses.Cases;
using SQLite;

namespace Evrovo.Xamarin.Shared
{
    public static class Db
    {
        /// <summary>
        ///     Check if defined table exists in the database.
        /// </summary>
        /// <param name="name">The table name to be checked.</param>
        /// <returns>True if it exists, otherwise false.</returns>
        public static bool TableExists(string name)
        {
            string result = General.DbConnection.ExecuteScalar<string>(
                "SELECT name FROM sqlite_master WHERE type='table' AND name=?;", name);

            // ExecuteScalar returns null when no row matches, so a missing table gives false. The
            // comparison is exact and case-sensitive.
            return result == name;
        }

        /// <summary>
        ///     Check if table has a specific column.
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <param name="columnName">Column name.</param>
        /// <returns>True if it exits, otherwise false.</returns>
        public static bool ColumnExists(string tableName, string columnName)
        {
            var result = General.DbConnection.GetTableInfo(tableName);
            // An unknown table gives an empty column list, and therefore false.
            return result.Any(i => i.Name == columnName);
        }
    }
}
