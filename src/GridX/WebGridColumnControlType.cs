/*
 * Names the kind of input control an editable grid column shows while a row is being edited.
 */
namespace GridX.Web
{
	using System;
	using System.ComponentModel;
	
	//==============
	// WebGridColumnControlType
	//==============
	[Serializable, Description(@"WebGridColumnControlType is the control for a column in the grid at Edit")]
	public enum WebGridColumnControlType
	{
		TextBox,
		TextArea,
		Password,
		CheckBox,
		DropDownList
	}
}
