/*
 * Declares local case storage: a draft case with its field values and current field index,
 * inserting and clearing it, checking it exists, and listing unsent cases.
 */
using System.Collections.Generic;
using Evrovo.Xamarin.Shared.DBClasses.Cases;

namespace Evrovo.Xamarin.Shared
{
    public interface IDatabase
    {
        void ClearDraftCase();

        List<CaseFieldValue> GetDraftCaseFieldValues();

        Case GetDraftCase();

        int InsertDraftCase(Case caseToInsert);

        void SetDraftCaseCurrentFieldIndex(int draftCaseID, int fieldIndex);

        void SetDraftCaseFieldValue(CaseFieldValue caseFieldValue);

        bool CheckDraftCaseExists();

        Case[] GetUnsentCases();
    }
}
