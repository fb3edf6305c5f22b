/*
 * Stores one in-progress draft case and its field values in SQLite through the shared
 * General.DbConnection, and lists finished cases. Field value rows carry no case id, so they are
 * read and cleared as one set belonging to whichever draft exists. Each write goes straight to the
 * connection without a surrounding transaction.
 */
using Evrovo.Xamarin.Shared.DBClasses.Cases;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Evrovo.Xamarin.Shared
{
    class Database : IDatabase
    {
        public bool CheckDraftCaseExists()
        {
            return General.DbConnection
                .Query<Case>("SELECT id FROM [Case] WHERE draft = 1")
                .Count > 0;
        }

        public void ClearDraftCase()
        {
            // Both deletes run so a new draft never inherits field values from the previous one.
            General.DbConnection.Execute("DELETE FROM [Case] WHERE draft = 1");
            General.DbConnection.Execute("DELETE FROM [CaseFieldValue]");
        }

        public List<CaseFieldValue> GetDraftCaseFieldValues()
        {
            return General.DbConnection.Query<CaseFieldValue>("SELECT * FROM CaseFieldValue");
        }

        public Case GetDraftCase()
        {
            return General.DbConnection.FindWithQuery<Case>("SELECT * FROM [Case] WHERE draft = 1");
        }

        /// <summary>
        ///     Inserts a draft case into the database.
        /// </summary>
        /// <param name="caseToInsert">The case to insert.</param>
        /// <returns>The last insert row ID from this insert.</returns>
        public int InsertDraftCase(Case caseToInsert)
        {
            General.DbConnection.Insert(caseToInsert);
            // Reads the Case table's counter from sqlite_sequence, which SQLite keeps only for
            // AUTOINCREMENT keys; it must follow the Insert to yield that row's id.
            return General.DbConnection.ExecuteScalar<int>("select seq from sqlite_sequence where name='Case'");
        }

        public void SetDraftCaseCurrentFieldIndex(int draftCaseID, int fieldIndex)
        {
            General.DbConnection.Execute("UPDATE [Case] SET currentFieldIndex = ? WHERE id = ?",
                new object[]
                {
                    fieldIndex,
                    draftCaseID
                });
        }

        public void SetDraftCaseFieldValue(CaseFieldValue caseFieldValue)
        {
            // Deleting before inserting keeps at most one stored row per field id.
            General.DbConnection.Execute("DELETE FROM CaseFieldValue WHERE fieldID = ?",
                new object[]
                {
                    caseFieldValue.FieldID
                });
                General.DbConnection.Insert(caseFieldValue);
        }

        public Case[] GetUnsentCases()
        {
            // Cases with draft set to false are the ones awaiting sending.
            return General.DbConnection.Table<Case>().Where(c => c.draft == false).ToArray();
        }
    }
}
