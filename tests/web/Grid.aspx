<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="GridX.Web" %>
<%@ Register TagPrefix="gridx" Namespace="GridX.Web" Assembly="GridX" %>
<script runat="server">
	// A WebGrid over seven people, bound on every request. ?sort=S sorts the view, ?edit=A,B sets WebGridDisabledEditColumns,
	// ?text=T sets the DataTextField of the Level lookup and ?deny=1 makes the Before* handlers set Error = 1.
	// Each event is written as "EVENT ..." before the page.
	void Page_Load(object sender, EventArgs e)
	{
		DataSet ds = new DataSet();
		DataTable countries = ds.Tables.Add("Countries");
		countries.Columns.Add("Id", typeof(int));
		countries.Columns.Add("Name", typeof(string));
		countries.Rows.Add(1, "Italy");
		countries.Rows.Add(2, "France");
		DataTable levels = new DataTable("Levels");
		levels.Columns.Add("Id", typeof(string));
		levels.Columns.Add("Label", typeof(string));
		levels.Rows.Add("J", "Junior");
		levels.Rows.Add("S", "Senior");
		DataTable people = ds.Tables.Add("People");
		people.Columns.Add("Id", typeof(int));
		people.Columns.Add("Name", typeof(string));
		people.Columns.Add("Country", typeof(int));
		people.Columns.Add("Level", typeof(string));
		people.Columns.Add("Secret", typeof(string));
		string[] names = { "Anna", "Bruno", "Carla", "Dario", "Elena", "Fabio", "Gina" };
		for (int i = 0; i < names.Length; i++) people.Rows.Add(i + 1, names[i], i % 2 + 1, i % 2 == 0 ? "S" : "J", "hidden");
		people.Rows[6]["Level"] = DBNull.Value;
		ds.Relations.Add(new DataRelation("PeopleCountry", people.Columns["Country"], countries.Columns["Id"], false));
		if (Request["sort"] != null) ds.DefaultViewManager.DataViewSettings["People"].Sort = Request["sort"];
		if (!IsPostBack)
		{
			Grid.WebGridColumnsAlias = Table("Id", "Number", "Name", "Full name", "Country", "Country", "Level", "Level", "Secret", "Secret");
			Grid.WebGridDisabledViewColumns = Table("Secret", true);
			Grid.WebGridDisabledSortColumns = Table("Country", true, "Level", true);
			WebGridColumnDatasource level = new WebGridColumnDatasource();
			level.DataSource = levels;
			level.DataTextField = "Label";
			level.DataValueField = "Id";
			if (Request["text"] != null) level.DataTextField = Request["text"];
			Grid.WebGridColumnsDatasources = Table("Level", level);
			if (Request["edit"] != null)
			{
				Grid.WebGridDisabledEditColumns = new Hashtable();
				foreach (string column in Request["edit"].Split(',')) Grid.WebGridDisabledEditColumns[column] = true;
			}
			Grid.WebGridInfo = "People of the test";
			Grid.AllowEditing = true;
			Grid.AllowDeleting = true;
			Grid.AllowInserting = true;
			Grid.AllowFiltering = true;
		}
		Grid.DataSource = ds;
		Grid.DataBind();
	}

	Hashtable Table(params object[] keyValues)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i < keyValues.Length; i += 2) table[keyValues[i]] = keyValues[i + 1];
		return table;
	}

	void Write(string line, Hashtable values)
	{
		ArrayList keys = new ArrayList(values == null ? new ArrayList() : values.Keys);
		keys.Sort();
		foreach (string key in keys) line += " " + key + "=" + (values[key] == null ? "null" : values[key]);
		Response.Write("EVENT " + line + "\n");
	}

	void Grid_Before(object sender, EventArgs e)
	{
		if (Request["deny"] == null) return;
		if (e is WebGrid.WebGridBeforeUpdateEventArgs) ((WebGrid.WebGridBeforeUpdateEventArgs) e).Error = 1;
		if (e is WebGrid.WebGridBeforeDeleteEventArgs) ((WebGrid.WebGridBeforeDeleteEventArgs) e).Error = 1;
		if (e is WebGrid.WebGridBeforeCancelEventArgs) ((WebGrid.WebGridBeforeCancelEventArgs) e).Error = 1;
	}

	void Grid_UpdateCommand(object sender, DataGridCommandEventArgs e)
	{
		Write("UpdateCommand " + Grid.WebGridWorkingMode, ((WebGrid.WebGridCommandEventArgs) e).WebGridColumnsValuesAtEditOrInsert);
	}

	void Grid_DeleteCommand(object sender, DataGridCommandEventArgs e)
	{
		Write("DeleteCommand " + Grid.DataKeys[e.Item.ItemIndex], null);
	}

	void Grid_CancelCommand(object sender, DataGridCommandEventArgs e)
	{
		Write("CancelCommand", null);
	}

	void Grid_SortCommand(object sender, DataGridSortCommandEventArgs e)
	{
		Write("SortCommand " + e.SortExpression, null);
	}

	void Grid_Filter(object sender, WebGrid.WebGridFilterEventArgs e)
	{
		Write("Filter " + e.CommandName + " " + e.CommandArgument, Grid.WebGridFilter);
	}

	void Grid_PageIndexChanged(object sender, DataGridPageChangedEventArgs e)
	{
		Write("PageIndexChanged " + e.NewPageIndex, null);
		Grid.CurrentPageIndex = e.NewPageIndex;
		Grid.DataBind();
	}
</script>
<html>
<body>
	<form id="Form" runat="server">
		<gridx:WebGrid id="Grid" runat="server" DataMember="People" DataKeyField="Id" AllowSorting="true"
			OnBeforeUpdate="Grid_Before" OnBeforeDelete="Grid_Before" OnBeforeCancel="Grid_Before"
			OnUpdateCommand="Grid_UpdateCommand" OnDeleteCommand="Grid_DeleteCommand" OnCancelCommand="Grid_CancelCommand"
			OnSortCommand="Grid_SortCommand" OnFilter="Grid_Filter" OnPageIndexChanged="Grid_PageIndexChanged" />
	</form>
</body>
</html>
