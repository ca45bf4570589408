<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="GridX.Web" %>
<%@ Register TagPrefix="gridx" Namespace="GridX.Web" Assembly="GridX" %>
<script runat="server">
	// The example's data: a People table and the Countries its Country column points at, kept in Session.
	DataSet People
	{
		get
		{
			DataSet ds = (DataSet) Session["People"];
			if (ds == null)
			{
				ds = new DataSet("Example");
				DataTable countries = ds.Tables.Add("Countries");
				countries.Columns.Add("Id", typeof(int));
				countries.Columns.Add("Name", typeof(string));
				countries.Rows.Add(1, "Italy");
				countries.Rows.Add(2, "France");
				countries.Rows.Add(3, "Spain");
				DataTable people = ds.Tables.Add("People");
				people.Columns.Add("Id", typeof(int));
				people.Columns["Id"].AutoIncrement = true;
				people.Columns["Id"].AutoIncrementSeed = 1;
				people.Columns.Add("Name", typeof(string));
				people.Columns.Add("Active", typeof(bool));
				people.Columns.Add("Country", typeof(int));
				people.Columns.Add("Notes", typeof(string));
				people.PrimaryKey = new DataColumn[] { people.Columns["Id"] };
				string[] names = { "Anna", "Bruno", "Carla", "Dario", "Elena", "Fabio", "Gina" };
				for (int i = 0; i < names.Length; i++)
				{
					people.Rows.Add(null, names[i], i % 2 == 0, i % 3 + 1, "Notes of " + names[i]);
				}
				ds.Relations.Add(new DataRelation("PeopleCountry", people.Columns["Country"], countries.Columns["Id"], false));
				Session["People"] = ds;
			}
			return ds;
		}
	}

	void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
		{
			Hashtable alias = new Hashtable();
			alias["Id"] = "Number";
			alias["Name"] = "Name";
			alias["Active"] = "Active";
			alias["Country"] = "Country";
			alias["Notes"] = "Notes";
			Grid.WebGridColumnsAlias = alias;
			WebGridColumnDatasource active = new WebGridColumnDatasource();
			active.WebGridColumnControlTypeAtEdit = WebGridColumnControlType.CheckBox;
			WebGridColumnDatasource notes = new WebGridColumnDatasource();
			notes.WebGridColumnControlTypeAtEdit = WebGridColumnControlType.TextArea;
			Hashtable datasources = new Hashtable();
			datasources["Active"] = active;
			datasources["Notes"] = notes;
			Grid.WebGridColumnsDatasources = datasources;
			Grid.WebGridInfo = "GridX example: people and their countries";
			Grid.HoverBackColor = "LightYellow";
			Grid.AllowEditing = true;
			Grid.AllowDeleting = true;
			Grid.AllowInserting = true;
			Grid.AllowFiltering = true;
			Grid.AllowSorting = true;
		}
		Grid.DataSource = People;
		Grid.DataBind();
	}

	void Grid_UpdateCommand(object sender, DataGridCommandEventArgs e)
	{
		Hashtable values = ((WebGrid.WebGridCommandEventArgs) e).WebGridColumnsValuesAtEditOrInsert;
		DataTable people = People.Tables["People"];
		DataRow row = Grid.WebGridWorkingMode == WebGridWorkingMode.Insert ? people.NewRow() : people.Rows.Find(Grid.DataKeys[e.Item.ItemIndex]);
		foreach (DataColumn column in people.Columns)
		{
			if (values[column.ColumnName] != null && Convert.ToString(values[column.ColumnName]) != string.Empty)
			{
				row[column] = values[column.ColumnName];
			}
		}
		if (row.RowState == DataRowState.Detached)
		{
			people.Rows.Add(row);
		}
	}

	void Grid_DeleteCommand(object sender, DataGridCommandEventArgs e)
	{
		DataTable people = People.Tables["People"];
		people.Rows.Remove(people.Rows.Find(Grid.DataKeys[e.Item.ItemIndex]));
	}

	void Grid_SortCommand(object sender, DataGridSortCommandEventArgs e)
	{
		People.DefaultViewManager.DataViewSettings["People"].Sort = e.SortExpression;
		Grid.DataBind();
	}

	void Grid_Filter(object sender, WebGrid.WebGridFilterEventArgs e)
	{
		string filter = string.Empty;
		foreach (DictionaryEntry entry in Grid.WebGridFilter)
		{
			if (filter != string.Empty) filter += " AND ";
			filter += "Convert([" + entry.Key + "], 'System.String') LIKE '%" + Convert.ToString(entry.Value).Replace("'", "''") + "%'";
		}
		People.DefaultViewManager.DataViewSettings["People"].RowFilter = filter;
		Grid.CurrentPageIndex = 0;
		Grid.DataBind();
	}

	void Grid_PageIndexChanged(object sender, DataGridPageChangedEventArgs e)
	{
		Grid.CurrentPageIndex = e.NewPageIndex;
		Grid.DataBind();
	}
</script>
<html>
<head>
	<title>GridX WebGrid example</title>
</head>
<body>
	<form id="Form" runat="server">
		<gridx:WebGrid id="Grid" runat="server" DataMember="People" DataKeyField="Id" AllowSorting="true"
			OnUpdateCommand="Grid_UpdateCommand" OnDeleteCommand="Grid_DeleteCommand" OnSortCommand="Grid_SortCommand"
			OnFilter="Grid_Filter" OnPageIndexChanged="Grid_PageIndexChanged" />
	</form>
</body>
</html>
