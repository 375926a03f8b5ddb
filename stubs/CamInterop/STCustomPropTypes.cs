// Stand-in for the STCustomPropTypes namespace of the CAM system's COM interop type library: the
// property tree that SyleVia.App builds for an input box and hands to the CAM system's property
// inspector (InpCoreUI.dll), which walks it. The CAM system itself is a host program and is not
// rebuilt here.
namespace STCustomPropTypes
{
	public enum TCustomPropType
	{
		cptGroup,
		cptBool,
		cptInteger,
		cptDouble,
		cptString,
		cptOption
	}

	public interface IST_CustomProp
	{
		TCustomPropType PropType { get; }
	}

	public interface IST_CustomPropCaption
	{
		string Caption { get; set; }
	}

	public interface IST_CustomStringProp
	{
		string StrValue { get; set; }
	}

	public interface IST_CustomDoubleProp
	{
		double FltValue { get; set; }
	}

	public interface IST_CustomIntegerProp
	{
		int IntValue { get; set; }
	}

	public interface IST_CustomBooleanProp
	{
		bool BolValue { get; set; }
	}

	public interface IST_CustomPropFilePath
	{
		bool PropIsFilePath { get; }
		string GetFilesFilter();
	}

	public interface IST_CustomPropFolderPath
	{
		bool PropIsFolderPath { get; }
	}

	public interface IST_CustomEnumerated
	{
		int ItemCount { get; }
		string GetItemCaption(int i);
		string GetItemIcon(int i);
		int SelectedItem { get; set; }
		string SelectedItemCaption { get; }
		string SelectedItemIcon { get; }
	}

	public interface IST_CustomEnumeratedProp
	{
		IST_CustomEnumerated Enum { get; }
	}

	public interface IST_CustomOpenEnumeratedProp
	{
		IST_CustomProp ValueProp { get; }
	}

	public interface IST_CustomEnumeratedWithStringValue
	{
		string GetItemValueAsString(int i);
		void SetItemValueAsString(string Value);
	}

	public interface IST_CustomPropIterator
	{
		IST_CustomProp CurProp { get; }
		void Assign(IST_CustomPropIterator it);
		IST_CustomPropIterator GetCopy();
		bool IsEq(IST_CustomPropIterator it);
		bool MoveToChild();
		bool MoveToSibling();
		bool MoveToParent();
	}
}
