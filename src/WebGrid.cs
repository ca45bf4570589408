/*
 * Extends the ASP.NET DataGrid so that it builds its own columns from the DataView that the paged
 * source wraps, and switches between view, update and insert modes. Its settings live in ViewState
 * under keys ending in "_" plus the control ID, so they survive postbacks. In view mode,
 * CreateColumnSet emits optional edit and delete command columns and then one column per table
 * column, shaped by the alias, style, datasource, hidden and unsortable tables. In update and
 * insert mode it emits a single edit column. The cancel, delete and update overrides first raise a
 * Before event whose Error field can veto the action; these overrides and the edit and insert
 * handlers then reset EditItemIndex and mode and rebind. OnItemCreated hides the rows not being
 * edited and rebuilds the pager with first and last links, a page list, a page-size list and an
 * insert link.
 */
using System;
using System.Collections.Specialized;
using System.Collections;
using System.Web.UI.WebControls;
using GridX.Web.Columns;
using System.ComponentModel;
using System.Web.UI;
using System.Drawing;
using System.Security.Permissions;
using System.Web.Security;
using System.Data;



namespace GridX.Web
{
    /// <summary>
    /// Every ViewState key combines a property name with the current ID, so changing ID after
    /// values are stored makes the earlier values unreachable under the new keys.
    /// </summary>
    [System.Web.UI.ToolboxData("<{0}:WebGrid runat=server></{0}:WebGrid>"), Description("WebGrid Control. An improved datagrid control."), Designer("System.Web.UI.Design.WebControls.DataGridDesigner, System.Design, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.ComponentModel.Design.IDesigner))]
    public class WebGrid : System.Web.UI.WebControls.DataGrid, IPostBackDataHandler
    {
        
        /// <summary>
        /// Only the getter is overridden, so assignments such as the one in the constructor still
        /// reach the DataGrid setter.
        /// </summary>
        public override bool AllowCustomPaging
        {
            get { return base.AllowCustomPaging; }
        }
        public bool AllowDeleting
        {
            // A missing key reads as false. A stored value goes through Convert.ToBoolean, so it
            // must be a boolean or a string that parses as one.
            get { return ViewState["AllowDeleting_" + ID] != null && Convert.ToBoolean(ViewState["AllowDeleting_" + ID]); }
            set { ViewState["AllowDeleting_" + ID] = value; }
        }
        public bool AllowEditing
        {
            get { return ViewState["AllowEditing_" + ID] != null && Convert.ToBoolean(ViewState["AllowEditing_" + ID]); }
            set { ViewState["AllowEditing_" + ID] = value; }
        }
        public bool AllowFiltering
        {
            get { return ViewState["AllowFiltering_" + ID] != null && Convert.ToBoolean(ViewState["AllowFiltering_" + ID]); }
            set { ViewState["AllowFiltering_" + ID] = value; }
        }
        public bool AllowInserting
        {
            get { return ViewState["AllowInserting_" + ID] != null && Convert.ToBoolean(ViewState["AllowInserting_" + ID]); }
            set { ViewState["AllowInserting_" + ID] = value; }
        }
        public override bool AutoGenerateColumns
        {
            get { return base.AutoGenerateColumns; }
        }
        public override bool AllowPaging
        {
            get { return base.AllowPaging; }
        }
        /// <summary>
        /// Hides the base property and narrows it to DataSet. The getter casts, so it throws if the
        /// base DataSource was given some other object through a DataGrid reference.
        /// CreateColumnSet casts the paged source to DataView, so the bound data must page as a
        /// DataView.
        /// </summary>
        public new DataSet DataSource
        {
            set { base.DataSource = value; }
            get { return (DataSet)base.DataSource; }
        }
        /// <summary>
        /// Reads as an empty string when unset, because Convert.ToString of null gives "". DataBind
        /// installs the hover scripts only when this is non-empty.
        /// </summary>
        public string HoverBackColor
        {
            get { return Convert.ToString(ViewState["HoverBackColor_" + ID]); }
            set { ViewState["HoverBackColor_" + ID] = value; }
        }
        /// <summary>
        /// Hides the integer base PageSize with an enum. DataBind converts the enum to int and
        /// assigns it to base.PageSize, so each member's numeric value is the row count used. The
        /// first read stores PageSize_5 into ViewState, so later reads find a value.
        /// </summary>
        public new WebGridPageSize PageSize
        {
            set { ViewState["ddlPageSize_" + ID] = value; }
            get
            {
                // Writing the default here means the value is persisted with the rest of ViewState
                // even if the page never sets it.
                if (ViewState["ddlPageSize_" + ID] == null)
                {
                    ViewState["ddlPageSize_" + ID] = WebGridPageSize.PageSize_5;
                }
                return (WebGridPageSize)ViewState["ddlPageSize_" + ID];
            }
        }
        public override DataGridPagerStyle PagerStyle
        {
            get { return base.PagerStyle; }
        }
        public override bool ShowHeader
        {
            get { return base.ShowHeader; }
        }
        public override bool ShowFooter
        {
            get { return base.ShowFooter; }
        }
        public string WebGridCancelText
        {
            set { ViewState["WebGridCancelText_" + ID] = value; }
            // An unset value falls back to a fixed one-character default. The same pattern is
            // repeated for the other command and pager texts below.
            get { return Convert.ToString(ViewState["WebGridCancelText_" + ID] == null ? "S" : ViewState["WebGridCancelText_" + ID]); }
        }
        public WebGridFontInfo WebGridDeleteFontInfo
        {
            set { ViewState["WebGridDeleteFontInfo_" + ID] = value; }
            // Null until assigned. Every caller tests for null and otherwise applies a built-in
            // font name, size and colour.
            get { return (WebGridFontInfo)ViewState["WebGridDeleteFontInfo_" + ID]; }
        }
        public WebGridColumnControlStyle WebGridDeleteHeaderStyle
        {
            set { ViewState["WebGridDeleteHeaderStyle_" + ID] = value; }
            // Handed unchanged to the edit or delete column as its header style in view mode. Null
            // is passed through as is.
            get { return (WebGridColumnControlStyle)ViewState["WebGridDeleteHeaderStyle_" + ID]; }
        }
        public string WebGridDeleteText
        {
            set { ViewState["WebGridDeleteText_" + ID] = value; }
            get { return Convert.ToString(ViewState["WebGridDeleteText_" + ID] == null ? "r" : ViewState["WebGridDeleteText_" + ID]); }
        }
        public WebGridFontInfo WebGridEditFontInfo
        {
            set { ViewState["WebGridEditFontInfo_" + ID] = value; }
            get { return (WebGridFontInfo)ViewState["WebGridEditFontInfo_" + ID]; }
        }
        public WebGridColumnControlStyle WebGridEditHeaderStyle
        {
            set { ViewState["WebGridEditHeaderStyle_" + ID] = value; }
            get { return (WebGridColumnControlStyle)ViewState["WebGridEditHeaderStyle_" + ID]; }
        }
        public string WebGridEditText
        {
            set { ViewState["WebGridEditText_" + ID] = value; }
            get { return Convert.ToString(ViewState["WebGridEditText_" + ID] == null ? "!" : ViewState["WebGridEditText_" + ID]); }
        }
        public Hashtable WebGridFilter
        {
            set { ViewState["WebGridFilter_" + ID] = value; }
            // CreateColumnSet hands the same Hashtable instance to every data column, so a change
            // made through one column is seen by all of them.
            get { return (Hashtable)ViewState["WebGridFilter_" + ID]; }
        }
        public string WebGridInfo
        {
            set { ViewState["WebGridInfo_" + ID] = value; }
            // When non-empty, OnItemCreated writes this text into the first footer cell, replacing
            // whatever that cell held.
            get { return Convert.ToString(ViewState["WebGridInfo_" + ID]); }
        }
        public WebGridFontInfo WebGridInsertFontInfo
        {
            set { ViewState["WebGridInsertFontInfo_" + ID] = value; }
            get { return (WebGridFontInfo)ViewState["WebGridInsertFontInfo_" + ID]; }
        }
        public string WebGridInsertText
        {
            set { ViewState["WebGridInsertText_" + ID] = value; }
            get { return Convert.ToString(ViewState["WebGridInsertText_" + ID] == null ? "1" : ViewState["WebGridInsertText_" + ID]); }
        }
        public WebGridFontInfo WebGridPagerFirstFontInfo
        {
            set { ViewState["WebGridPagerFirstFontInfo_" + ID] = value; }
            get { return (WebGridFontInfo)ViewState["WebGridPagerFirstFontInfo_" + ID]; }
        }
        public string WebGridPagerFirstText
        {
            set { ViewState["WebGridPagerFirstText_" + ID] = value; }
            get { return Convert.ToString(ViewState["WebGridPagerFirstText_" + ID] == null ? "9" : ViewState["WebGridPagerFirstText_" + ID]); }
        }
        public WebGridFontInfo WebGridPagerNextFontInfo
        {
            set { ViewState["WebGridPagerNextFontInfo_" + ID] = value; }
            get { return (WebGridFontInfo)ViewState["WebGridPagerNextFontInfo_" + ID]; }
        }
        public string WebGridPagerNextText
        {
            set { ViewState["WebGridPagerNextText_" + ID] = value; }
            get { return Convert.ToString(ViewState["WebGridPagerNextText_" + ID] == null ? "8" : ViewState["WebGridPagerNextText_" + ID]); }
        }
        public WebGridFontInfo WebGridPagerPreviousFontInfo
        {
            set { ViewState["WebGridPagerPreviousFontInfo_" + ID] = value; }
            get { return (WebGridFontInfo)ViewState["WebGridPagerPreviousFontInfo_" + ID]; }
        }
        public string WebGridPagerPreviousText
        {
            set { ViewState["WebGridPagerPreviousText_" + ID] = value; }
            get { return Convert.ToString(ViewState["WebGridPagerPreviousText_" + ID] == null ? "7" : ViewState["WebGridPagerPreviousText_" + ID]); }
        }
        public WebGridFontInfo WebGridPagerLastFontInfo
        {
            set { ViewState["WebGridPagerLastFontInfo_" + ID] = value; }
            get { return (WebGridFontInfo)ViewState["WebGridPagerLastFontInfo_" + ID]; }
        }
        public string WebGridPagerLastText
        {
            set { ViewState["WebGridPagerLastText_" + ID] = value; }
            get { return Convert.ToString(ViewState["WebGridPagerLastText_" + ID] == null ? ":" : ViewState["WebGridPagerLastText_" + ID]); }
        }
        public WebGridFontInfo WebGridPageSizeFontInfo
        {
            set { ViewState["WebGridPageSizeFontInfo_" + ID] = value; }
            get { return (WebGridFontInfo)ViewState["WebGridPageSizeFontInfo_" + ID]; }
        }
        public string WebGridPageSizeText
        {
            set { ViewState["WebGridPageSizeText_" + ID] = value; }
            get { return Convert.ToString(ViewState["WebGridPageSizeText_" + ID] == null ? "2" : ViewState["WebGridPageSizeText_" + ID]); }
        }
        public string WebGridUpdateText
        {
            set { ViewState["WebGridUpdateText_" + ID] = value; }
            get { return Convert.ToString(ViewState["WebGridUpdateText_" + ID] == null ? "R" : ViewState["WebGridUpdateText_" + ID]); }
        }
        public WebGridWorkingMode WebGridWorkingMode
        {
            set
            {
                ViewState["WebGridWorkingMode_" + ID] = value;
            }
            get
            {
                // An unset mode reads as View. The mode decides which columns CreateColumnSet
                // builds, which rows OnItemCreated shows and whether the pager is visible.
                return (WebGridWorkingMode)(ViewState["WebGridWorkingMode_" + ID] == null ? WebGridWorkingMode.View : ViewState["WebGridWorkingMode_" + ID]);
            }
        }
        [Category("WebGrid"), DefaultValue(null)]
        public Hashtable WebGridColumnsAlias
        {
            set
            {
                ViewState["WebGridColumnsAlias_" + ID] = value;
            }
            get
            {
                return (Hashtable)ViewState["WebGridColumnsAlias_" + ID];
            }
        }
        [Category("WebGrid"), DefaultValue(null)]
        public Hashtable WebGridColumnsDatasources
        {
            set
            {
                ViewState["WebGridColumnsDatasources_" + ID] = value;
            }
            get
            {
                return (Hashtable)ViewState["WebGridColumnsDatasources_" + ID];
            }
        }
        [Category("WebGrid"), DefaultValue(null)]
        private Hashtable WebGridColumnsValuesAtEditOrInsert
        {
            set
            {
                ViewState["WebGridColumnsValuesAtEditOrInsert_" + ID] = value;
            }
            get
            {
                return (Hashtable)ViewState["WebGridColumnsValuesAtEditOrInsert_" + ID];
            }
        }
        [Category("Style"), DefaultValue(null), NotifyParentProperty(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        PersistenceMode(PersistenceMode.InnerProperty)]
        public Hashtable WebGridColumnsStyle
        {
            set
            {
                ViewState["WebGridColumnsStyle_" + ID] = value;
            }
            get
            {
                return (Hashtable)ViewState["WebGridColumnsStyle_" + ID];
            }
        }
        [Category("WebGrid"), DefaultValue(null)]
        public Hashtable WebGridDisabledEditColumns
        {
            set
            {
                ViewState["WebGridDisabledEditColumns_" + ID] = value;
            }
            get
            {
                return (Hashtable)ViewState["WebGridDisabledEditColumns_" + ID];
            }
        }
        [Category("WebGrid"), DefaultValue(null)]
        public Hashtable WebGridDisabledSortColumns
        {
            set
            {
                ViewState["WebGridDisabledSortColumns_" + ID] = value;
            }
            get
            {
                return (Hashtable)ViewState["WebGridDisabledSortColumns_" + ID];
            }
        }
        [Category("WebGrid"), DefaultValue(null)]
        public Hashtable WebGridDisabledViewColumns
        {
            set
            {
                ViewState["WebGridDisabledViewColumns_" + ID] = value;
            }
            get
            {
                return (Hashtable)ViewState["WebGridDisabledViewColumns_" + ID];
            }
        }
        /// <summary>
        /// These defaults reach the DataGrid setters, because the overrides above replace only the
        /// getters. NextPrev pager mode matters because CustomizePagerForView treats controls 0 and
        /// 2 of the pager cell as the previous and next buttons, which is the layout that mode
        /// produces.
        /// </summary>
        public WebGrid() : base()
        {
            AllowCustomPaging = false;
            AutoGenerateColumns = false;
            AllowPaging = true;

            ShowHeader = true;
            ShowFooter = true;

            PagerStyle.Mode = PagerMode.NextPrev;
        }
        #region Events
        #region WebGridBeforeCancel
        /// <summary>
        /// A handler sets Error to any nonzero value to stop the cancel. With no handler attached
        /// it stays 0 and the cancel goes ahead.
        /// </summary>
        public class WebGridBeforeCancelEventArgs : System.EventArgs
        {
            public int Error = 0;

        }
        public delegate void WebGridBeforeCancelEventHandler(object sender, WebGridBeforeCancelEventArgs e);
        public event WebGridBeforeCancelEventHandler BeforeCancel;
        /// <summary>
        /// With no subscribers nothing is called, so Error keeps its default of 0 and the guarded
        /// action runs.
        /// </summary>
        private void OnBeforeCancel(WebGridBeforeCancelEventArgs e)
        {
            if (BeforeCancel != null) BeforeCancel(this, e);
        }
        #endregion
        #region WebGridBeforeDelete
        /// <summary>
        /// Nonzero Error vetoes the delete in OnDeleteCommand.
        /// </summary>
        public class WebGridBeforeDeleteEventArgs : System.EventArgs
        {
            public int Error = 0;
        }
        public delegate void WebGridBeforeDeleteEventHandler(object sender, WebGridBeforeDeleteEventArgs e);
        public event WebGridBeforeDeleteEventHandler BeforeDelete;
        private void OnBeforeDelete(WebGridBeforeDeleteEventArgs e)
        {
            if (BeforeDelete != null) BeforeDelete(this, e);
        }
        #endregion
        #region WebGridBeforeUpdate
        /// <summary>
        /// Nonzero Error vetoes the update, including the collection of edited values, in
        /// OnUpdateCommand.
        /// </summary>
        public class WebGridBeforeUpdateEventArgs : System.EventArgs
        {
            public int Error = 0;
        }
        public delegate void WebGridBeforeUpdateEventHandler(object sender, WebGridBeforeUpdateEventArgs e);
        public event WebGridBeforeUpdateEventHandler BeforeUpdate;
        private void OnBeforeUpdate(WebGridBeforeUpdateEventArgs e)
        {
            if (BeforeUpdate != null) BeforeUpdate(this, e);
        }
        #endregion
        #region WebGridFilter
        /// <summary>
        /// Carries the command name, argument and source of the item command that triggered the
        /// filter, copied from DataGridCommandEventArgs.
        /// </summary>
        public class WebGridFilterEventArgs : System.EventArgs
        {
            public object CommandArgument;
            public string CommandName;
            public object CommandSource;
        }
        public delegate void WebGridFilterEventHandler(object sender, WebGridFilterEventArgs e);
        public event WebGridFilterEventHandler Filter;
        private void OnFilter(WebGridFilterEventArgs e)
        {
            if (Filter != null) Filter(this, e);
        }
        #endregion
        #endregion

        /// <summary>
        /// Copies field by field into an existing FontInfo, because a control's or style's Font
        /// property has no setter and can only be changed in place.
        /// </summary>
        public void SetFontInfo(WebGridFontInfo source, FontInfo dest)
        {
            dest.Name = source.Name;
            dest.Bold = source.Bold;
            dest.Italic = source.Italic;
            dest.Names = source.Names;
            dest.Overline = source.Overline;
            dest.Size = source.Size;
            dest.Strikeout = source.Strikeout;
            dest.Underline = source.Underline;
        }

        protected override ArrayList CreateColumnSet(PagedDataSource source, bool useDataSource)
        {
            return WebGridCreateColumnSet(source, useDataSource);
        }
        /// <summary>
        /// Returns an empty list when there is no source or useDataSource is false, so in that case
        /// the grid has no columns at all.
        /// </summary>
        private ArrayList WebGridCreateColumnSet(PagedDataSource source, bool useDataSource)
        {
            ArrayList al = new ArrayList();

            if (source != null && useDataSource)
            {
                if (WebGridColumnsValuesAtEditOrInsert == null)
                {
                    // Seeds one key per table column, each with an empty string. The count guard
                    // stops adding once every column name has a key.
                    WebGridColumnsValuesAtEditOrInsert = new Hashtable();

                    for (int i = 0; i < ((DataView)source.DataSource).Table.Columns.Count; i++)
                    {
                        if (WebGridColumnsValuesAtEditOrInsert.Count != ((DataView)source.DataSource).Table.Columns.Count)
                            WebGridColumnsValuesAtEditOrInsert.Add(((DataView)source.DataSource).Table.Columns[i].ColumnName, string.Empty);
                    }
                }
                // Only one branch runs per bind. View builds command and data columns, while
                // Update and Insert build just one edit column.
                switch (this.WebGridWorkingMode)
                {
                    case WebGridWorkingMode.View:
                        // In view mode the edit column shows a per-row edit command. It gets only
                        // texts, style and mode, not the data.
                        if (AllowEditing)
                        {
                            //add WebGridEditColumn
                            WebGridEditColumn wgec = new WebGridEditColumn();
                            wgec.WebGridColumnHeaderStyle = WebGridEditHeaderStyle;
                            wgec.WebGridWorkingMode = this.WebGridWorkingMode;
                            wgec.EditText = WebGridEditText;
                            wgec.UpdateText = WebGridUpdateText;
                            wgec.CancelText = WebGridCancelText;
                            if (WebGridEditFontInfo != null)
                            {
                                SetFontInfo(WebGridEditFontInfo, wgec.ItemStyle.Font);
                            }
                            else
                            {
                                wgec.ItemStyle.Font.Name = "Wingdings 2";
                                wgec.ItemStyle.Font.Bold = true;
                                wgec.ItemStyle.Font.Size = FontUnit.Medium;
                            }
                            // Counts every table column plus this edit column plus the delete
                            // column when present. For example, a 4-column table with deleting on
                            // gives 4 + 1 + 1 = 6. Columns hidden by WebGridDisabledViewColumns
                            // are still counted.
                            wgec.TotalColumns = ((DataView)source.DataSource).Table.Columns.Count + 1 + (AllowDeleting ? 1 : 0);

                            al.Add(wgec);
                        }

                        if (AllowDeleting)
                        {
                            WebGridDeleteColumn wgdc = new WebGridDeleteColumn();
                            wgdc.Text = WebGridDeleteText;
                            wgdc.WebGridColumnHeaderStyle = WebGridDeleteHeaderStyle;
                            if (WebGridDeleteFontInfo != null)
                            {
                                SetFontInfo(WebGridDeleteFontInfo, wgdc.ItemStyle.Font);
                            }
                            else
                            {
                                wgdc.ItemStyle.Font.Name = "Webdings";
                                wgdc.ItemStyle.Font.Bold = true;
                                wgdc.ItemStyle.Font.Size = FontUnit.Medium;
                            }
                            // Same total as the edit column, computed from the delete column's
                            // side. With 4 table columns and editing on, 4 + 1 + 1 = 6.
                            wgdc.TotalColumns = ((DataView)source.DataSource).Table.Columns.Count + (AllowEditing ? 1 : 0) + 1;

                            al.Add(wgdc);
                        }

                        for (int i = 0; i < ((DataView)source.DataSource).Table.Columns.Count; i++)
                        {
                            // Defaults to shown, so a grid without a hidden-columns table shows
                            // every table column.
                            bool bAddColumn = true;

                            if (WebGridDisabledViewColumns != null)
                            {
                                // An indexer miss yields null, which converts to false. A string
                                // value that is not a boolean literal makes Convert.ToBoolean
                                // throw FormatException.
                                if (Convert.ToBoolean(WebGridDisabledViewColumns[((DataView)source.DataSource).Table.Columns[i].ColumnName]))
                                {
                                    bAddColumn = false;
                                }
                                else
                                {
                                    bAddColumn = true;
                                }
                            }
                            if (bAddColumn)
                            {
                                // Each data column carries the grid-wide filter switch and the
                                // shared filter table.
                                WebGridColumn wgc = new WebGridColumn();
                                wgc.AllowFiltering = AllowFiltering;
                                wgc.WebGridFilter = this.WebGridFilter;

                                if (WebGridColumnsDatasources != null)
                                {
                                    // Only assigned when an entry exists, so the column keeps its
                                    // own default datasource otherwise.
                                    if (WebGridColumnsDatasources[((DataView)source.DataSource).Table.Columns[i].ColumnName] != null)
                                    {
                                        wgc.WebGridColumnDatasource = (WebGridColumnDatasource)WebGridColumnsDatasources[((DataView)source.DataSource).Table.Columns[i].ColumnName];
                                    }
                                }
                                if (WebGridColumnsStyle != null)
                                {
                                    if (WebGridColumnsStyle[((DataView)source.DataSource).Table.Columns[i].ColumnName] != null)
                                    {
                                        wgc.WebGridColumnControlStyle = ((WebGridColumnStyle)WebGridColumnsStyle[((DataView)source.DataSource).Table.Columns[i].ColumnName]).WebGridColumnViewStyle;
                                    }
                                }

                                // Same total as the command columns. For example, 4 table columns
                                // with editing on and deleting off gives 4 + 1 + 0 = 5.
                                wgc.TotalColumns = ((DataView)source.DataSource).Table.Columns.Count + (AllowEditing ? 1 : 0) + (AllowDeleting ? 1 : 0);

                                // Binding is by the real column name, even when an alias changes
                                // the header text.
                                wgc.DataField = ((DataView)source.DataSource).Table.Columns[i].ColumnName;

                                if (WebGridColumnsAlias != null)
                                {
                                    if (WebGridColumnsAlias[((DataView)source.DataSource).Table.Columns[i].ColumnName] != null)
                                        wgc.HeaderText = Convert.ToString(WebGridColumnsAlias[((DataView)source.DataSource).Table.Columns[i].ColumnName]);
                                    else
                                        wgc.HeaderText = ((DataView)source.DataSource).Table.Columns[i].ColumnName;
                                }
                                else
                                    wgc.HeaderText = ((DataView)source.DataSource).Table.Columns[i].ColumnName;

                                // A column becomes sortable only when SortExpression is set, so
                                // with AllowSorting off every header stays plain text.
                                if (base.AllowSorting)
                                {
                                    bool bAddSortColumn = true;

                                    if (WebGridDisabledSortColumns != null)
                                    {
                                        if (Convert.ToBoolean(WebGridDisabledSortColumns[((DataView)source.DataSource).Table.Columns[i].ColumnName]))
                                        {
                                            bAddSortColumn = false;
                                        }
                                        else
                                        {
                                            bAddSortColumn = true;
                                        }
                                    }
                                    if (bAddSortColumn)
                                    {
                                        wgc.SortExpression = ((DataView)source.DataSource).Table.Columns[i].ColumnName;
                                    }
                                }


                                al.Add(wgc);
                            }
                        }
                        break;
                    // Update mode emits only the edit column. It receives the view, the page
                    // index, page size and EditItemIndex, along with the alias, datasource, style
                    // and disabled-edit tables. If AllowEditing is off, the list stays empty and
                    // the grid has no columns.
                    case WebGridWorkingMode.Update:
                        if (AllowEditing)
                        {
                            WebGridEditColumn wgec = new WebGridEditColumn();
                            wgec.CurrentPageIndex = source.CurrentPageIndex;
                            wgec.DataView = (DataView)source.DataSource;
                            wgec.EditItemIndex = base.EditItemIndex;
                            wgec.PageSize = source.PageSize;
                            wgec.WebGridColumnsAlias = WebGridColumnsAlias;
                            wgec.WebGridColumnsDatasources = WebGridColumnsDatasources;
                            wgec.WebGridColumnsStyle = WebGridColumnsStyle;
                            wgec.WebGridDisabledEditColumns = WebGridDisabledEditColumns;
                            wgec.WebGridWorkingMode = this.WebGridWorkingMode;
                            wgec.EditText = WebGridEditText;
                            wgec.UpdateText = WebGridUpdateText;
                            wgec.CancelText = WebGridCancelText;
                            if (WebGridEditFontInfo != null)
                            {
                                SetFontInfo(WebGridEditFontInfo, wgec.ItemStyle.Font);
                            }
                            else
                            {
                                wgec.ItemStyle.Font.Name = "Wingdings 2";
                                wgec.ItemStyle.Font.Bold = true;
                                wgec.ItemStyle.Font.Size = FontUnit.Medium;
                            }

                            al.Add(wgec);
                        }
                        break;
                    // Insert mode sends the same tables as Update mode but no page index or page
                    // size. lnkInsert_Click and OnInit set EditItemIndex to 0 before binding in
                    // this mode. Without AllowInserting, no column is added.
                    case WebGridWorkingMode.Insert:
                        if (AllowInserting)
                        {
                            //add WebGridEditColumn
                            WebGridEditColumn wgec = new WebGridEditColumn();
                            wgec.DataView = (DataView)source.DataSource;
                            wgec.EditItemIndex = base.EditItemIndex;
                            wgec.WebGridColumnsAlias = WebGridColumnsAlias;
                            wgec.WebGridColumnsDatasources = WebGridColumnsDatasources;
                            wgec.WebGridColumnsStyle = WebGridColumnsStyle;
                            wgec.WebGridDisabledEditColumns = WebGridDisabledEditColumns;
                            wgec.WebGridWorkingMode = this.WebGridWorkingMode;
                            wgec.EditText = WebGridEditText;
                            wgec.UpdateText = WebGridUpdateText;
                            wgec.CancelText = WebGridCancelText;
                            if (WebGridEditFontInfo != null)
                            {
                                SetFontInfo(WebGridEditFontInfo, wgec.ItemStyle.Font);
                            }
                            else
                            {
                                wgec.ItemStyle.Font.Name = "Wingdings 2";
                                wgec.ItemStyle.Font.Bold = true;
                                wgec.ItemStyle.Font.Size = FontUnit.Medium;
                            }

                            al.Add(wgec);
                        }
                        break;
                }
            }

            return al;
        }

        /// <summary>
        /// Page size and pager visibility must be set before base.DataBind, which pages the data
        /// and creates the pager with them. The hover scripts come after, because Items exists only
        /// once binding is done.
        /// </summary>
        public override void DataBind()
        {
            

            base.PageSize = Convert.ToInt32(PageSize);
            // The pager is shown only in view mode. OnItemCreated also hides the pager items in
            // the other modes.
            base.PagerStyle.Visible = this.WebGridWorkingMode == WebGridWorkingMode.View;

            base.DataBind();

            switch (this.WebGridWorkingMode)
            {
                case WebGridWorkingMode.View:
                    for (int i = 0; i < base.Items.Count; i++)
                    {
                        if (HoverBackColor != string.Empty)
                        {
                            // The colour text is inserted verbatim into the inline script. This
                            // check passes whenever ColorTranslator gives non-empty text for it.
                            if (System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromName(HoverBackColor)) != string.Empty)
                            {
                                base.Items[i].Attributes["onmouseover"] = "this.style.backgroundColor = '" + HoverBackColor + "';";
                                // Even positions use ItemStyle and odd positions use
                                // AlternatingItemStyle, matching DataGrid's alternation.
                                // IEEERemainder rounds to the nearest quotient, so i = 3 gives -1,
                                // which is nonzero and picks the alternating colour. An empty
                                // style colour restores '' and clears the inline background.
                                if (Math.IEEERemainder(i, 2) == 0)
                                    base.Items[i].Attributes["onmouseout"] = "this.style.backgroundColor = '" + (base.ItemStyle.BackColor == Color.Empty ? string.Empty : System.Drawing.ColorTranslator.ToHtml(base.ItemStyle.BackColor)) + "';";
                                else
                                    base.Items[i].Attributes["onmouseout"] = "this.style.backgroundColor = '" + (base.AlternatingItemStyle.BackColor == Color.Empty ? string.Empty : System.Drawing.ColorTranslator.ToHtml(base.AlternatingItemStyle.BackColor)) + "';";
                            }
                        }
                    }
                    break;
                case WebGridWorkingMode.Update:
                    break;
                case WebGridWorkingMode.Insert:
                    break;
            }
        }
        /// <summary>
        /// base.OnCancelCommand raises the page's CancelCommand first. The grid then leaves edit
        /// mode and rebinds itself from the current DataSource.
        /// </summary>
        protected override void OnCancelCommand(DataGridCommandEventArgs e)
        {
            WebGridBeforeCancelEventArgs wgbce = new WebGridBeforeCancelEventArgs();

            OnBeforeCancel(wgbce);

            if (wgbce.Error == 0)
            {
                base.OnCancelCommand(e);
                base.EditItemIndex = -1;
                this.WebGridWorkingMode = WebGridWorkingMode.View;
                this.DataBind();
            }
        }
        /// <summary>
        /// Page handlers perform the actual delete through DeleteCommand, raised by the base call.
        /// Mode and EditItemIndex are left unchanged, and the grid rebinds afterwards.
        /// </summary>
        protected override void OnDeleteCommand(DataGridCommandEventArgs e)
        {

            WebGridBeforeDeleteEventArgs wgbde = new WebGridBeforeDeleteEventArgs();

            OnBeforeDelete(wgbde);

            if (wgbde.Error == 0)
            {
                base.OnDeleteCommand(e);
                this.DataBind();
            }
        }
        /// <summary>
        /// Has no veto event. After the page's EditCommand handlers run, the clicked row becomes
        /// the edit row and, in Update mode, OnItemCreated hides every other row.
        /// </summary>
        protected override void OnEditCommand(DataGridCommandEventArgs e)
        {
            base.OnEditCommand(e);

            base.EditItemIndex = e.Item.ItemIndex;

            this.WebGridWorkingMode = WebGridWorkingMode.Update;

            this.DataBind();
        }
        /// <summary>
        /// Runs for every item as rows are created, so visibility decided here applies to header,
        /// body and pager alike.
        /// </summary>
        protected override void OnItemCreated(DataGridItemEventArgs e)
        {
            base.OnItemCreated(e);

            switch (e.Item.ItemType)
            {
                case ListItemType.Pager:
                    switch (this.WebGridWorkingMode)
                    {
                        case WebGridWorkingMode.View:
                            e.Item.Visible = true;
                            break;
                        case WebGridWorkingMode.Update:
                            e.Item.Visible = false;
                            break;
                        case WebGridWorkingMode.Insert:
                            e.Item.Visible = false;
                            break;
                    }
                    // Only the visible pager, which means view mode, is rebuilt. The page-size
                    // list is always requested here.
                    if (e.Item.Visible == true)
                        CustomizePagerForView(e, true);
                    break;
                case ListItemType.Footer:
                    // Only the first footer cell changes. The other cells keep whatever the
                    // columns put there.
                    if (WebGridInfo != string.Empty)
                    {
                        e.Item.Cells[0].Text = WebGridInfo;
                    }
                    break;
                default:
                    switch (this.WebGridWorkingMode)
                    {
                        case WebGridWorkingMode.View:
                            e.Item.Visible = true;
                            break;
                        case WebGridWorkingMode.Update:
                            // The header has ItemIndex -1, so while a row is being edited or
                            // inserted the header is hidden as well. Only the row at EditItemIndex
                            // stays visible.
                            if (e.Item.ItemIndex != EditItemIndex)
                                e.Item.Visible = false;
                            break;
                        case WebGridWorkingMode.Insert:
                            if (e.Item.ItemIndex != EditItemIndex)
                                e.Item.Visible = false;
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Starts from the NextPrev pager controls [prev, space, next]. Inserting the page list at
        /// 2, first at 0, a space at 1, then appending a space and last gives [first, space, prev,
        /// space, list, next, space, last]. These are moved into the left cell of a full-width
        /// table, and the page-size list goes into an optional right cell.
        /// </summary>
        private void CustomizePagerForView(DataGridItemEventArgs e, bool viewPageSize)
        {
            try
            {

                DataGridItem dgi = e.Item;
                // Copies the cell's column span into an explicit colspan attribute, next to a left
                // alignment.
                dgi.Cells[0].Attributes.Add("colspan", Convert.ToString(dgi.Cells[0].ColumnSpan));
                dgi.Cells[0].Attributes.Add("align", "left");

                ControlCollection cc = dgi.Cells[0].Controls;

                // The pager renders a disabled previous or next button as a Label and an enabled
                // one as a LinkButton, so both cases are styled and given their text.
                if (cc[0] is Label)
                {
                    if (WebGridPagerPreviousFontInfo != null)
                    {
                        SetFontInfo(WebGridPagerPreviousFontInfo, ((Label)cc[0]).Font);
                    }
                    else
                    {
                        ((Label)cc[0]).Font.Name = "webdings";
                        ((Label)cc[0]).Font.Size = FontUnit.Medium;
                        ((Label)cc[0]).ForeColor = this.ForeColor;
                    }
                    ((Label)cc[0]).Text = WebGridPagerPreviousText;
                }
                else
                {
                    if (WebGridPagerPreviousFontInfo != null)
                    {
                        SetFontInfo(WebGridPagerPreviousFontInfo, ((LinkButton)cc[0]).Font);
                    }
                    else
                    {
                        ((LinkButton)cc[0]).Font.Name = "webdings";
                        ((LinkButton)cc[0]).Font.Size = FontUnit.Medium;
                        ((LinkButton)cc[0]).ForeColor = this.ForeColor;
                    }
                    ((LinkButton)cc[0]).Text = WebGridPagerPreviousText;
                }

                if (cc[2] is Label)
                {
                    if (WebGridPagerNextFontInfo != null)
                    {
                        SetFontInfo(WebGridPagerNextFontInfo, ((Label)cc[2]).Font);
                    }
                    else
                    {
                        ((Label)cc[2]).Font.Name = "webdings";
                        ((Label)cc[2]).Font.Size = FontUnit.Medium;
                        ((Label)cc[2]).ForeColor = this.ForeColor;
                    }
                    ((Label)cc[2]).Text = WebGridPagerNextText;
                }
                else
                {
                    if (WebGridPagerNextFontInfo != null)
                    {
                        SetFontInfo(WebGridPagerNextFontInfo, ((LinkButton)cc[2]).Font);
                    }
                    else
                    {
                        ((LinkButton)cc[2]).Font.Name = "webdings";
                        ((LinkButton)cc[2]).Font.Size = FontUnit.Medium;
                        ((LinkButton)cc[2]).ForeColor = this.ForeColor;
                    }
                    ((LinkButton)cc[2]).Text = WebGridPagerNextText;
                }

                // A Label means the button is disabled. The first-page link follows the previous
                // button and the last-page link follows the next button, so they are active on
                // exactly the same pages.
                bool bPreviousEnabled = cc[0] is LinkButton && ((LinkButton)cc[0]).Enabled;
                bool bNextEnabled = cc[2] is LinkButton && ((LinkButton)cc[2]).Enabled;

                cc.AddAt(2, AddPageList());

                cc.AddAt(0, AddLinkLabelButtonFirstPage(bPreviousEnabled));

                cc.AddAt(1, new LiteralControl("&nbsp;"));

                cc.Add(new LiteralControl("&nbsp;"));
                cc.Add(AddLinkLabelButtonLastPage(bNextEnabled));


                Table t = new Table();
                t.Width = Unit.Percentage(100);

                TableRow tr = new TableRow();

                TableCell tc = new TableCell();
                tc.HorizontalAlign = HorizontalAlign.Left;
                // Adding a control to another collection removes it from its current parent, so cc
                // shrinks on each pass. cc[0] is always the next control to move, and the loop
                // ends when the pager cell is empty.
                while (cc.Count != 0)
                    tc.Controls.Add(cc[0]);

                if (AllowInserting)
                {
                    tc.Controls.Add(new LiteralControl("&nbsp;"));
                    tc.Controls.Add(AddInsert());
                }

                tr.Controls.Add(tc);

                if (viewPageSize)
                {
                    TableCell tc1 = new TableCell();
                    tc1.HorizontalAlign = HorizontalAlign.Right;
                    tc1.Controls.Add(AddPageSize());

                    tr.Controls.Add(tc1);
                }

                t.Controls.Add(tr);

                // After the loop the pager cell holds only this table.
                dgi.Cells[0].Controls.Add(t);
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception carrying the inner message when there is one,
                // otherwise the caught message, with a suffix naming this method.
                throw new Exception((ex.InnerException != null ? ex.InnerException.Message : ex.Message) + " (CustomizePager)");
            }
        }
        /// <summary>
        /// The insert link uses the same null-test pattern for fonts as the pager links. It is only
        /// added when AllowInserting is on.
        /// </summary>
        private System.Web.UI.Control AddInsert()
        {
            LinkButton lnk = new LinkButton();

            if (WebGridInsertFontInfo != null)
            {
                SetFontInfo(WebGridInsertFontInfo, lnk.Font);
            }
            else
            {
                lnk.Font.Name = "webdings";
                lnk.Font.Size = FontUnit.Medium;
                lnk.ForeColor = this.ForeColor;
            }

            lnk.Text = WebGridInsertText;

            lnk.Click += new EventHandler(lnkInsert_Click);

            return lnk;
        }
        /// <summary>
        /// Row 0 of the current page becomes the one kept visible, and the grid switches to Insert
        /// mode before rebinding.
        /// </summary>
        private void lnkInsert_Click(object sender, EventArgs e)
        {
            base.EditItemIndex = 0;
            this.WebGridWorkingMode = WebGridWorkingMode.Insert;
            this.DataBind();
        }

        /// <summary>
        /// Lists each WebGridPageSize member as its integer value, preceded by a label.
        /// </summary>
        private System.Web.UI.Control AddPageSize()
        {
            PlaceHolder phPageSize = new PlaceHolder();

            Label label = new Label();

            if (WebGridPageSizeFontInfo != null)
            {
                SetFontInfo(WebGridPageSizeFontInfo, label.Font);
            }
            else
            {
                label.Font.Name = "webdings";
                label.Font.Size = FontUnit.Medium;
                label.ForeColor = this.ForeColor;
            }

            label.Text = WebGridPageSizeText;

            phPageSize.Controls.Add(label);

            DropDownList ddl = new DropDownList();

            string[] names = Enum.GetNames(typeof(WebGridPageSize));

            for (int i = 0; i < names.Length; i++)
            {
                ddl.Items.Add(Convert.ToString((int)Enum.Parse(typeof(WebGridPageSize), names[i])));
            }

            // base.PageSize was set from the enum in DataBind, so its text matches one of the
            // listed values.
            ddl.SelectedValue = Convert.ToString(base.PageSize);
            ddl.AutoPostBack = true;
            ddl.SelectedIndexChanged += new EventHandler(this.ddlPageSize_SelectedIndexChanged);
            phPageSize.Controls.Add(ddl);

            return phPageSize;
        }
        /// <summary>
        /// Stores the chosen size through the enum property, then requests page 0, so the page
        /// handler starts from the first page at the new size.
        /// </summary>
        private void ddlPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddl = (DropDownList)sender;

            PageSize = (WebGridPageSize)Convert.ToInt32(ddl.SelectedValue);

            GoToPage(sender, 0);
        }

        /// <summary>
        /// Up to 100 pages, the page number can be chosen from a list. Beyond that, a disabled,
        /// borderless text box just shows the current page number. Both read the 1-based number
        /// that OnPageIndexChanged keeps in ViewState; the text box shows 1 when nothing is stored.
        /// </summary>
        private System.Web.UI.Control AddPageList()
        {
            if (base.PageCount <= 100)
            {
                DropDownList ddl = new DropDownList();
                ddl.SkinID = this.SkinID;
                ddl.CssClass = this.CssClass;

                // The list shows 1-based numbers. For example, 3 pages give the items "1", "2" and
                // "3".
                for (int i = 0; i < base.PageCount; i++)
                {
                    ddl.Items.Add(Convert.ToString(i + 1));
                }
                if (this.ViewState["ddlPageIndex_" + this.ID] != null)
                {
                    ddl.SelectedValue = Convert.ToString(this.ViewState["ddlPageIndex_" + this.ID]);
                }
                ddl.AutoPostBack = true;
                ddl.SelectedIndexChanged += new EventHandler(this.ddlPageList_SelectedIndexChanged);
                return ddl;
            }
            else
            {
                TextBox tb = new TextBox();
                tb.BackColor = Color.Transparent;
                tb.BorderWidth = 0;
                tb.Enabled = false;
                tb.Style["text-align"] = "center";

                if (this.ViewState["ddlPageIndex_" + this.ID] != null)
                {
                    tb.Text = Convert.ToString(this.ViewState["ddlPageIndex_" + this.ID]);
                }
                else
                {
                    tb.Text = "1";
                }
                return tb;
            }
        }
        private void ddlPageList_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddl = (DropDownList)sender;

            // Stores the 1-based text and then subtracts one, so choosing "3" requests page index
            // 2.
            this.ViewState["ddlPageIndex_" + this.ID] = ddl.SelectedValue;

            GoToPage(sender, Convert.ToInt32(this.ViewState["ddlPageIndex_" + this.ID]) - 1);

        }

        /// <summary>
        /// When previous is enabled this returns a clickable link to page 0. Otherwise it returns a
        /// Label with the same text and font, so the pager keeps its shape.
        /// </summary>
        private System.Web.UI.Control AddLinkLabelButtonFirstPage(bool bPreviousEnabled)
        {
            if (bPreviousEnabled)
            {
                LinkButton lnkLeft = new LinkButton();
                if (WebGridPagerFirstFontInfo != null)
                {
                    SetFontInfo(WebGridPagerFirstFontInfo, lnkLeft.Font);
                }
                else
                {
                    lnkLeft.Font.Name = "webdings";
                    lnkLeft.Font.Size = FontUnit.Medium;
                    lnkLeft.ForeColor = this.ForeColor;
                }
                lnkLeft.Text = WebGridPagerFirstText;
                lnkLeft.Click += new EventHandler(GoToFirstPage);
                return lnkLeft;
            }
            else
            {
                Label lblLeft = new Label();
                if (WebGridPagerFirstFontInfo != null)
                {
                    SetFontInfo(WebGridPagerFirstFontInfo, lblLeft.Font);
                }
                else
                {
                    lblLeft.Font.Name = "webdings";
                    lblLeft.Font.Size = FontUnit.Medium;
                    lblLeft.ForeColor = this.ForeColor;
                }
                lblLeft.Text = WebGridPagerFirstText;
                return lblLeft;
            }

        }
        private void GoToFirstPage(object sender, System.EventArgs e)
        {
            GoToPage(sender, 0);
        }
        /// <summary>
        /// Mirrors the first-page builder: a link to the last page when next is enabled, otherwise
        /// a Label.
        /// </summary>
        private System.Web.UI.Control AddLinkLabelButtonLastPage(bool bNextEnabled)
        {
            if (bNextEnabled)
            {
                LinkButton lnkRight = new LinkButton();
                if (WebGridPagerLastFontInfo != null)
                {
                    SetFontInfo(WebGridPagerLastFontInfo, lnkRight.Font);
                }
                else
                {
                    lnkRight.Font.Name = "webdings";
                    lnkRight.Font.Size = FontUnit.Medium;
                    lnkRight.ForeColor = this.ForeColor;
                }
                lnkRight.Text = WebGridPagerLastText;
                lnkRight.Click += new EventHandler(GoToLastPage);

                return lnkRight;
            }
            else
            {
                Label lblRight = new Label();
                if (WebGridPagerLastFontInfo != null)
                {
                    SetFontInfo(WebGridPagerLastFontInfo, lblRight.Font);
                }
                else
                {
                    lblRight.Font.Name = "webdings";
                    lblRight.Font.Size = FontUnit.Medium;
                    lblRight.ForeColor = this.ForeColor;
                }
                lblRight.Text = WebGridPagerLastText;
                return lblRight;
            }
        }
        private void GoToLastPage(object sender, System.EventArgs e)
        {
            // Page indexes are zero-based, so a grid with 12 pages jumps to index 11.
            GoToPage(sender, (this.PageCount - 1));
        }
        /// <summary>
        /// Goes through the OnPageIndexChanged override, which records the 1-based number and
        /// raises PageIndexChanged. The grid does not set CurrentPageIndex itself, so a page
        /// handler must set it and rebind.
        /// </summary>
        private void GoToPage(object sender, int nPageIndex)
        {
            DataGridPageChangedEventArgs dgpce = new DataGridPageChangedEventArgs(sender, nPageIndex);
            this.OnPageIndexChanged(dgpce);
        }

        protected override void OnItemCommand(DataGridCommandEventArgs e)
        {
            base.OnItemCommand(e);

            // Matching uses Contains, which is case-sensitive, so any command name that includes
            // "Filter" raises Filter. This happens after the base call has already raised
            // ItemCommand.
            if (e.CommandName.Contains("Filter"))
            {
                WebGridFilterEventArgs wgfea = new WebGridFilterEventArgs();

                wgfea.CommandArgument = e.CommandArgument;
                wgfea.CommandName = e.CommandName;
                wgfea.CommandSource = e.CommandSource;

                OnFilter(wgfea);
            }
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);

            base.PagerStyle.Mode = System.Web.UI.WebControls.PagerMode.NextPrev;

            // Outside view mode, row 0 becomes the edit row and the grid binds during Init.
            if (this.WebGridWorkingMode != WebGridWorkingMode.View)
            {
                base.EditItemIndex = 0;
                this.DataBind();
            }
        }

        protected override void OnItemDataBound(System.Web.UI.WebControls.DataGridItemEventArgs e)
        {
            base.OnItemDataBound(e);
        }

        protected override void OnPageIndexChanged(DataGridPageChangedEventArgs e)
        {
            // Stored as a 1-based number for the page list. For example, NewPageIndex 0 is stored
            // as 1.
            this.ViewState["ddlPageIndex_" + this.ID] = e.NewPageIndex + 1;

            base.OnPageIndexChanged(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        protected override void OnSortCommand(DataGridSortCommandEventArgs e)
        {
            base.OnSortCommand(e);
        }

        /// <summary>
        /// When not vetoed, the method reads the row's edit controls into
        /// WebGridColumnsValuesAtEditOrInsert and passes them to UpdateCommand handlers in
        /// WebGridCommandEventArgs. It then leaves edit mode and rebinds.
        /// </summary>
        protected override void OnUpdateCommand(DataGridCommandEventArgs e)
        {
            WebGridBeforeUpdateEventArgs wgbue = new WebGridBeforeUpdateEventArgs();

            OnBeforeUpdate(wgbue);

            if (wgbue.Error == 0)
            {
                // The values are collected only when the row holds a Table with ID EditZone;
                // otherwise the previous table is passed on unchanged.
                Table t = (Table)e.Item.FindControl("EditZone");
                if (t != null)
                {
                    if (WebGridColumnsValuesAtEditOrInsert != null)
                    {
                        Hashtable h = new Hashtable();

                        // Each stored column name is looked up as a control ID inside EditZone, so
                        // the edit controls must use the column names as IDs.
                        foreach (string key in WebGridColumnsValuesAtEditOrInsert.Keys)
                        {
                            bool bFoundControl = false;
                            // A missing control becomes a blank Control, so the type tests below
                            // never see null and the key gets null.
                            System.Web.UI.Control c = t.FindControl(key) ?? new System.Web.UI.Control();
                            // The type is compared by exact full name, so a control derived from
                            // TextBox, CheckBox or DropDownList does not match and its key is set
                            // to null.
                            if (c.GetType().ToString() == "System.Web.UI.WebControls.TextBox")
                            {
                                TextBox _tb = (TextBox)c;
                                h[key] = _tb.Text;
                                bFoundControl = true;
                            }
                            if (c.GetType().ToString() == "System.Web.UI.WebControls.CheckBox")
                            {
                                CheckBox cb = (CheckBox)c;
                                h[key] = cb.Checked;
                                bFoundControl = true;
                            }
                            if (c.GetType().ToString() == "System.Web.UI.WebControls.DropDownList")
                            {
                                DropDownList ddl = (DropDownList)c;
                                h[key] = ddl.SelectedValue;
                                bFoundControl = true;
                            }
                            if (!bFoundControl)
                            {
                                h[key] = null;
                            }
                        }

                        // The new table has every key of the old one. Each value is text, a
                        // boolean, a selected value, or null when no matching control was found.
                        WebGridColumnsValuesAtEditOrInsert = h;

                    }
                }

                // Handlers can cast the UpdateCommand event arguments to WebGridCommandEventArgs
                // to read the collected values.
                WebGridCommandEventArgs wgcea = new WebGridCommandEventArgs(e.Item, e.CommandSource, e);
                wgcea.WebGridColumnsValuesAtEditOrInsert = WebGridColumnsValuesAtEditOrInsert;
                base.OnUpdateCommand(wgcea);
                // Runs only after the UpdateCommand handlers, so they still see the row in edit
                // state.
                base.EditItemIndex = -1;
                this.WebGridWorkingMode = WebGridWorkingMode.View;
                this.DataBind();
            }
        }
        public void RaisePostDataChangedEvent()
        {

        }
        /// <summary>
        /// Returns true whatever was posted, so when ASP.NET calls this it goes on to call
        /// RaisePostDataChangedEvent, which does nothing.
        /// </summary>
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            return true;
        }
        /// <summary>
        /// Adds the collected edit or insert values to the standard DataGrid command arguments.
        /// </summary>
        public class WebGridCommandEventArgs : DataGridCommandEventArgs
        {
            public Hashtable WebGridColumnsValuesAtEditOrInsert;

            public WebGridCommandEventArgs(DataGridItem item, object commandSource, CommandEventArgs originalArgs) : base(item, commandSource, originalArgs)
            {

            }
        }
    }
}
