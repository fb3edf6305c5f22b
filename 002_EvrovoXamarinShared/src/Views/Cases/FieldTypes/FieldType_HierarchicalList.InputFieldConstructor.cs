/*
 * Builds the hierarchical-list field view, either from its compiled XAML or from an input field
 * and case identifier passed to the base class.
 */
using Evrovo.Standard.Api.Model;
using Evrovo.Standard.Api.Model.Clients;
using Evrovo.Standard.Api.Model.Projects;
using Evrovo.Standard.Api.Model.Projects.Forms;
using Evrovo.Xamarin.Shared.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FieldType_HierarchicalList : FieldTypeBase
	{
		public FieldType_HierarchicalList()
		{
			InitializeComponent();
		}

		public FieldType_HierarchicalList(InputField inputFieldInfo, object caseIdentifier) : base(inputFieldInfo, caseIdentifier)
		{
			// Metadata is split on commas, so "a,b" gives two entries and text with no comma gives
			// one.
			var rootList = InputField.FieldMetadata.Split(',');
		}
	}
}
