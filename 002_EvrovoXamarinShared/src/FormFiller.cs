using System;
using System.Collections.Generic;
using System.Linq;

using Evrovo.Xamarin.Shared.DBClasses.Cases;
using Evrovo.Xamarin.Shared.DTO.Request.Cases;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;

namespace Evrovo.Xamarin.Shared
{
    /// <summary>
    /// Data Wrapper for Mobile Forms which handles conditional logic and
    /// saving/restoring drafts.
    /// </summary>
    public static class FormFiller
    {
        #region private fields

        private static Card card;

        /// <summary>
        /// Contains a list of FieldIDs that have at least one condition
        /// </summary>
        private static HashSet<int> fieldsWithConditions;

        #endregion

        #region static properties

        /// <summary>
        /// The current form.
        /// </summary>
        public static DTO.Response.Cases.MobileForm Form { get; set; }

        /// <summary>
        /// If set to something greater than 0, fillForm() will not set the
        /// mobile form iData field to the value of the handled card. This is
        /// used when an iData field in the form is set to single selection by card.
        /// When the user wants to edit the iData field, this edit would then 
        /// erronously output 2 results of the handled card id in the output of
        /// the json with fields.
        /// </summary>
        public static int ExcludedIDataFieldID { get; set; } = 0;

        /// <summary>
        /// Fires when conditions are updated.
        /// </summary>
        public static event EventHandler<int> ConditionsUpdated;

        /// <summary>
        /// Contains saved fields
        /// </summary>
        private static List<SavedField> SavedFields { get; set; }
        
        /// <summary>
        /// Contains modified field ids since draft save to minimize I/O during saves.
        /// </summary>
        public static Dictionary<int, bool> DirtyFields { get; set; }

        /// <summary>
        /// MobileFormElements that are currently visible.
        /// </summary>
        public static MobileFormElement[] Elements { get; private set; }

        /// <summary>
        /// The database id of the currently used draft case. -1 if there is no draft case
        /// being worked on.
        /// </summary>
        public static int DraftCaseID { get; set; } = -1;

        /// <summary>
        /// Indicates if any saved field has at least one value set.
        /// </summary>
        public static bool HasFieldValues
        {
            get
            {
                if (SavedFields != null)
                {
                    // True if any field holds a non-empty values array. Placeholder entries with
                    // empty arrays do not count.
                    return SavedFields
                        .Where(f => f.values.Any())
                        .Select(f => f)
                        .Any();
                }
                return false;
            }
        }

        #endregion

        #region Saved field handling

        /// <summary>
        /// Getter for the SavedFields list. Ensures that the list contains
        /// a SavedField for each field in the Form. Additionally if
        /// "excludeNonRelevantFields" is set to true, it will exclude SavedFields
        /// that are not relevant from the returned list (according to driven conditions).
        /// </summary>
        /// <param name="excludeNonRelevantFields">
        /// If set to true, will return the SavedFields list with all non-relevant fields
        /// excluded.
        /// </param>
        public static List<SavedField> GetSavedFields(bool excludeNonRelevantFields)
        {
            // Works on a copy, so the placeholder entries with empty values are never added to
            // SavedFields.
            List<SavedField> fields = new List<SavedField>(SavedFields);
            foreach (MobileFormElement element in Form.design.elements)
            {
                SavedField found = fields.Find(a => a.field_id == element.field.field_id);

                // if we didn't have a value set for this field, we should send an empty value.
                if (found == null)
                {
                    fields.Add(new SavedField { 
                        field_id = element.field.field_id,
                        values = new FieldValue[] { }
                    });
                }
            }

            if (excludeNonRelevantFields)
            {
                // Only fields that are currently visible are kept. The excluded iData field is
                // added back below regardless of visibility.
                fields = fields.Where(f => Elements.Select(e => e.field.field_id).Contains(f.field_id)).ToList();
            }

            if (ExcludedIDataFieldID != 0 && !fields.Any(f => f.field_id == ExcludedIDataFieldID))
            {
                // The excluded iData field is no longer in the form elements, so its card value is
                // appended from SavedFields here. If no value was saved, FirstOrDefault adds a
                // null entry to the list.
                fields.Add(SavedFields.Where(f => f.field_id == ExcludedIDataFieldID).FirstOrDefault());
            }
            return fields;
        }
        #endregion
        #region Set and clear form

        /// <summary>
        /// Sets the static form field to prepare the filler for a new new MobileForm session. Should
        /// only be called once at the start of a session for better performance.
        /// </summary>
        /// <param name="form">The form to prepare.</param>
        /// <param name="card">If the form is for handling a card that the device has received from a GPS, this should be set.</param>
        /// <param name="continueDraft">Set this to true to continue a previous draft.</param>
        public static void SetForm(DTO.Response.Cases.MobileForm form, Card card = null, bool continueDraft = false)
        {
            Form = form;
            FormFiller.card = card;

            SavedFields = new List<SavedField>();
            DirtyFields = new Dictionary<int, bool>();
            Elements = null;

            // if we're continuing the last draft, we should get this draft from db
            if (continueDraft)
            {
                // SetDraftCase marks every restored field as dirty, so the next save writes all of
                // them back. Conditions are not updated here; UpdateConditions(-1) below covers
                // that.
                SetDraftCase(General.Database.GetDraftCase());
            }

            // if there's no conditions in this form, there's no point in doing any of the conditional logic.
            if (Form.design.conditions == null)
            {
                fieldsWithConditions = new HashSet<int>();
            }
            else
            {
                fieldsWithConditions = new HashSet<int>(Form.design.conditions.Select(c => c.source_field_id));
            }

            // check for iData fields if we are working with a card
            if (card != null)
            {
                CheckiDataFields();
            }
            
            // filter out iData fields for the form.
            Form.design.elements = Form.design.elements
                .Where(i => i.element_type == ElementType.field && ExcludedIDataFieldID != i.field.field_id).ToArray();
            
            // Must run after the element filter so that the initial visible set is built from the
            // filtered elements.
            UpdateConditions(-1); // init

            // Clears all stored drafts and inserts a fresh empty one. Because it runs after
            // SetDraftCase, values restored from a continued draft exist only in memory until the
            // next SaveDraftCase writes the dirty fields.
            SaveFormToDB(); // as the fields are not written directly after this function, the db should store everything
        }

        /// <summary>
        /// Saves an empty draft case from the form. Used in order to create a draft case after each form.
        /// this enables saving for the user.
        /// </summary>
        private static void SaveFormToDB()
        {
            ClearDraftCase();
            DraftCaseID = General.Database.InsertDraftCase(new DBClasses.Cases.Case { formID = Form.form_id, draft = true });
        }

        /// <summary>
        /// Saves the current filler state to a draft case in the database.
        /// </summary>
        /// <param name="fieldIndex">The current field index.</param>
        public static void SaveDraftCase(int fieldIndex)
        {
            General.Database.SetDraftCaseCurrentFieldIndex(DraftCaseID, fieldIndex);
            // Only fields changed since the last save are written, and each write replaces the
            // stored row for that field id. Clearing the dirty set afterwards means a failed write
            // part-way through is not retried on the next save.
            foreach (int fieldID in DirtyFields.Keys)
            {
                General.Database.SetDraftCaseFieldValue(new CaseFieldValue
                {
                    FieldID = fieldID,
                    Values = JSON.Serialize(GetFieldValues(fieldID))
                }) ;
            }
            DirtyFields.Clear();
        }

        /// <summary>
        /// Clear all draft cases.
        /// </summary>
        private static void ClearDraftCase()
        {
            General.Database.ClearDraftCase();
            DraftCaseID = -1;
        }

        /// <summary>
        /// Checks if any of the iData fields of the user's cards are in the handled form.
        /// In that case, they will be filled with the current card as a value.
        /// </summary>
        public static void CheckiDataFields()
        {
            // These are elements of the card's file of any field type, not only iData fields. The
            // count taken here decides below whether the field is excluded.
            MobileFormElement[] iDataFields = Form.design.elements
                .Where(f => f.field.card_file_id == card.card_file_id)
                .ToArray();

            foreach (MobileFormElement element in Form.design.elements)
            {
                if (element.field.type != DTO.Response.Cases.field_type.idata ||
                    element.field.card_file_id != card.card_file_id) continue;

                if (element.field.multi_select == true)
                {
                    SetFieldValue(element.field.field_id, new FieldValue[] 
                    { 
                        new FieldValue
                        {
                            id = card.card_id.ToString(),
                            value = card
                        }
                    }, Elements != null);
                }
                else
                {
                    // Because iData values are set automatically and shown disabled, we must not handle this field. 
                    // Otherwise the user could overwrite card information.
                    // If this is the only iData field of the handled card, then disable it for all iData fields,
                    // since there is no way to edit it. If there are multiple iData fields of that card, then
                    // it's probably ok and even required to make this editable at a later stage, since the axiom
                    // describes, that this iData field should have its value set from another form, later on.
                    if (iDataFields.Length == 1 && Form.design.elements.Count() > 1)
                    {
                        ExcludedIDataFieldID = element.field.field_id;
                    }

                    SetFieldValue(element.field.field_id, new FieldValue[] 
                    { 
                        new FieldValue 
                        {
                            id = card.card_id.ToString(),
                            value = card
                        }
                    }, Elements != null);
                }
            }
        }

        /// <summary>
        /// Clears the static form. Called before the form set sets
        /// to release memory. Also called when switching screens.
        /// </summary>
        public static void ClearForm()
        {
            Form = null;

            SavedFields = new List<SavedField>();
            DirtyFields = new Dictionary<int, bool>();
            Elements = null;
            // Reset so that an exclusion from the previous card does not carry over into the next
            // form.
            ExcludedIDataFieldID = 0;

            ClearDraftCase();
        }

        /// <summary>
        /// Sets drafts that have been saved to db for the current form session. Used in the case of
        /// a previous draft being continued from a saved state.
        /// </summary>
        /// <param name="draftCase">The draft case read from the db that is to be applied to the current form.</param>
        public static void SetDraftCase(DBClasses.Cases.Case draftCase)
        {
            foreach (CaseFieldValue caseFieldValue in General.Database.GetDraftCaseFieldValues())
            {
                // Passes false so that conditions are not re-run once per restored field.
                SetFieldValue(caseFieldValue.FieldID,
                    JSON.Deserialize<FieldValue[]>(caseFieldValue.Values),
                    false);
            }
        }

        /// <summary>
        /// Recomputes Elements, the visible elements, from the conditions. A fieldID of -1
        /// evaluates every condition; any other value evaluates only the conditions whose source is
        /// that field.
        /// </summary>
        private static void UpdateConditions(int fieldID = -1, bool fireConditionsUpdatedEvent = true)
        {
            List<int> parentFieldsToUpdate = new List<int>();

            // If there are no conditions, there's no point in doing any of the logic.
            if (Form.design.conditions == null)
            {
                // in order for this to fill the first time.
                if (Elements == null)
                {
                    if (ExcludedIDataFieldID != 0)
                    {
                        Elements = Form.design.elements.Where(f => f.field.field_id != ExcludedIDataFieldID).ToArray();
                    }
                    else
                    {
                        Elements = Form.design.elements;
                    }
                    
                }
                return;
            }

            // if the source field has no conditions, there's no point in continuing
            if (fieldID != -1 && (!fieldsWithConditions?.Contains(fieldID) ?? true))
            {
                return;
            }
            
            HashSet<int> relevantFields;
            if (fieldID == -1)
            {
                // On initialisation every form field starts as relevant, and conditions whose
                // source has no matching value then remove their targets; later calls start from
                // the currently visible set instead.
                relevantFields = new HashSet<int>(Form.design.elements.Select(e => e.field.field_id).ToArray());
            } else
            {
                relevantFields = new HashSet<int>(Elements.Select(e => e.field.field_id).ToArray());
            }

            foreach (MobileFormCondition condition in Form.design.conditions)
            {
                if (fieldID == -1 || condition.source_field_id == fieldID)
                {
                    // Check if this field has a value that triggers this condition.
                    bool requirementsMet = relevantFields.Contains(condition.source_field_id);

                    if (requirementsMet)
                    {
                        // A condition is met when any stored value id of the source field equals
                        // one of the condition's list item ids compared as strings. A source with
                        // no stored value counts as an empty array and never meets the condition.
                        requirementsMet = (GetFieldValues(condition.source_field_id) ?? new FieldValue[] { })
                            .Where(v => condition.list_item_ids.Where(cv => cv.ToString() == v.id).Select(cv => 1).Any())
                            .Select(v => 1)
                            .Any();
                    }

                    if (requirementsMet)
                    {
                        // Targets are only added back during a change to a source field. During
                        // initialisation a met condition leaves its targets in place, since they
                        // were never removed.
                        if (fieldID != -1)
                        {
                            // We check each affected field for conditions which we should apply. Those
                            // we have not seen before are noted for a recursive call after we are done
                            // checking conditions for this field.
                            foreach (int targetID in condition.target_field_ids)
                            {
                                if (!relevantFields.Contains(targetID))
                                {
                                    relevantFields.Add(targetID);
                                    parentFieldsToUpdate.Add(targetID);
                                }
                            }
                        }

                    }
                    else
                    {
                        // condition is not met - remove all lingering fields from our relevant fields.
                        foreach (int targetID in condition.target_field_ids)
                        {
                            if (relevantFields.Contains(targetID))
                            {
                                relevantFields.Remove(targetID);
                                
                                if (fieldID != -1)
                                {
                                    // Targets that lose visibility are queued too, so that fields
                                    // they control are re-evaluated and hidden in turn.
                                    parentFieldsToUpdate.Add(targetID);
                                }
                            }
                        }
                    }
                }
            }

            // Elements keeps the order of Form.design.elements, not the order in which fields
            // became relevant.
            List<MobileFormElement> relevantElements = new List<MobileFormElement>();

            // fill up list of relevant elements
            foreach (MobileFormElement element in Form.design.elements)
            {
                if (relevantFields.Contains(element.field.field_id))
                {
                    relevantElements.Add(element);
                }
            }

            Elements = relevantElements.ToArray();

            // After going through conditions, we must check on all the fields that have to be updated.
            // This is critical for pre forms to work, since a condition might remove
            // to give way to some other field down the road. We need to keep checking
            // while we find this extra pieces of the puzzle.
            foreach (int parentToUpdateField in parentFieldsToUpdate)
            {
                // Nested passes run with the event switched off, so ConditionsUpdated fires once
                // per outer call with the final count of visible elements. A cycle between
                // conditions stops only when a pass queues nothing new.
                UpdateConditions(parentToUpdateField, false);
            }
            
            if (fireConditionsUpdatedEvent)
            {
                ConditionsUpdated?.Invoke(null, Elements.Length);
            }
        }

        #endregion

        #region Setters and getters
        /// <summary>
        /// Sets a value for a given field in the form.
        /// </summary>
        /// <param name="fieldID">The field to set a value for.</param>
        /// <param name="values">The values to set.</param>
        /// <param name="updateConditions">Can be set to false when altering multiple fields.</param>
        public static void SetFieldValue(int fieldID, FieldValue[] values, bool updateConditions = true)
        {
            // Replaces rather than appends, which keeps at most one SavedField per field id.
            // GetFieldValues depends on this because it returns the first match.
            SavedFields.RemoveAll(f => f.field_id == fieldID);
            SavedFields.Add(new SavedField { field_id = fieldID, values = values });

            DirtyFields[fieldID] = true;
            
            if (updateConditions)
            {
                UpdateConditions(fieldID);
            }
        }

        /// <summary>
        /// Gets the set value for the given field.
        /// </summary>
        /// <param name="fieldID">The relevant field id.</param>
        /// <returns>The value for the field.</returns>
        public static FieldValue[] GetFieldValues(int fieldID)
        {
            if (SavedFields == null)
            {
                // Returns null both before any form is set and for a field that has no saved
                // entry.
                return null;
            }
            return SavedFields
                .Where(f => f.field_id == fieldID)
                .Select(f => f.values)
                .FirstOrDefault();
        }
        #endregion
    }
}
