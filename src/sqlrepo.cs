/*
 * Manages database connections and saved SQL queries stored under the registry key that the export
 * menu writes out as HKCU, and produces CSV, HTML or SVG reports from them in a Windows Forms
 * window. Init reads every database subkey, asks each enabled database for its version and table
 * list, and builds a tree of root, database, Reports/Schema and query or table nodes. A node click
 * stores the node's name, full path, image index, database index and parent slot as registry
 * values under skey. The context menu, the OK button, run_query and the toolbar read those values
 * back, so they act on the last clicked node. One group box serves both as the database settings
 * dialog and as the query editor. mfrm_Resize switches its layout by bset, and the registry value
 * iact tells bnOK_Click what to save.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Security.Principal;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Win32;

/// <summary>
/// All state lives in static fields because Main creates a single form; tree nodes, database
/// records and registry values are linked only through shared indexes and path strings.
/// </summary>
public class sqlrepo : Form
{
	/// <summary>
	/// Log writer shared by every part of the form and handed to each CSQL and CTSM instance; most
	/// handlers write one line and flush at once, so the log is complete up to a crash.
	/// </summary>
	public static   StreamWriter   lp;

	/// <summary>
	/// Status panel texts set by run_query: index 0 when the database has no connect string, index
	/// 1 when the connect string is the bare DSN= prefix.
	/// </summary>
	static string[] ERRS = { "Empty ConnectString!", "Error in ConnectString!" };

	/// <summary>
	/// Tooltips by toolbar button index; the loop in Init reads only as many entries as tbbn holds.
	/// </summary>
	static string[] tbtx = { "Create ODBC Connection to SQL Instance ...",
							 "Add new SQL Database ...",
							 "Run SQL Query for selected TreeView Item ...",
							 "Increase space between tables ...",
							 "Decrease space between tables ...",
							 "Show/Hide grid ..."
						   };

	/// <summary>
	/// One record per database subkey that has a DB value, in enumeration order; position p here is
	/// also the position of the tree node in tndb and the base of the slots p * MTXT.Length in
	/// tnod.
	/// </summary>
	static List<CDBT>      CDBS = new List<CDBT>();

	/// <summary>
	/// Labels shown in the group box while it edits database settings; mfrm_Resize copies them into
	/// lb when bset is true.
	/// </summary>
	static string[] lbtx = { "Database Name:", "Connect String:", "Root Directory:", "Database Typ:", "Use Database:", "Rem Database:" };
	/// <summary>
	/// Labels shown while the group box edits a query; the first three text boxes then show parent,
	/// name and path read-only, the fourth the SQL text.
	/// </summary>
	static string[] lbty = { "Parent:", "Name:", "Path:", "SQL Query:" };
	
	/// <summary>
	/// Database type names; the index is the DT registry value, CDBT.dtyp and the index of the
	/// matching radio button in rd.
	/// </summary>
	static string[] CDBD = { "Other", "MsSQL", "MySQL", "Oracle", "PostgreSQL" };

	/// <summary>
	/// Names of the two child nodes of each database. Position j gives the tnod slot j + db *
	/// MTXT.Length, stored as ipar, so ipar % 2 is 0 for Reports and 1 for Schema.
	/// </summary>
	static string[] MTXT = { "Reports", "Schema" };
	/// <summary>
	/// Index 0 prefixes the per-table query stored for each listed table; index 1 is the base of
	/// the schema table list that Init extends per database type.
	/// </summary>
	static string[] MSQL = { "SELECT * FROM ", "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES " };
	/// <summary>
	/// Oracle queries: 0 lists tables, 1 lists columns and is filtered by table in set_scm_svg, 2
	/// returns six constraint fields per row.
	/// </summary>
	static string[] OSQL = { "SELECT TABLE_NAME FROM USER_TABLES ORDER BY TABLE_NAME",
							 "SELECT COLUMN_NAME, DATA_TYPE, CHAR_LENGTH, CHARACTER_SET_NAME FROM USER_TAB_COLUMNS",
							 "SELECT DISTINCT U.CONSTRAINT_TYPE, U.TABLE_NAME, C.COLUMN_NAME, C.POSITION, V.TABLE_NAME AS REFERENCED_TABLE_NAME, D.COLUMN_NAME AS REFERENCED_COLUMN_NAME FROM USER_CONSTRAINTS U JOIN USER_CONSTRAINTS V ON U.CONSTRAINT_NAME = V.R_CONSTRAINT_NAME JOIN ALL_CONS_COLUMNS C ON U.CONSTRAINT_NAME = C.CONSTRAINT_NAME JOIN ALL_CONS_COLUMNS D ON V.CONSTRAINT_NAME = D.CONSTRAINT_NAME ORDER BY U.TABLE_NAME"
						   };

	/// <summary>
	/// Index 0 lists columns for MsSQL, MySQL and PostgreSQL; 1, 2 and 3 return the six constraint
	/// fields that set_scm_svg parses for MsSQL, MySQL and PostgreSQL.
	/// </summary>
	static string[] SSQL = { "SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, CHARACTER_SET_NAME FROM INFORMATION_SCHEMA.COLUMNS",
                             "SELECT R.UNIQUE_CONSTRAINT_NAME, C.TABLE_NAME, C.COLUMN_NAME, C.ORDINAL_POSITION, D.TABLE_NAME AS REFERENCED_TABLE_NAME, D.COLUMN_NAME AS REFERENCED_COLUMN_NAME FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS AS R JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE AS C ON R.UNIQUE_CONSTRAINT_NAME = C.CONSTRAINT_NAME JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE AS D ON R.CONSTRAINT_NAME = D.CONSTRAINT_NAME ORDER BY C.TABLE_NAME",
                             "SELECT          CONSTRAINT_NAME,   TABLE_NAME,   COLUMN_NAME,   ORDINAL_POSITION,                 REFERENCED_TABLE_NAME,                  REFERENCED_COLUMN_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE",
							 "SELECT C.conname, C.contype, B.relname, C.conkey, D.relname, C.confkey FROM pg_constraint AS C JOIN pg_class AS B ON B.oid = C.confrelid JOIN pg_class AS D ON D.oid = C.conrelid"
						   };

	/// <summary>
	/// User profile path with a trailing backslash; the default report root is this path plus
	/// "_Reports", and the exported .reg file is placed here.
	/// </summary>
	static string RDIR;
	static string ROOT = "SQL Reporter";
	/// <summary>
	/// Because the root node is named ROOT, SKEY + "\\" + node.FullPath gives the registry key of
	/// any tree node, e.g. the key of "SQL Reporter\Db1\Reports\Q1".
	/// </summary>
	static string SKEY = "SOFTWARE" + "\\" + "Dortavan";
	static string skey = SKEY + "\\" + ROOT;

	static Icon mico;
	/// <summary>
	/// Menu and toolbar images; miml holds them in this order, so toolbar button i shows bm[i + 2].
	/// </summary>
	static  Bitmap[]    bm = new Bitmap[7];
	static  Bitmap[]    bt = new Bitmap[3];

	/// <summary>
	/// miml serves the toolbar; mimt serves the tree, where image 0 marks the root, 1 a database, 2
	/// Reports or Schema, 3 a query or table, and the click handlers branch on these indexes.
	/// </summary>
	static  ImageList   miml;
	static  ImageList   mimt;

	static  MenuStrip   menu;
	static  ToolBar     mtbr;
	/// <summary>
	/// Buttons 3 and 4 change the diagram spacing and are enabled only while a Schema node is
	/// selected.
	/// </summary>
	static  ToolBarButton[] tbbn = new ToolBarButton[5];
	/// <summary>
	/// Grid checkbox; its state is kept as the value bg under the selected Schema node's key.
	/// </summary>
	static  CheckBox    mcbx;

	static  SplitContainer mspc;
	static  TreeView    mtvw;
	static  Label       mbrd;
	static  WebBrowser  mweb;

	static  GroupBox    mgrp;

	/// <summary>
	/// Group box controls reused by both modes: cb[0] keeps a database in use, cb[1] removes it, rb
	/// picks the report type (vtyp 0 to 3), rd picks the database type.
	/// </summary>
	static Label[]      lb = new Label[6];
	static TextBox[]    ed = new TextBox[4];
	static CheckBox[]   cb = new CheckBox[2];
	static RadioButton[] rb = new RadioButton[4];
	static RadioButton[] rd = new RadioButton[5];

	static  Button      bnOK;
	static  Button      bnQT;

	static  StatusBar   msbr;
	static  StatusBarPanel pnl1;
	static  StatusBarPanel pnl2;

    /// <summary>
    /// Root node; its text becomes the first segment of every FullPath, which the registry key and
    /// report path building rely on.
    /// </summary>
    static TreeNode      ttop = new TreeNode(ROOT);
    /// <summary>
    /// Database nodes, indexed like CDBS.
    /// </summary>
    static TreeNode[]    tndb = new TreeNode[10];
    /// <summary>
    /// Reports and Schema nodes of all databases, two per CDBS entry, added even for databases not
    /// in use so slot p * MTXT.Length + j stays aligned.
    /// </summary>
    static List<TreeNode> tnod = new List<TreeNode>();
	/// <summary>
	/// Every query and table leaf; bnOK_Click checks new names against it and cmnu_Del removes
	/// leaves from the tree by matching text.
	/// </summary>
	static List<TreeNode> tcnd = new List<TreeNode>();
	/// <summary>
	/// Border width added to the stored window size: twice to the width, once to the height.
	/// </summary>
	static int           BRDS = 7;

	static CDaT          mdat = new CDaT();
	static CReg          mreg = new CReg(2);
	static CSQL          msql;

	/// <summary>
	/// Verbosity from the command line: 0 writes the log to TEMP, 1 and 2 write it to the working
	/// directory and add detail, 2 also traces the schema diagram build.
	/// </summary>
	static int           lvrb = 0;
	/// <summary>
	/// True while the group box edits database settings and false while it edits a query;
	/// mfrm_Resize picks the layout from it.
	/// </summary>
	static bool          bset = false;

	[STAThread]
    public static void Main(string[] args)
    {
	  // Only the first argument is checked, by substring, so "/lvrb=2" sets 2 while "/lvrb=1" sets
	  // 1.
	  if (args.Length > 0) {
		  if(args[0].Contains("/lvrb=1")) lvrb = 1;
		  if(args[0].Contains("/lvrb=2")) lvrb = 2;
	  }
      Application.EnableVisualStyles();
      Application.Run(new sqlrepo());
    }

    public sqlrepo()
    {
		// The log must be open before CSQL gets it and before Init writes to it; a new
		// StreamWriter on an existing path replaces the old log.
		if(lvrb == 0) lp = new StreamWriter(Environment.GetEnvironmentVariable("TEMP") + "\\sqlrepo.log");
		else lp = new StreamWriter("sqlrepo.log");

		msql = new CSQL(lp);

		Init();
    }

    /// <summary>
    /// Builds the whole window and tree in four passes over the registry data: read database keys,
    /// add Reports/Schema nodes and detect versions, load saved queries, list schema tables. Any
    /// exception ends the build and is shown in a message box, leaving the form with whatever was
    /// built by then.
    /// </summary>
    void Init()
    {
		int     i;
		int     xs, ys, xo, yo;

	    CDBT    cdbt;

	    TreeNode tnew;

	    string[] cefg;

	    string  cstr = "";
	    string  dbnm = "";
	    string  skdb = "";
	    string  qstr = "";
	    string  rdir = "";
	    string  vers = "";

	    Text = ROOT;
	    MaximizeBox = true;
	    MinimizeBox = true;
	    Resize += mfrm_Resize;

		try {
		  // Everything below depends on RDIR, so it is set first.
		  RDIR        = Environment.GetEnvironmentVariable("USERPROFILE") + "\\";

          lp.WriteLine("{0} {1} RDIR={2}", mdat.get_date(0), mdat.get_time(2), RDIR);
          lp.Flush();

	      ResourceManager Resources = new System.Resources.ResourceManager("sqlrepo", this.GetType().Assembly);

          mico = (Icon)Resources.GetObject("BASE");

	      for(i = 0; i < bm.Length; i++) bm[i] = new Bitmap(16, 16);

	      bm[0] = (Bitmap)Resources.GetObject("ECFG");
	      bm[1] = (Bitmap)Resources.GetObject("ICFG");
	      bm[2] = (Bitmap)Resources.GetObject("ODBC");
	      bm[3] = (Bitmap)Resources.GetObject("ADDB");
	      bm[4] = (Bitmap)Resources.GetObject("RRED");
	      bm[5] = (Bitmap)Resources.GetObject("SMAX");
	      bm[6] = (Bitmap)Resources.GetObject("SMIN");

	      bt[0] = (Bitmap)Resources.GetObject("ROOT");
	      bt[1] = (Bitmap)Resources.GetObject("REPO");
	      bt[2] = (Bitmap)Resources.GetObject("REPS");

	      Icon = mico;

          lp.WriteLine("{0} {1} ResManager OK ...", mdat.get_date(0), mdat.get_time(2));
          lp.Flush();

	      miml = new ImageList();
	      mimt = new ImageList();

	      // All seven images go into miml in bm order, which the toolbar's i + 2 image indexes
	      // depend on.
	      for(i = 0; i < bm.Length; i++) miml.Images.Add(bm[i]);

	      // Tree image order: root, database (bm[3]), Reports/Schema, query or table.
	      mimt.Images.Add(bt[0]);
	      mimt.Images.Add(bm[3]);
	      mimt.Images.Add(bt[1]);
	      mimt.Images.Add(bt[2]);
          lp.WriteLine("{0} {1} ImageList  OK ...", mdat.get_date(0), mdat.get_time(2));
          lp.Flush();

	      menu = new MenuStrip();

          MainMenuStrip = menu;

	      ToolStripMenuItem mmn1 = new ToolStripMenuItem("File");

	      ToolStripMenuItem mmn2 = new ToolStripMenuItem("?");

	      ToolStripMenuItem mmi1 = new ToolStripMenuItem("Export Report Configuration", bm[0]);
	      ToolStripMenuItem mmi2 = new ToolStripMenuItem("Import Report Configuration", bm[1]);
	      ToolStripMenuItem mmi3 = new ToolStripMenuItem("Exit SQL Reporter");

	      ToolStripMenuItem mmi4 = new ToolStripMenuItem("Help", null, null, Keys.F1);
	      ToolStripMenuItem mmi5 = new ToolStripMenuItem("Info", null, null, Keys.F2);

	      mmi1.Click += ECfg_Click;
	      mmi1.ToolTipText = "Exports the current SQL Reporter Settings and Query Syntax to SQL-Reporter.reg";
	      mmi2.Click += ICfg_Click;
	      mmi2.ToolTipText = "Imports the SQL Reporter Settings and Query Syntax from SQL-Reporter.reg" +
	                         "\nSQL Reporter must be restarted for the settings to take effect!";

	      mmi3.Click += Extp_Click;
	      mmi3.ToolTipText = "Exit SQL Reporter...";

	      mmi4.Click += Help_Click;
	      mmi4.ToolTipText = "Shows sqlrepo.chm in the directory of sqlrepo.exe";

	      mmi5.Click += Info_Click;

	      mmn1.DropDownItems.Add(mmi1);
	      mmn1.DropDownItems.Add(mmi2);
	      mmn1.DropDownItems.Add(mmi3);

	      mmn2.DropDownItems.Add(mmi4);
	      mmn2.DropDownItems.Add(mmi5);

	      menu.Items.Add(mmn1);
	      menu.Items.Add(mmn2);

          lp.WriteLine("{0} {1} MenuStrip  OK ...", mdat.get_date(0), mdat.get_time(2));
          lp.Flush();

	      mtbr = new ToolBar();
	      mtbr.ImageList = miml;

          // Buttons 0 to 2 (ODBC, add database, run query) start enabled; 3 and 4 wait for a
          // Schema click.
          for(i = 0; i < tbbn.Length; i++) {
              tbbn[i] = new ToolBarButton();
              tbbn[i].ImageIndex = i+2;
              tbbn[i].ToolTipText = tbtx[i];
              if(i > 2) tbbn[i].Enabled = false;
              mtbr.Buttons.Add(tbbn[i]);
          }

          mtbr.ButtonClick += TBar_Click;

          // The checkbox sits on the toolbar row instead of in the tool bar itself and stays
          // disabled until a Schema node is clicked.
          mcbx = new CheckBox();
          mcbx.Enabled = false;
          mcbx.Location = new Point(130, 26);
          mcbx.Text = "Grid";

          mcbx.Click += mcbx_Click;

          lp.WriteLine("{0} {1} ToolBar    OK ...", mdat.get_date(0), mdat.get_time(2));
          lp.Flush();

          // Placed below the menu and toolbar; its size and the sizes of the controls inside it
          // are set in mfrm_Resize and mspc_Splitter.
          mspc = new SplitContainer();
          mspc.Location = new Point(0, 52);
          mspc.SplitterWidth = 4;
          mspc.SplitterMoved += mspc_Splitter;
          mspc.TabIndex = 0;

          lp.WriteLine("{0} {1} Splitter   OK ...", mdat.get_date(0), mdat.get_time(2));
          lp.Flush();

          msbr = new StatusBar();
          pnl1 = new StatusBarPanel();
          pnl2 = new StatusBarPanel();
          pnl1.BorderStyle = StatusBarPanelBorderStyle.Raised;
          pnl2.AutoSize    = StatusBarPanelAutoSize.Spring;
          pnl2.BorderStyle = StatusBarPanelBorderStyle.Sunken;
          msbr.ShowPanels = true;
          msbr.Panels.Add(pnl1);
          msbr.Panels.Add(pnl2);
          pnl1.Text = " Version: " + Assembly.GetEntryAssembly().GetName().Version;
          pnl1.ToolTipText = DateTime.Today.ToShortDateString() + " started: " + DateTime.Now.ToShortTimeString();

          lp.WriteLine("{0} {1} StatusBar  OK ...", mdat.get_date(0), mdat.get_time(2));
          lp.Flush();

          mtvw = new TreeView();
          mtvw.ImageList = mimt;

          ttop.ImageIndex = 0;
          ttop.SelectedImageIndex = 0;
          mtvw.Nodes.Add(ttop);

          // The code reads the subkey names that enm_skey leaves in CReg.sarr. Subkeys whose DB
          // value is negative are skipped; the code treats that as no DB value.
          mreg.enm_skey(skey);
          tndb = new TreeNode[CReg.sarr.Count];
          i = 0;
          for(int p = 0; p < CReg.sarr.Count; p++) {
              qstr = CReg.sarr[p];
              skdb = skey + "\\" + qstr;
              if(mreg.get_dval(skdb, "DB") < 0) continue;

              cstr = mreg.get_sval(skdb, "ConnectString");
              rdir = mreg.get_sval(skdb, "RootDirectory");
              mreg.set_dval(skdb, "vtyp", 2);
              cdbt = new CDBT();
              cdbt.name = qstr;
              cdbt.cstr = cstr;
              // Later markers override earlier ones: a string containing both "Provider=" and
              // "Server=tcp:" ends up as ADO.NET. An empty connect string leaves ctyp unset.
              if(cstr.Length > 0) {
                 if(cstr.Contains("DSN=")) cdbt.ctyp = "ODBC";
                 if(cstr.Contains("Provider=")) cdbt.ctyp = "OleDb";
                 if(cstr.Contains("Server=tcp:")) cdbt.ctyp = "ADO.NET";
              }
              // A missing root directory is replaced by the default and written back, so later
              // runs and reports find a directory; it is created if it does not exist.
              if(rdir.Length == 0) {
                 rdir = RDIR + "_Reports";
                 mreg.set_sval(skdb, "RootDirectory", rdir);
              }
              cdbt.rdir = rdir;
              if(!Directory.Exists(rdir)) Directory.CreateDirectory(rdir);
              CDBS.Add(cdbt);

              // tndb has room for every database subkey. i counts only the entries added to CDBS,
              // so tndb[p] later lines up with CDBS[p].
              tndb[i] = new TreeNode(qstr);
              tndb[i].ImageIndex = 1;
              tndb[i].SelectedImageIndex = 1;
              mtvw.Nodes[0].Nodes.Add(tndb[i]);
              i++;
          }
          // CReg.sarr is reused by every enm_skey call, so it is cleared after each enumeration.
          CReg.sarr.Clear();

          // Second pass: two child nodes per database go into tnod regardless of the DB flag, but
          // they are attached to the tree only when DB is 1. While building the Schema node the
          // database version is queried, with the query chosen by the stored DT value.
          for(int p = 0; p < CDBS.Count; p++) {
              for(i = 0; i < MTXT.Length; i++) {
                  tnew = new TreeNode(MTXT[i]);
                  tnew.ImageIndex = 2;
                  tnew.SelectedImageIndex = 2;
                  skdb = skey + "\\" + CDBS[p].name;
                  tnod.Add(tnew);
                  if(mreg.get_dval(skdb, "DB") == 1) {
                    tndb[p].Nodes.Add(tnod[tnod.Count-1]);
                    cstr = CDBS[p].cstr;
                    if(i == 1) {
                       skdb = skey + "\\" + CDBS[p].name;
                       qstr = "SELECT @@version";
                       switch(mreg.get_dval(skdb, "DT")) {
                           case 3: qstr = "SELECT BANNER FROM v$version";
                                   CDBS[p].dtyp = 3;
                                   break;
                           case 4: qstr = "SELECT setting FROM pg_config WHERE name='VERSION'";
                                   break;
                       }
                       msql.sql_tab(cstr, qstr);

                       // Only the first result row is used. "Microsoft SQL Server" gives type 1, a
                       // version split into exactly three parts by dots (e.g. 8.0.36) gives 2,
                       // "PostgreSQL" gives 4; later tests win and each result is stored as DT.
                       // Oracle's type 3 comes only from the stored DT. With no rows dtyp stays
                       // unchanged.
                       if(msql.res.Count > 0) {
                          CDBS[p].vers = msql.res[0];
                          lp.WriteLine(CDBS[p].vers);
                          cefg = CDBS[p].vers.Split('.');
                          if(CDBS[p].vers.Contains("Microsoft SQL Server")) {
                             mreg.set_dval(skdb, "DT", 1);
                             CDBS[p].dtyp = 1;
                          }
                          if(cefg.Length == 3) {
                             mreg.set_dval(skdb, "DT", 2);
                             CDBS[p].dtyp = 2;
                          }
                          if(CDBS[p].vers.Contains("PostgreSQL")) {
                             mreg.set_dval(skdb, "DT", 4);
                             CDBS[p].dtyp = 4;
                          }
                       }
                       lp.WriteLine("{0} {1} Database name: {2}", mdat.get_date(0), mdat.get_time(2), CDBS[p].name);
                       lp.WriteLine("{0} {1} Database dtyp: {2}", mdat.get_date(0), mdat.get_time(2), CDBS[p].dtyp);
                       lp.Flush();
                    }
                  }
              }
          }

          // Third pass: copies each "Custom Reports" query that has SQL text (qstr and vtyp) into
          // the Reports key and then deletes "Custom Reports". After that the Reports subkeys
          // become leaf nodes under the database's Reports slot.
          for(int p = 0; p < CDBS.Count; p++) {
             skdb = skey + "\\" + CDBS[p].name;
             if(mreg.get_dval(skdb, "DB") == 1) {
                qstr = skey + "\\" + CDBS[p].name + "\\" + MTXT[0] + "\\";
                dbnm = skey + "\\" + CDBS[p].name + "\\Custom Reports\\";
                mreg.enm_skey(dbnm);
                for(i = 0; i < CReg.sarr.Count; i++) {
                    rdir = CReg.sarr[i];
                    vers = mreg.get_sval(dbnm + rdir, "qstr");
                    xs = mreg.get_dval(dbnm + rdir, "vtyp");
                    if(vers.Length > 0) {
                       mreg.set_sval(qstr + rdir, "qstr", vers);
                       mreg.set_dval(qstr + rdir, "vtyp", (uint)xs);
                    }
                }
                CReg.sarr.Clear();
                mreg.del_skey(dbnm);

                mreg.enm_skey(qstr);
                for(i = 0; i < CReg.sarr.Count; i++) {
                    qstr = CReg.sarr[i];
			        // Reports slot of database p, e.g. p = 1 gives tnod[2].
			        xs = MTXT.Length * p;
			        if(lvrb == 1) {
                      lp.WriteLine(xs + " ... " + qstr);
                      lp.Flush();
                    }
                    tnew = new TreeNode(qstr);
                    tnew.ImageIndex = 3;
                    tnew.SelectedImageIndex = 3;
                    tcnd.Add(tnew);
                        tnod[xs].Nodes.Add(tnew);
			    }
                CReg.sarr.Clear();
             }
          }

          // Fourth pass: fills each in-use Schema node with table leaves. An Oracle database gets
          // OSQL[0] stored if its schema query lacks USER_TABLES. Access/ACE and directory-service
          // connect strings list tables through msql.get_tbs instead of SQL.
          for(int p = 0; p < CDBS.Count; p++) {
             bool bodb = true;
             skdb = skey + "\\" + CDBS[p].name;
             if(mreg.get_dval(skdb, "DB") == 1) {
                dbnm = skey + "\\" + CDBS[p].name + "\\" + MTXT[1];
                cstr = CDBS[p].cstr;
                qstr = mreg.get_sval(dbnm, "qstr");
                if(CDBS[p].dtyp == 3 && !qstr.Contains("USER_TABLES")) {
                    qstr = OSQL[0];
                    mreg.set_sval(dbnm, "qstr", qstr);
			}
			if(cstr.Contains("Provider=Microsoft.ACE.OLEDB.") || cstr.Contains("Provider=ADSDSOObject")) {
			    bodb = false;

			    // Each table gets a leaf under the Schema slot and a registry subkey with ipar 1,
			    // vtyp 3 and a SELECT * query, so a click on it shows an HTML table.
			    msql.get_tbs(cstr);
			    for(i = 0; i < msql.tbs.Count; i++) {
			        vers = msql.tbs[i];
			        tnew = new TreeNode(vers);
			        tnew.ImageIndex = 3;
			        tnew.SelectedImageIndex = 3;
			        tcnd.Add(tnew);
			        tnod[p * MTXT.Length + 1].Nodes.Add(tcnd[tcnd.Count-1]);
			        dbnm = skey + "\\" + CDBS[p].name + "\\" + MTXT[1] + "\\" + vers;
			        qstr = "SELECT * FROM " + vers;
			        mreg.set_dval(dbnm, "ipar", 1);
			        mreg.set_sval(dbnm, "qstr", qstr);
			        mreg.set_dval(dbnm, "vtyp", 3);
			    }
			    CDBS[p].tc = msql.tbs.Count;
			    msql.tbs.Clear();
			} else {
                // An empty stored query, or one still holding a SELECT * FROM query, is replaced
                // by a type-specific list. For type 2 and database "shop" it becomes "...TABLES
                // WHERE TABLE_SCHEMA LIKE 'shop' ORDER BY TABLE_NAME"; type 0 keeps MSQL[1]
                // without ORDER BY.
                if(qstr.Length == 0 || qstr.Contains("SELECT * FROM")) {
                    qstr = MSQL[1];
                    switch(CDBS[p].dtyp) {
                       case 1: qstr = qstr + "ORDER BY TABLE_NAME";
                               break;
                       case 2: qstr = qstr + "WHERE TABLE_SCHEMA LIKE '" + sql_lit(CDBS[p].name) + "' ORDER BY TABLE_NAME";
                               break;
                       case 3: qstr = OSQL[0];
                               break;
                       case 4: qstr = qstr + "WHERE TABLE_SCHEMA = 'public' ORDER BY TABLE_NAME";
                               break;
                    }
                    mreg.set_sval(dbnm, "qstr", qstr);
                }
	    	    if(bodb) {
	    	      if(lvrb > 1) {
                    lp.WriteLine("dtyp: {0} qstr: {1}", CDBS[p].dtyp, qstr);
                    lp.Flush();
                  }
                  msql.sql_tab(cstr, qstr);

                  // Each result row becomes a leaf and a registry key like those above; tc keeps
                  // the count for the database info page.
                  for(i = 0; i < msql.res.Count; i++) {
                      vers = msql.res[i].ToString();
                      tnew = new TreeNode(vers);
                      tnew.ImageIndex = 3;
                      tnew.SelectedImageIndex = 3;
                      tcnd.Add(tnew);
                      tnod[p * MTXT.Length + 1].Nodes.Add(tcnd[tcnd.Count-1]);
                      dbnm = skey + "\\" + CDBS[p].name + "\\" + MTXT[1] + "\\" + vers;
                      qstr = "SELECT * FROM " + vers;
                      mreg.set_dval(dbnm, "ipar", 1);
                      mreg.set_sval(dbnm, "qstr", qstr);
                      mreg.set_dval(dbnm, "vtyp", 3);
                      if(lvrb > 1) {
                        lp.WriteLine(vers);
                        lp.Flush();
                      }
                  }

                  CDBS[p].tc = msql.res.Count;
		          msql.sql_clr();
	    	    }
	  	    }
             }// if(DB==1)
          }

	  mtvw.Nodes[0].Expand();
          for(int p = 0; p < CDBS.Count; p++) tndb[p].Expand();

	  mtvw.NodeMouseClick    += mtvw_MouseClick;
	  mtvw.NodeMouseDoubleClick+= mtvw_MouseDblck;
	  mtvw.KeyDown           += mtvw_KeyDown;

          lp.WriteLine("{0} {1} TreeView   OK ...", mdat.get_date(0), mdat.get_time(2));
          lp.Flush();

	      mgrp = new GroupBox();

          // Fixed layout: checkboxes at y 200 and 220 beside labels 4 and 5, text boxes and labels
          // every 25 px from y 25, type radio buttons from y 100 in steps of 20. The report type
          // buttons are placed in mfrm_Resize.
          for(i = 0; i < cb.Length; i++) {
              cb[i] = new CheckBox();
              cb[i].Location = new Point(120, 200 + i * 20);
          }
          cb[0].Click += cb_0_Click;
          cb[1].Click += cb_1_Click;

          for(i = 0; i < ed.Length; i++) {
              ed[i] = new TextBox();
              ed[i].Location = new Point(120, 25 * (i+1));
          }

          for(i = 0; i < lb.Length; i++) {
              lb[i] = new Label();
              lb[i].Location = new Point(10, 25 * (i+1));
              lb[i].Size = new Size(110, 18);
          }

          lb[4].Location = new Point(10, 204);
          lb[5].Location = new Point(10, 224);
          ed[0].ReadOnly = true;
          ed[2].ReadOnly = true;

          for(i = 0; i < rb.Length; i++) {
              rb[i] = new RadioButton();
              rb[i].Size = new Size(180, 20);
          }
          for(i = 0; i < rd.Length; i++) {
              rd[i] = new RadioButton();
              rd[i].Size = new Size(180, 20);
              rd[i].Location = new Point(120, 100 + i * 20);
              rd[i].Text = CDBD[i];
          }

          rb[0].Text = "CSV  Report";
          rb[1].Text = "HTML Report List (ordered)";
          rb[2].Text = "HTML Report List (unordered)";
          rb[3].Text = "HTML Report Table";
          // ed[3] takes Enter as a newline, so within the SQL box Enter does not trigger the
          // form's AcceptButton.
          ed[3].AcceptsReturn = true;
          ed[3].Multiline = true;
          ed[3].ScrollBars = ScrollBars.Vertical;

          bnOK = new Button();
          bnQT = new Button();
          bnOK.Text = "OK";
          bnQT.Text = "Cancle";
          bnOK.Click += bnOK_Click;
          bnQT.Click += bnQT_Click;

          for(i = 0; i < cb.Length; i++) mgrp.Controls.Add(cb[i]);
          for(i = 0; i < lb.Length; i++) mgrp.Controls.Add(lb[i]);
          for(i = 0; i < ed.Length; i++) mgrp.Controls.Add(ed[i]);
          for(i = 0; i < rb.Length; i++) mgrp.Controls.Add(rb[i]);
          for(i = 0; i < rd.Length; i++) mgrp.Controls.Add(rd[i]);
          mgrp.Controls.Add(bnOK);
          mgrp.Controls.Add(bnQT);
          mgrp.Hide();
          // Enter in the other fields triggers OK.
          AcceptButton = bnOK;

          lp.WriteLine("{0} {1} DialogBox  OK ...", mdat.get_date(0), mdat.get_time(2));
          lp.Flush();

	      // The label acts as a bordered frame for the browser; it is hidden whenever the group
	      // box is shown.
	      mbrd = new Label();
	      mbrd.BorderStyle = BorderStyle.FixedSingle;
          mweb = new WebBrowser();
          mweb.AllowWebBrowserDrop = false;
	      mbrd.Controls.Add(mweb);

          lp.WriteLine("{0} {1} HTMLView   OK ...", mdat.get_date(0), mdat.get_time(2));
          lp.Flush();

	      mspc.Panel1.Controls.Add(mtvw);
	      mspc.Panel2.Controls.Add(mbrd);
	      mspc.Panel2.Controls.Add(mgrp);

	      Controls.Add(mcbx);
	      Controls.Add(mtbr);
	      Controls.Add(menu);
	      Controls.Add(mspc);
	      Controls.Add(msbr);

          lp.WriteLine("{0} {1} Init    () OK ...", mdat.get_date(0), mdat.get_time(2));
          lp.Flush();

	      // Window geometry from skey: a negative stored position centers the window; sizes below
	      // 800x600 are raised and saved. Stored 1024x768 gives 1038x775 after the border is
	      // added.
	      xo = mreg.get_dval(skey, "xo");
	      yo = mreg.get_dval(skey, "yo");
	      xs = mreg.get_dval(skey, "xs");
	      ys = mreg.get_dval(skey, "ys");

	      if(xo < 0 || yo < 0) StartPosition = FormStartPosition.CenterScreen;
	      else {
	           StartPosition = FormStartPosition.Manual;
	           Location = new Point(xo, yo);
	      }
	      if(xs < 800) {
	         xs = 800;
	         mreg.set_dval(skey, "xs", (uint)xs);
	      }
	      if(ys < 600) {
	         ys = 600;
	         mreg.set_dval(skey, "ys", (uint)ys);
	      }
		  xs += BRDS * 2;
		  ys += BRDS * 1;
	      Size = new Size(xs, ys);
		}
		catch(Exception exc) {
		      MessageBox.Show(exc.Message);
		}
    }// Init

    /// <summary>
    /// Drops the last backslash segment: "SQL Reporter\Db1\Reports\Q1" gives "SQL
    /// Reporter\Db1\Reports". Without a backslash after position 0 it returns RDIR.
    /// </summary>
    string get_path(string full)
    {
        string path = RDIR;

        int idir = full.LastIndexOf('\\');
        if(idir > 0) path = full.Substring(0, idir);

        return path;
    }

    /// <summary>
    /// Doubles single quotes so a name can sit inside a quoted SQL literal: O'Brien becomes
    /// O''Brien. Null is returned as is.
    /// </summary>
    static string sql_lit(string text)
    {
        if(text == null) return text;
        return text.Replace("'", "''");
    }

    /// <summary>
    /// Resizes the right-hand controls to the width left beside the splitter; 72 px of height are
    /// kept for menu, toolbar and status bar, and the browser is 2 px narrower than its frame.
    /// </summary>
    void mspc_Splitter(object s, SplitterEventArgs a)
    {
		int    xs = this.ClientRectangle.Width;
		int    ys = this.ClientRectangle.Height;

		try {
           mtvw.Size = new Size(mspc.SplitterDistance, ys - 72);
		   mbrd.Size = new Size(xs - mspc.SplitterDistance - mspc.SplitterWidth - 6, ys - 72);
		   mweb.Size = new Size(xs - mspc.SplitterDistance - mspc.SplitterWidth - 8, ys - 72);
           mgrp.Size = new Size(xs - mspc.SplitterDistance - mspc.SplitterWidth - 6, ys - 72);

           pnl1.Width = mspc.SplitterDistance;
	  } catch(Exception e) {
		   MessageBox.Show(e.Message);
	  }
	} // mspc_Splitter

    /// <summary>
    /// Lays out the whole window for the current client size and switches the group box between
    /// settings and query mode by bset. ShowSets and cmnu_Edt call it with null arguments to apply
    /// the mode.
    /// </summary>
    void mfrm_Resize(object s, EventArgs a)
    {
	    int     i, ys;

		try {
           mspc.Size = new  Size(this.ClientRectangle.Width - 6, this.ClientRectangle.Height - 72);

		   // Above 800 px width the right pane is kept to at least three quarters of the width; at
		   // 800 or less the splitter is fixed at 180.
		   if(this.ClientRectangle.Width > 800) {
		      mspc.Panel1MinSize = 200;
		      mspc.Panel2MinSize = 3 * this.ClientRectangle.Width / 4;
		   } else mspc.SplitterDistance = 180;

           mtvw.Size = new Size(mspc.SplitterDistance, this.ClientRectangle.Height - 72);
		   mbrd.Size = new Size(this.ClientRectangle.Width - mspc.SplitterDistance - mspc.SplitterWidth - 6, this.ClientRectangle.Height - 72);
		   mweb.Size = new Size(this.ClientRectangle.Width - mspc.SplitterDistance - mspc.SplitterWidth - 8, this.ClientRectangle.Height - 72);
		   mgrp.Size = new Size(this.ClientRectangle.Width - mspc.SplitterDistance - mspc.SplitterWidth - 8, this.ClientRectangle.Height - 72);

           pnl1.Width = mspc.SplitterDistance;
           if(bset) {
		      mgrp.Text = "Enter Database Parameters for SQL Database:";
              ed[0].ReadOnly = false;
              ed[1].ReadOnly = false;
              ed[2].ReadOnly = false;

		      for(i = 0; i < lbtx.Length; i++) lb[i].Text = lbtx[i];
		      for(i = 0; i < cb.Length; i++) cb[i].Show();
		      for(i = 3; i < ed.Length; i++) ed[i].Hide();
              for(i = 0; i < rb.Length; i++) rb[i].Hide();
              for(i = 0; i < rd.Length; i++) rd[i].Show();
              lb[lb.Length-1].Show();
              lb[lb.Length-2].Show();

		      // Settings mode sets iact to 0, so OK then saves database settings; a resize while
		      // the settings are shown sets it again.
		      mreg.set_dval(skey, "iact", 0);
           } else {
		      mgrp.Text = "Set Values for new Query:";
              ed[0].ReadOnly = true;
              ed[1].ReadOnly = true;
              ed[2].ReadOnly = true;

		      for(i = 0; i < lbty.Length; i++) lb[i].Text = lbty[i];
		      for(i = 0; i < cb.Length; i++) cb[i].Hide();
		      for(i = 2; i < ed.Length; i++) ed[i].Show();
              for(i = 0; i < rb.Length; i++) rb[i].Show();
              for(i = 0; i < rd.Length; i++) rd[i].Hide();
              lb[lb.Length-1].Hide();
              lb[lb.Length-2].Hide();
           }

           // Worked example for a client height of 600: ys is 518, the SQL box is 278 px high, the
           // report type buttons sit at 418, 443, 468 and 493, and the OK and Cancel buttons at
           // 458 and 488.
           ys = this.ClientRectangle.Height - 82;
		   for(i = 0; i < ed.Length; i++) ed[i].Size = new Size(this.ClientRectangle.Width
		                                    - (mspc.SplitterDistance + 160), 20);
		   ed[3].Size = new Size(this.ClientRectangle.Width
		                      - (mspc.SplitterDistance + 160), ys - 240);

		   for(i = 0; i < rb.Length; i++) rb[i].Location = new Point(10, ys - (4-i) * 25);

	       bnOK.Location = new Point(this.ClientRectangle.Width - mspc.SplitterDistance - 200, ys - 60);
	       bnOK.Size = new Size(160, 24);
	       bnQT.Location = new Point(this.ClientRectangle.Width - mspc.SplitterDistance - 200, ys - 30);
	       bnQT.Size = new Size(160, 24);

	       if(lvrb > 0) {
               lp.WriteLine("{0} {1} mfrm_Resize () OK ...", mdat.get_date(0), mdat.get_time(2));
               lp.Flush();
           }
  		}
  		catch(Exception e) {
	   	    MessageBox.Show(e.Message);
  		}
    } // mfrm_Resize

    void mtvw_KeyDown(object s, KeyEventArgs e)
    {
	  // KeyValue 46 is the Delete key. Like the context menu's "Delete query", it acts only on a
	  // query node (image index 3 under "Reports"), and only while the clicked node that cmnu_Del
	  // reads back is still the selected one. cmnu_Del gets a null sender here, so it deletes
	  // without asking.
	  if(e.KeyValue == 46 && mreg.get_dval(skey, "iidx") == 3 && mreg.get_dval(skey, "ipar") % MTXT.Length == 0
	     && mtvw.SelectedNode != null && mtvw.SelectedNode.FullPath == mreg.get_sval(skey, "_full")) {
      	  cmnu_Del(null, null);
	  }
    } // mtvw_KeyDown

    /// <summary>
    /// Selects the clicked node and stores its name, full path and image index in the registry for
    /// the other handlers. The number of path segments decides the action: 1 opens new database
    /// settings, 2 runs the database info report on a left click or opens its settings on a right
    /// click, 3 or more shows the saved report or opens a context menu.
    /// </summary>
    void mtvw_MouseClick(object s, TreeNodeMouseClickEventArgs a)
    {
	    int i, k = 0;
	    int    iidx;

	    string full, name, skdb;
	    string[] cefg;

		try {
           mgrp.Hide();
	       bset = false;
           // Selecting from the mouse position makes SelectedNode the clicked node before it is
           // read.
           mtvw.SelectedNode = mtvw.GetNodeAt(a.X, a.Y);

           iidx = mtvw.SelectedNode.ImageIndex;

           full = mtvw.SelectedNode.FullPath;
           name = mtvw.SelectedNode.Text;
           Text = full;
           mreg.set_dval(skey, "iidx", (uint)iidx);
           mreg.set_sval(skey, "_name", name);
           mreg.set_sval(skey, "_full", full);
           skdb = SKEY + "\\" + full;

           // Only a Schema node enables the spacing buttons and the grid checkbox, whose state
           // comes from that node's bg value.
           if(string.Compare(name, MTXT[1]) == 0) {
	         tbbn[3].Enabled = true;
	         tbbn[4].Enabled = true;
	         mcbx.Enabled = true;
	         if(mreg.get_dval(skdb, "bg") == 1) mcbx.Checked = true;
	         else mcbx.Checked = false;
           } else {
	         tbbn[3].Enabled = false;
	         tbbn[4].Enabled = false;
	         mcbx.Enabled = false;
           }

	       if(lvrb > 0) {
               lp.WriteLine("_full: {0}, _name: {1}, get_path (full): {2}", full, name, get_path(full));
               lp.Flush();
           }

	       // Tiefe 1, Root:
           cefg = full.Split('\\');
           if(cefg.Length == 1) {
              ShowSets(0);
      	     return;
           }

	       // Database:
	       for(i = 0; i < CDBS.Count; i++) {
		        if(string.Compare(cefg[1], CDBS[i].name) == 0) {
		            mreg.set_dval(skey, "db", (uint)i);
		            if(cefg.Length > 2) {
 			            for(int j = 0; j < MTXT.Length; j++) {
                            lp.WriteLine(MTXT[j]);
                            lp.Flush();
			                if(string.Compare(cefg[2], MTXT[j]) == 0) {
                                k = j + i * MTXT.Length;
		                        mreg.set_dval(skey, "ipar", (uint)k);
			                }
                        }
		            }
		        }
           }

	   if (a.Button == MouseButtons.Left) {
		   pnl2.Text = "";

           if(cefg.Length == 2) run_query();
           else show_html(full, name);
       }

       // ContextMenu ...
	   if (a.Button == MouseButtons.Right) {
		      mtvw.ContextMenu = null;
		      if(cefg.Length == 2)   ShowSets(1);
		      else {
			      if(k%MTXT.Length == 1) CtxtMenu(2);
			      else {
   			          if(iidx == 2) CtxtMenu(1);
   			          if(iidx == 3) CtxtMenu(3);
			      }
		      }
	   }

                 lp.WriteLine("{0} {1} mtvw_MouseClick () OK ... {2}", mdat.get_date(0), mdat.get_time(2), name);

        }
        catch(Exception e) {
             lp.WriteLine("{0} {1} mtvw_MouseClick () failed: {2}", mdat.get_date(0), mdat.get_time(2), e.Message);
        }
        lp.Flush();
    } // mtvw_MouseClick

    /// <summary>
    /// Runs the query for the node whose values the single-click handler stored.
    /// </summary>
    void mtvw_MouseDblck(object s, TreeNodeMouseClickEventArgs a)
    {
	    if (a.Button == MouseButtons.Left) {
		      mgrp.Hide();
      	      run_query();
	    }
        lp.WriteLine("{0} {1} mtvw_MouseDblck () OK ...", mdat.get_date(0), mdat.get_time(2));
        lp.Flush();
    } // mtvw_MouseDblck

    /// <summary>
    /// Opens the group box in settings mode. Type 0 prepares a new database: the root becomes the
    /// selected node and _name/_full are reset to ROOT, so bnOK_Click creates the subkey under
    /// skey. Type 1 fills the fields from the stored database db.
    /// </summary>
    void ShowSets(int typ)
    {
		int     i;

        int    db;
        string full;

	    db = mreg.get_dval(skey, "db");
        bset = true;
	    mbrd.Hide();
	    mgrp.Show();
	    if(typ == 0) {
	       cb[0].Checked = true;
 	       ed[0].Text = "";
 	       ed[1].Text = "";
 	       ed[2].Text = RDIR + "_Reports";
	       mtvw.SelectedNode = ttop;
           mreg.set_sval(skey, "_name", ROOT);
           mreg.set_sval(skey, "_full", ROOT);
           Text = ROOT;
        }
	    if(typ == 1) {
	       if(db >= 0 && db < CDBS.Count) {
	          full = skey + "\\" + CDBS[db].name;
	          // DB values other than 0 and 1 leave the checkbox as it was; a DT outside the type
	          // list leaves the radio buttons unchanged.
	          if(mreg.get_dval(full, "DB") == 0) cb[0].Checked = false;
	          if(mreg.get_dval(full, "DB") == 1) cb[0].Checked = true;
	          i = mreg.get_dval(full, "DT");
	          if(i >= 0 && i < CDBD.Length) rd[i].Checked = true;
	          ed[0].Text = CDBS[db].name;
	          ed[1].Text = CDBS[db].cstr;
	          ed[2].Text = CDBS[db].rdir;
	       }
	    }
	    mfrm_Resize(null, null);
        lp.WriteLine("{0} {1} ShowSets () OK ...", mdat.get_date(0), mdat.get_time(2));
        lp.Flush();
    } //ShowSets

    /// <summary>
    /// Builds a context menu of 1 (Add), 2 (Edit) or 3 (Edit and Delete) items at the cursor. All
    /// text boxes are cleared and HTML table is preselected first, so Add starts with empty fields.
    /// </summary>
    void CtxtMenu(int ctyp)
    {
        ContextMenu cmnu = new ContextMenu();
        MenuItem    Padd = new MenuItem("Add query");
        MenuItem    Pedt = new MenuItem("Edit query");
        MenuItem    Pdel = new MenuItem("Delete query");

	    try {
            Padd.Click += cmnu_Add;
            Pedt.Click += cmnu_Edt;
            Pdel.Click += cmnu_Del;

	        for(int i = 0; i < ed.Length; i++) ed[i].Text = "";
            rb[3].Checked = true;

            switch(ctyp) {
                case 1: cmnu.MenuItems.Add(Padd); break;
                case 2: cmnu.MenuItems.Add(Pedt); break;
                case 3: cmnu.MenuItems.Add(Pedt);
                        cmnu.MenuItems.Add(Pdel);
                        break;
            }
            cmnu.Show(mtvw, mtvw.PointToClient(Cursor.Position));
            lp.WriteLine("{0} {1} CtxtMenu ({2}) OK ...", mdat.get_date(0), mdat.get_time(2), ctyp);
        }
        catch(Exception e) {
            lp.WriteLine("{0} {1} CtxtMenu ({2}) failed: {3}", mdat.get_date(0), mdat.get_time(2), ctyp, e.Message);
        }
        lp.Flush();
    } // CtxtMenu

    /// <summary>
    /// Prepares a new query under the clicked Reports node: iact 1, the parent name in the first
    /// field, the name field editable. The node itself is created in bnOK_Click.
    /// </summary>
    void cmnu_Add(object s, EventArgs a)
    {
	    string name = mreg.get_sval(skey, "_name");

		try {
           mreg.set_dval(skey, "iact", 1);
           ed[0].Text = name;
           ed[1].ReadOnly = false;
           mbrd.Hide();
           mgrp.Show();
           lp.WriteLine("{0} {1} cmnu_Add () OK ...", mdat.get_date(0), mdat.get_time(2));
        }
        catch(Exception e) {
             lp.WriteLine("{0} {1} cmnu_Add () failed: {2}", mdat.get_date(0), mdat.get_time(2), e.Message);
        }
        lp.Flush();
    } // cmnu_Add

    /// <summary>
    /// Fills the editor from the clicked node: third path segment, node name, parent path and the
    /// formatted SQL from its key. A node named _TEST_ shows MSQL[1] instead. A missing vtyp counts
    /// as 0, and values beyond the radio buttons check none.
    /// </summary>
    void  cmnu_Edt(object s, EventArgs a)
    {
        int    vtyp;
        string full, name, qstr, skdb;
	    string[] cefg = new string[4];

		try {
           mreg.set_dval(skey, "iact", 2);

           full = mreg.get_sval(skey, "_full");
           name = mreg.get_sval(skey, "_name");
           skdb = SKEY + "\\" + full;

	       vtyp = mreg.get_dval(skdb, "vtyp");
	       if(vtyp == -1) vtyp = 0;

	       cefg = full.Split('\\');
	       if(cefg.Length > 2) {
              ed[0].Text = cefg[2];
              ed[1].Text = name;
              ed[2].Text = get_path(full);
      	      if(string.Compare(name, "_TEST_") == 0) qstr = MSQL[1];
              else qstr = mreg.get_sval(skdb, "qstr");
              ed[3].Text =msql.frmt_str(qstr);
              ed[3].Show();
              lb[3].Show();
              mbrd.Hide();
              if(vtyp < rb.Length) rb[vtyp].Checked = true;
              mgrp.Show();
                mfrm_Resize(null, null);
           }

           lp.WriteLine("{0} {1} cmnu_Edt () OK ...)", mdat.get_date(0), mdat.get_time(2));
        }
        catch(Exception e) {
             lp.WriteLine("{0} {1} cmnu_Edt () failed: {2}", mdat.get_date(0), mdat.get_time(2), e.Message);
        }
        lp.Flush();
    } //cmnu_Edt

    /// <summary>
    /// Deletes the clicked query: its registry key, every leaf in tcnd whose text equals its name,
    /// and its .htm report under the database root. A null sender, as from the Delete key, skips
    /// the confirmation.
    /// </summary>
    void  cmnu_Del(object s, EventArgs a)
    {
	    string info = "Do you want to delete this Query: ";

        string full, name, path, file, skdb;
        int    db = mreg.get_dval(skey, "db");

		try {
           mreg.set_dval(skey, "iact", 3);
           full = mreg.get_sval(skey, "_full");
           name = mreg.get_sval(skey, "_name");
           info = info + name + "?";

           skdb = SKEY + "\\" + full;

           if(s == null || MessageBox.Show(info,
                 "Info",
                 MessageBoxButtons.OKCancel,
                 MessageBoxIcon.Hand) == DialogResult.OK)
           {
              mreg.del_skey(skdb);
		      // Matching is by text only, so leaves of the same name under other nodes are removed
		      // as well; blanking the text keeps removed leaves from matching again.
		      for(int i = 0; i < tcnd.Count; i++) {
                  if(string.Compare(tcnd[i].Text, name) == 0) {
                     tcnd[i].Remove();
                     tcnd[i].Text = "";
                  }
		      }

              if(db >= 0 && db < CDBS.Count) {
			    path = CDBS[db].rdir + "\\" + get_path(full);
                file = path + "\\" + name + ".htm";
                if(File.Exists(file)) File.Delete(file);
              }
           }
        }
        catch(Exception e) {
             lp.WriteLine("{0} {1} cmnu_Del () failed: {2}", mdat.get_date(0), mdat.get_time(2), e.Message);
        }
        lp.Flush();
    } //cmnu_Del

    /// <summary>
    /// Runs the selected node's query and shows the result. It sends the user to the settings when
    /// the connect string is empty or bare or when the root directory is missing. A Schema node
    /// produces the SVG diagram; vtyp 0 opens the CSV file; other types show HTML.
    /// </summary>
    public void run_query()
    {
	    int    i;

	    string full, name, path, skdb;
	    string qstr = "";

	    int db = mreg.get_dval(skey, "db");

		try {
           // Past the year limit checked through mdat.get_year, the message is shown and the
           // program exits before any query runs.
           if(mdat.get_year() > 2025) {
			   MessageBox.Show("SQL Reporter is out of License!" +
							   "\nGet a new Version from" +
							   "\nhttp://www.vendor.example/",
							   "End of License",
							   MessageBoxButtons.OK,
							   MessageBoxIcon.Hand);
			   Application.Exit();
			   return;
           }
	       full = mreg.get_sval(skey, "_full");
	       name = mreg.get_sval(skey, "_name");
	       skdb = SKEY + "\\" + full;

	       if(db >= 0 && db < CDBS.Count) qstr = CDBS[db].rdir;
 	       lp.WriteLine("{0} {1} rdir: {2}", mdat.get_date(0), mdat.get_time(2), qstr);
 	       lp.Flush();
 	       // The root node has no query.
 	       if(string.Compare(name, ROOT) == 0) return;

	       if(db < 0 || CDBS[db].cstr.Length == 0) {
		        pnl2.Text = ERRS[0];
		        bset = true;
		        ShowSets(1);
		        return;
	       }

	       if(string.Compare(CDBS[db].cstr, "DSN=") == 0 || qstr.Length == 0) {
	         if(qstr.Length == 0) MessageBox.Show("Specify a valid Root Directory!",
	                                              "Root Directory not set",
	                                              MessageBoxButtons.OK,
	                                              MessageBoxIcon.Hand);
	         else pnl2.Text = ERRS[1];
	         bset = true;
	         ShowSets(1);
	         return;
	       }

           pnl2.Text = "SQL query running ...";
           msbr.Update();
           // Repaints the status bar so the running message is visible before the blocking query
           // starts.
           Thread.Sleep(100);

	       // vtyp is clamped to 0 to 3, e.g. a missing value (negative) gives 0 and 7 gives 3; 4
	       // marks the Schema diagram.
	       i = mreg.get_dval(skdb, "vtyp");
 	       if(i < 0) i = 0;
 	       if(i > 3) i = 3;
	       if(string.Compare(name, MTXT[1]) == 0) {
 	           set_scm_svg(name);
 	           i = 4;
 	       } else get_sql_res(full, name, i);

                 lp.WriteLine("{0} {1} run_query       () OK ... vtyp: {2}", mdat.get_date(0), mdat.get_time(2), i);
           lp.Flush();

	       // The CSV path matches the one get_sql_res writes: root directory, parent path, name
	       // plus .csv; Process.Start opens it with the program registered for .csv.
	       if(i == 0) {
              path = qstr + "\\" + get_path(full);
              qstr = path + "\\" + name + ".csv";
              Process.Start(qstr);
       	   } else show_html(full, name);

	       if(msql.err.Length > 0) pnl2.Text = msql.err;
 	       else pnl2.Text = "SQL query finished ...";
        }
        catch(Exception e) {
	         lp.WriteLine("{0} {1} run_query () failed: {2}", mdat.get_date(0), mdat.get_time(2), e.Message);
        }
            lp.Flush();
    } //run_query

    /// <summary>
    /// Writes the report file for one node. A Schema node writes into its own folder, other nodes
    /// into their parent's folder, as .csv for vtyp 0 and .htm otherwise. A database node runs no
    /// query: its HTML page lists connection details and the version instead.
    /// </summary>
    public void get_sql_res(string full, string name, int vtyp)
    {
        StreamWriter Fout = null;

	    int   i, l;

	    string path, file;
	    string qstr = "";
	    string cstr;
	    string rdir;
	    string skdb;

	    int db = mreg.get_dval(skey, "db");

        skdb = SKEY + "\\" + full;

		try {
		  if(db >= 0 && db < CDBS.Count) {

		  cstr = CDBS[db].cstr;
		  rdir = CDBS[db].rdir;

		  qstr = mreg.get_sval(skdb, "qstr");

		  // E.g. rdir "C:\R" and full "SQL Reporter\Db1\Reports\Q1" give path "C:\R\SQL
		  // Reporter\Db1\Reports" and file "Q1.htm".
		  if(string.Compare(name, MTXT[1]) == 0) path = rdir + "\\" + full;
		  else path = rdir + "\\" + get_path(full);
		  if(vtyp == 0) file = path + "\\" + name + ".csv";
		  else file = path + "\\" + name + ".htm";

      	  if(lvrb > 0) {
              lp.WriteLine("{0} {1} path: {2} file: {3} qstr: {4} tkey: {5}", mdat.get_date(0), mdat.get_time(2), path, file, qstr, skdb);
              lp.Flush();
          }
		  if(!Directory.Exists(path)) Directory.CreateDirectory(path);
		  if(vtyp == 0) {
		    // For a database node with vtyp 0 nothing is queried or written.
		    if(string.Compare(CDBS[db].name, name) != 0) {
		      msql.sql_tab(cstr, qstr); // query for selected table
		      msql.csv_tab(file);
		    }
		  } else {
		    if(string.Compare(CDBS[db].name, name) != 0) msql.sql_tab(cstr, qstr); // query for selected table
		    using (StreamWriter outfile = Fout = new StreamWriter(file)) {
		      CHTM Fhtm = new CHTM();

		      Fhtm.fp = Fout;
		      Fhtm.htm_top();
		      Fhtm.htm_sty();
		      Fhtm.htm_tit(name);
 		      Fhtm.htm_tag(name, 2);
  		      // Version line: the text before the first '-' if there is one after position 0, e.g.
  		      // "abc-def" gives "abc"; otherwise the type name followed by the full version.
  		      if(string.Compare(CDBS[db].name, name) == 0) {
		        Fhtm.htm_tab();
		        Fhtm.tab_col("NAME|VALUE", 0);
		        qstr = "Connect String|" + CDBS[db].cstr;
		        Fhtm.tab_row(qstr, 0);
		        qstr = "Connect Type|"   + CDBS[db].ctyp;
		        Fhtm.tab_row(qstr, 0);
		        qstr = "Database Name|"  + CDBS[db].name;
		        Fhtm.tab_row(qstr, 0);
		        qstr = "Database Type|"  + CDBD[CDBS[db].dtyp];
		        Fhtm.tab_row(qstr, 0);
		        qstr = "Database Tables|" + CDBS[db].tc;
		        Fhtm.tab_row(qstr, 0);
		        qstr = "Report Directory|" + CDBS[db].rdir + "\\" + ROOT + "\\" + CDBS[db].name;
		        Fhtm.tab_row(qstr, 0);
		        Fhtm.tab_end();
 		        l = CDBS[db].vers.IndexOf('-');
		        if(l > 0) qstr = CDBS[db].vers.Substring(0, l);
		        else qstr = CDBD[CDBS[db].dtyp] + " " + CDBS[db].vers;
		          Fhtm.htm_tag("<font color='grey'>Version: " + qstr + "</font>", 0);
		      } else {
		        // vtyp 1 and 2 write one list item per result row, with opening and closing
		        // htm_lst calls paired 0/3 and 1/4; vtyp 3 writes a table with msql.fld as header.
		        if(vtyp == 1) Fhtm.htm_lst("", 0);
		        if(vtyp == 2) Fhtm.htm_lst("", 1);
		        if(vtyp == 1 || vtyp == 2) {
		          for(i = 0; i < msql.res.Count; i++) Fhtm.htm_lst(msql.res[i], 2);
		        }
		        if(vtyp == 1) Fhtm.htm_lst("", 3);
		        if(vtyp == 2) Fhtm.htm_lst("", 4);
		        if(vtyp == 3) {
			      Fhtm.htm_tab();
			      Fhtm.tab_col(msql.fld);
			      for(i = 0; i < msql.res.Count; i++) {
				    Fhtm.tab_row(msql.res[i].ToString(), 1);
			      }
			      Fhtm.tab_end();
		        }
		        Fhtm.htm_end();
		      }
            }
		  }
		  }
              lp.WriteLine("{0} {1} get_sql_res     () OK ...", mdat.get_date(0), mdat.get_time(2));
          lp.Flush();
		} catch(Exception e) {
            lp.WriteLine("{0} {1} get_sql_res () failed: {2}", mdat.get_date(0), mdat.get_time(2), e.Message);
            lp.Flush();
		}
    }

    /// <summary>
    /// Shows the report for a node in the browser. Reports and Schema nodes keep their file in
    /// their own folder, other nodes in the parent's folder, and Schema shows its .svg. A missing
    /// file blanks the browser without showing the frame.
    /// </summary>
    public void show_html(string full, string name)
    {
        string rdir, path, file;
        int    db = mreg.get_dval(skey, "db");

    	try {
	  if(db >= 0 && db < CDBS.Count) {
 	     rdir = CDBS[db].rdir;

	     if(string.Compare(name, MTXT[0]) == 0 || string.Compare(name, MTXT[1]) == 0) path = rdir + "\\" + full;
	     else path = rdir + "\\" + get_path(full);

	     if(string.Compare(name, MTXT[1]) == 0) file = path + "\\" + name + ".svg";
	     else file = path + "\\" + name + ".htm";
      	   if(lvrb > 0) {
               lp.WriteLine("{0} {1} show_html       (" + file + ")", mdat.get_date(0), mdat.get_time(2));
               lp.Flush();
           }
	     if(File.Exists(file)) {
	        mbrd.Show();
	        mweb.Navigate(new Uri(file));
	        Thread.Sleep(100);
	     } else mweb.Navigate("about:blank");
	  }
        }
        catch(Exception e) {
             lp.WriteLine("{0} {1} show_html () failed: {2}", mdat.get_date(0), mdat.get_time(2), e.Message);
        }
	    lp.Flush();
    } //show_html

    /// <summary>
    /// Builds the schema diagram for the selected Schema node's tables. It reads each table's
    /// columns and primary keys, then writes the constraints page and collects constraints per
    /// database type. It resolves table and column indexes, sizes each box, loads the grid from the
    /// registry, draws the SVG, and writes a page listing every table's columns.
    /// </summary>
    public void set_scm_svg(string name)
    {
	    int     i, j, k, m;
        int     db, ys;

        bool    bfnd;

        char    clst;

        StreamWriter Fout = null;

	    char[]   eqal = new char[1] { '\t'};

        string  file, full, file_htm;
        string  cstr, rdir, nset, skdb;
        string  qstr = "";
        string  prfx;
        string  ccom;

	    CSQL    csql = new CSQL(lp);
        CTSM    tsvg = new CTSM(lp);

        List<string> tobj = new List<string>();

        string[]  cefg;

	    db   = mreg.get_dval(skey, "db");

        try {
		  if(db >= 0 && db < CDBS.Count) {
		     cstr = CDBS[db].cstr;
		     rdir = CDBS[db].rdir;
             full = mreg.get_sval(skey, "_full");
             if(!Directory.Exists(rdir + "\\" + full)) Directory.CreateDirectory(rdir + "\\" + full);
		     file_htm = rdir + "\\" + full + "\\_Constraints.htm";
		     file = rdir + "\\" + full + "\\" + name + ".svg";
		     if(lvrb == 2) tsvg.bvrb = true;

		     // Reads the table list from the child nodes of the selected node, which must be the
		     // Schema node the query was run for.
		     foreach (TreeNode tn in mtvw.SelectedNode.Nodes) {
			     nset = tn.Text;
		         // Column query per type, e.g. type 1 and table "orders" gives "...COLUMNS WHERE
		         // TABLE_NAME LIKE 'orders'". Type 0 sets no query, so those tables are skipped
		         // while qstr is still empty.
		         if(CDBS[db].dtyp == 1) qstr = SSQL[0] + " WHERE TABLE_NAME LIKE '" + sql_lit(nset) + "'";
		         if(CDBS[db].dtyp == 2) qstr = SSQL[0] + " WHERE TABLE_SCHEMA LIKE '" + sql_lit(CDBS[db].name)
		                                                 + "' AND TABLE_NAME LIKE '" + sql_lit(nset) + "'";
		         if(CDBS[db].dtyp == 3) qstr = OSQL[1] + " WHERE TABLE_NAME LIKE '" + sql_lit(nset) + "'";
		         if(CDBS[db].dtyp == 4) qstr = SSQL[0] + " WHERE TABLE_NAME LIKE '" + sql_lit(nset) + "'";


		         if(lvrb == 2) {
                     lp.WriteLine("{0} {1} dtyp: {2} qstr: {3}", mdat.get_date(0), mdat.get_time(2), CDBS[db].dtyp, qstr);
                     lp.Flush();
                 }
		         if(qstr.Length > 0) {
		           msql.sql_tab(cstr, qstr); // do query table details

		           if(msql.res.Count > 0) {
			         CTab Ctbl = new CTab();
                     Ctbl.name = nset;
			         // ys starts at 1 and grows by one per result row, rows with fewer than four
			         // fields included; it later becomes the box height.
			         Ctbl.ys = 1;

			         for(j = 0; j < msql.res.Count; j++) {
				       cefg = msql.res[j].Split(eqal);
		               if(cefg.Length > 3) {
			             Ctbl.colm.Add(cefg[0]);
			             Ctbl.ctyp.Add(cefg[1]);
			             Ctbl.cmax.Add(cefg[2]);
			             Ctbl.bifk.Add(false);
			             ys = 0;
			             // Charset index in CTab.CTYP; 0 when no name matches.
			             for(i = 0; i < CTab.CTYP.Length; i++) {
			                 if(string.Compare(cefg[3], CTab.CTYP[i]) == 0) ys = i;
			             }
			             Ctbl.cset.Add(ys);
			           }
			           Ctbl.ys ++;
			        }

			    // get ceated PK of table
                    if(msql.get_pks(cstr, nset, CDBS[db].dtyp) == 0) {
                       for(j = 0; j < msql.pks.Count; j++) {
                           for(i = 0; i < Ctbl.colm.Count; i++) if(string.Compare(msql.pks[j], Ctbl.colm[i]) == 0) Ctbl.cpks.Add(i);
                       }
                    }
		            tsvg.ctab.Add(Ctbl);
			  }
		       }
		     }
		  } else return;

          if(lvrb == 2) {
              lp.WriteLine("OK_1");
              lp.Flush();
          }
// constraints html file ...
		  if(CDBS[db].dtyp > 0 && CDBS[db].dtyp < CDBD.Length) {
		       using (StreamWriter outfile = Fout = new StreamWriter(file_htm)) {
		            CHTM Fhtm = new CHTM();

		            Fhtm.fp = Fout;
		            Fhtm.htm_top();
		            Fhtm.htm_sty();
		            Fhtm.htm_tit("Constraints");
		            Fhtm.htm_tag("Constraints", 2);
		            Fhtm.htm_tab();
		            if(CDBS[db].dtyp == 4) Fhtm.tab_col("CONSTRAINT_NAME|CONSTRAINT_TYP|TABLE_NAME|COLUMN_POS|REFERENCED_TABLE_NAME|REFERENCED_COLUMN_POS", 0);
		            else Fhtm.tab_col("CONSTRAINT_NAME|TABLE_NAME|COLUMN_NAME|ORDINAL_POSITION|REFERENCED_TABLE_NAME|REFERENCED_COLUMN_NAME", 0);
		     // MsSQL keeps six-field rows whose constraint name contains "PK_" or "_PK"; the
		     // ordinal position becomes ipos.
		     if(CDBS[db].dtyp == 1) {
		            qstr = SSQL[1];
		            if(lvrb == 2) {
                       lp.WriteLine(qstr);
                       lp.Flush();
                    }
			        csql.sql_tab(cstr, qstr);
			        for(i = 0; i < csql.res.Count; i++) {
			            cefg = csql.res[i].Split(eqal);
				    if(cefg.Length == 6 && (cefg[0].Contains("PK_") || cefg[0].Contains("_PK"))) {
				        if(lvrb == 2) {
                            lp.WriteLine(cefg[0]+" - "+cefg[1]+" - "+cefg[2]+" - "+cefg[3]+" - "+cefg[4]+" - "+cefg[5]);
                            lp.Flush();
                        }
				        prfx = cefg[0];
				        for(j = 1; j < 6; j++) prfx = prfx + "|" + cefg[j];
				        Fhtm.tab_row(prfx, 0);
			            Cons Ccon = new Cons();
				        Ccon.ctyp = "PK";
				        Ccon.ntab = cefg[1];
				        Ccon.ncol = cefg[2];
				        Ccon.ipos = Convert.ToInt32(cefg[3]);
				        Ccon.rtab = cefg[4];
				        Ccon.rcol = cefg[5];
				        Ccon.rpos = 0;
				        tsvg.ccns.Add(Ccon);
			        }
		            }
		     }

                     // MySQL keeps rows whose name contains "fk_" and stores them turned round:
                     // ntab/ncol are the referenced table and column, rtab/rcol the referencing
                     // ones. ipos is replaced below by a lookup of the column name.
                     if(CDBS[db].dtyp == 2) {
		            qstr = SSQL[2] + " WHERE TABLE_SCHEMA LIKE '" + sql_lit(CDBS[db].name) + "' ORDER BY TABLE_NAME";
		            if(lvrb == 2) {
                       lp.WriteLine(qstr);
                       lp.Flush();
                    }
			        csql.sql_tab(cstr, qstr);
			        for(i = 0; i < csql.res.Count; i++) {
			            cefg = csql.res[i].Split(eqal);
				    if(cefg.Length == 6 && cefg[0].Contains("fk_")) {
				        if(lvrb == 2) {
                            lp.WriteLine(cefg[0]+" - "+cefg[1]+" - "+cefg[2]+" - "+cefg[3]+" - "+cefg[4]+" - "+cefg[5]);
                            lp.Flush();
                        }
				        prfx = cefg[0];
				        for(j = 1; j < 6; j++) prfx = prfx + "|" + cefg[j];
				        Fhtm.tab_row(prfx, 0);
			            Cons Ccon = new Cons();
				        Ccon.ctyp = "PK";
				        Ccon.ntab = cefg[4];
				        Ccon.ncol = cefg[5];
				        Ccon.ipos = 1;
				        Ccon.rtab = cefg[1];
				        Ccon.rcol = cefg[2];
				        Ccon.rpos = 0;
				        tsvg.ccns.Add(Ccon);
			        }
		            }
		     }

		     // Oracle keeps six-field rows with every field non-empty and a constraint type
		     // containing "P".
		     if(CDBS[db].dtyp == 3) {
		            qstr = OSQL[2];
		            if(lvrb == 2) {
                       lp.WriteLine(qstr);
                       lp.Flush();
                    }
			        csql.sql_tab(cstr, qstr);
			        for(i = 0; i < csql.res.Count; i++) {
			            cefg = csql.res[i].Split(eqal);
			            if(cefg.Length == 6) {
			               bfnd = true;
			               for(j = 0; j < cefg.Length; j++) if(cefg[j].Length == 0) bfnd = false;
                           if(bfnd && cefg[0].Contains("P")) {
				                if(lvrb == 2) {
                                     lp.WriteLine(cefg[0]+" - "+cefg[1]+" - "+cefg[2]+" - "+cefg[3]+" - "+cefg[4]+" - "+cefg[5]);
                                     lp.Flush();
                                }
				                prfx = cefg[0];
				                for(j = 1; j < cefg.Length; j++) prfx = prfx + "|" + cefg[j];
				                Fhtm.tab_row(prfx, 0);
			                    Cons Ccon = new Cons();
				                Ccon.ctyp = "PK";
				                Ccon.ntab = cefg[1];
				                Ccon.ncol = cefg[2];
				                Ccon.ipos = Convert.ToInt32(cefg[3]);
				                Ccon.rtab = cefg[4];
				                Ccon.rcol = cefg[5];
				                Ccon.rpos = 0;
				                tsvg.ccns.Add(Ccon);
			               }
			            }
			        }
		     }

		     // PostgreSQL keeps foreign keys whose referenced table (field 2) differs from the
		     // constrained one (field 4). Key positions arrive in braces, e.g. "{3}" becomes 3,
		     // and are 1-based. Rows naming a table without a box are written to the page but not
		     // stored.
		     if(CDBS[db].dtyp == 4) {
		            qstr = SSQL[3];
		            if(lvrb == 2) {
                       lp.WriteLine(qstr);
                       lp.Flush();
                    }
			        csql.sql_tab(cstr, qstr);
			        for(i = 0; i < csql.res.Count; i++) {
			            cefg = csql.res[i].Split(eqal);
			            if(cefg.Length == 6 && cefg[1].Contains("f") && string.Compare(cefg[2], cefg[4]) != 0) {
				        if(lvrb == 2) {
                            lp.WriteLine(cefg[0]+" - "+cefg[1]+" - "+cefg[2]+" - "+cefg[3]+" - "+cefg[4]+" - "+cefg[5]);
                            lp.Flush();
                        }
				        prfx = cefg[0];
				        for(j = 1; j < 6; j++) prfx = prfx + "|" + cefg[j];
				        Fhtm.tab_row(prfx, 0);
				        k = tsvg.get_tidx(cefg[2]);
				        if(k < 0) continue;
				        {
			                Cons Ccon = new Cons();
				            Ccon.ctyp = "PK";
				            Ccon.ntab = cefg[2];
				            prfx = cefg[5].Replace("{", "");
				            prfx = prfx.Replace("}", "");
				            Ccon.ipos = Convert.ToInt32(prfx);
				            Ccon.ncol = tsvg.get_colm(k, Ccon.ipos-1);
				            k = tsvg.get_tidx(cefg[4]);
                            if(k < 0) continue;
				            {
				                Ccon.rtab = cefg[4];
				                prfx = cefg[3].Replace("{", "");
				                prfx = prfx.Replace("}", "");
            				    Ccon.rpos = Convert.ToInt32(prfx) - 1;
				                Ccon.rcol = tsvg.get_colm(k, Ccon.rpos);
				                tsvg.ctab[k].bifk[Ccon.rpos] = true;
				                tsvg.ccns.Add(Ccon);
				            }
				        }
			            }
		            }
		     }
                     Fhtm.tab_end();
                     Fhtm.htm_end();
                  }// using
		  }

		// Links each constraint to its boxes: jtab is the table of ntab, itab the table of rtab.
		// Only when both exist is the key column marked as PK of jtab; apart from PostgreSQL,
		// which did it above, a missing rpos is found by rcol and that column is flagged in bifk.
		for(i = 0; i < tsvg.ccns.Count; i++) {
		   tsvg.ccns[i].jtab = tsvg.get_tidx(tsvg.ccns[i].ntab);
		   tsvg.ccns[i].itab = tsvg.get_tidx(tsvg.ccns[i].rtab);
		   if(tsvg.ccns[i].jtab >= 0 && tsvg.ccns[i].itab >= 0) {
		       if(lvrb == 2) {
                   lp.WriteLine(tsvg.ccns[i].ntab + " - " + tsvg.ccns[i].jtab + " - " + tsvg.ccns[i].itab);
                   lp.Flush();
                }
                   tsvg.ccns[i].btab = true;
                   if(tsvg.ccns[i].ctyp.Contains("PK")) {
                       j = tsvg.ccns[i].jtab;
                       k = tsvg.ccns[i].itab;
                       // MySQL ipos comes from the column's index plus one, e.g. index 0 gives 1
                       // and PK 0.
                       if(CDBS[db].dtyp == 2) tsvg.ccns[i].ipos = tsvg.get_cidx(j, tsvg.ccns[i].ncol) + 1;
                       k = tsvg.ccns[i].ipos - 1;
                       if(k >= 0) tsvg.ctab[j].PK  = k;
                       if(CDBS[db].dtyp != 4) {
                          if(tsvg.ccns[i].rpos == 0) {
                             j = tsvg.ccns[i].itab;
                             k = tsvg.get_cidx(j, tsvg.ccns[i].rcol);
                             if(k >= 0) {
                                tsvg.ccns[i].rpos = k;
                                tsvg.ctab[j].bifk[k] = true;
                             }
                          }
                       }
                   }


		   }
		}
		if(lvrb == 2) {
		   lp.WriteLine();
		   lp.WriteLine("CONSTRAINTS: " + tsvg.ccns.Count);
		   lp.WriteLine();
		   for(i = 0; i < tsvg.ccns.Count; i++) {
		       lp.WriteLine("Name of Constraint: " + tsvg.ccns[i].ctyp);
		       lp.WriteLine("Name of Table:      " + tsvg.ccns[i].ntab);
		       lp.WriteLine("Name of Key:        " + tsvg.ccns[i].ncol);
		       lp.WriteLine("Pos. of Key:        " + tsvg.ccns[i].ipos);
		       lp.WriteLine("Number  Table:      " + tsvg.ccns[i].jtab);
		       lp.WriteLine("Name of ref. Table: " + tsvg.ccns[i].rtab);
		       lp.WriteLine("Name of ref. Field: " + tsvg.ccns[i].rcol);
		       lp.WriteLine("Pos. of ref. Field: " + tsvg.ccns[i].rpos);
		       lp.WriteLine("Number  ref. Table: " + tsvg.ccns[i].itab);
		       lp.WriteLine("----------------------------------------");
		       lp.Flush();
		   }
		}
          if(lvrb == 2) {
              lp.WriteLine("OK_2");
              lp.Flush();
          }
		// Box width from the longest of table name and column names, 9 px per character if the
		// table name ends in an upper case letter, else 8, then rounded up a full grid step: 12
		// characters give 96, then (96 / 20) * 20 + 20 = 100. Height: 6 rows give 60, rounded to
		// 80.
		for(i = 0; i < tsvg.ctab.Count; i++) {
			k = tsvg.ctab[i].name.Length;
			ys = tsvg.ctab[i].ys * 10;
		        for(j = 0; j < tsvg.ctab[i].colm.Count; j++) {
			    if(tsvg.ctab[i].colm[j].Length > k) k = tsvg.ctab[i].colm[j].Length;
			}
		        m = tsvg.ctab[i].name.Length - 1;
		        clst = tsvg.ctab[i].name[m];
		        if(char.IsUpper(clst)) k = 9 * k; else k = 8 * k;
		        k = (k/tsvg.XG) * tsvg.XG + tsvg.XG;
		        ys = (ys/tsvg.YG) * tsvg.YG + tsvg.YG;
		        tsvg.ctab[i].xs = k;
		        tsvg.ctab[i].ys = ys;
		}

          if(lvrb == 2) {
              lp.WriteLine("OK_3");
              lp.Flush();
          }
		// Stored table positions and origin are removed from the Schema key, so each run lays the
		// tables out afresh.
		skdb = SKEY + "\\" + full;
		mreg.del_rval(skdb, "MovTabX");
		mreg.del_rval(skdb, "MovTabY");

		mreg.del_rval(skdb, "XO");
		mreg.del_rval(skdb, "YO");
		if(mreg.get_dval(skdb, "bg") == 1) tsvg.bgrd = true;
		else tsvg.bgrd = false;

		// Missing grid values become 20 and are saved; larger ones are capped at 200, and the
		// origin is three grid steps from the edge. set_size and set_tabs run before draw_svg.
		if(mreg.get_dval(skdb, "XG") < 0) { tsvg.XG = 20; mreg.set_dval(skdb, "XG", (uint)tsvg.XG); } else tsvg.XG = mreg.get_dval(skdb, "XG");
		if(tsvg.XG > 200) tsvg.XG = 200;
		if(mreg.get_dval(skdb, "YG") < 0) { tsvg.YG = 20; mreg.set_dval(skdb, "YG", (uint)tsvg.YG); } else tsvg.YG = mreg.get_dval(skdb, "YG");
		if(tsvg.YG > 200) tsvg.YG = 200;
		tsvg.XO = tsvg.XG * 3;
		tsvg.YO = tsvg.YG * 3;
		tsvg.set_size();
		tsvg.set_tabs();

          if(lvrb == 2) {
              lp.WriteLine("OK_4");
              lp.Flush();
          }
		tsvg.draw_svg(file);

// tables html file ...
		file_htm = rdir + "\\" + full + "\\_Tables.htm";
		using (StreamWriter outfile = Fout = new StreamWriter(file_htm)) {
		    name = CDBS[db].name;
		    ccom = "<center>created by (c) SQL Reporter " + Assembly.GetEntryAssembly().GetName().Version + "</center>";
		    CHTM Fhtm = new CHTM();

		    Fhtm.fp = Fout;
		    Fhtm.htm_top();
		    Fhtm.htm_sty();
		    Fhtm.htm_tit("Tables " + name);
		    Fhtm.htm_tag("<center>Tables " + name + "</center>", 2);
		    Fhtm.htm_tag(ccom, 0);

 		    Fhtm.htm_lst("", 0);
		    for(i = 0; i < tsvg.ctab.Count; i++) {
		        Fhtm.htm_tag(tsvg.ctab[i].name, 3);
		        Fhtm.htm_tab();
		        Fhtm.tab_col("COLUMN|DATA|MAX|CHARSET", 0);
		        for(j = 0; j < tsvg.ctab[i].colm.Count; j++) {
		            tobj.Clear();
		            tobj.Add(tsvg.ctab[i].colm[j]);
		            tobj.Add(tsvg.ctab[i].ctyp[j]);
		            tobj.Add(tsvg.ctab[i].cmax[j]);
		            tobj.Add(CTab.CTYP[tsvg.ctab[i].cset[j]]);
		            Fhtm.tab_row(tobj);
	                }
		        Fhtm.tab_end();
		        Fhtm.htm_tag("", 1);
		    }
		    Fhtm.htm_lst("", 3);
  		    Fhtm.htm_end();
	        }

	        lp.WriteLine("{0} {1} set_scm_svg     () OK ...", mdat.get_date(0), mdat.get_time(2));
	    lp.Flush();
		} catch(Exception e) {
            lp.WriteLine("{0} {1} set_scm_svg () failed: {2}", mdat.get_date(0), mdat.get_time(2), e.Message);
            lp.Flush();
		}
    } //set_scm_svg

    /// <summary>
    /// Runs REG.EXE to export the whole skey tree to SQL-Reporter.reg in the user profile; /y
    /// overwrites an existing file, and the handler waits for the export to finish.
    /// </summary>
    void ECfg_Click(object s, EventArgs a)
    {
      try {
        string path = RDIR + "SQL-Reporter.reg";
        using (Process exec = new Process()) {
			  exec.StartInfo.FileName = "REG.EXE";
			  exec.StartInfo.Arguments = "EXPORT \"HKCU\\" + skey + "\" \"" + path + "\" /y";
			  lp.WriteLine(exec.StartInfo.Arguments);
			  lp.Flush();

			  exec.StartInfo.UseShellExecute = false;
			  exec.StartInfo.RedirectStandardOutput = true;
			  exec.Start();
			  exec.WaitForExit();
        }
      } catch(Exception e) {
      MessageBox.Show(e.Message, "Error: ECfg_Click",
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    } // ECfg_Click

    /// <summary>
    /// Imports the same file with REG.EXE; databases and queries are read only in Init, hence the
    /// restart message.
    /// </summary>
    void ICfg_Click(object s, EventArgs a)
    {
      try {
        string path = RDIR + "SQL-Reporter.reg";
        using (Process exec = new Process()) {
			  exec.StartInfo.FileName = "REG.EXE";
			  exec.StartInfo.Arguments = "IMPORT \"" + path + "\"";
			  lp.WriteLine(exec.StartInfo.Arguments);
			  lp.Flush();

			  exec.StartInfo.UseShellExecute = false;
			  exec.StartInfo.RedirectStandardOutput = true;
			  exec.Start();
			  exec.WaitForExit();

                MessageBox.Show("SQL Reporter must be restarted for the settings to take effect!",
                                     "Info:",
                                     MessageBoxButtons.OK,
                                     MessageBoxIcon.Hand);
        }
      }  catch(Exception e) {
      MessageBox.Show(e.Message, "Error: ICfg_Click",
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    } // ICfg_Click SQL-Reporter.reg

    void Extp_Click(object s, EventArgs a)
    {
		try {
		     Application.Exit();
		} catch(Exception e) {
		     MessageBox.Show(e.Message, "Error: Extp_Click",
		                          MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
    } //Extp_Click

    /// <summary>
    /// The relative file name is resolved against the working directory.
    /// </summary>
    void Help_Click(object s, EventArgs a)
    {
		try {
		     Process.Start("sqlrepo.chm");
		} catch(Exception e) {
		  MessageBox.Show(e.Message + " - sqlrepo.chm", "Error: Help_Click",
		                         MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
    } //Help_Click

    /// <summary>
    /// Opens one of two web pages with the default handler, chosen by the USERDOMAIN environment
    /// value.
    /// </summary>
    void Info_Click(object s, EventArgs a)
    {
		string qstr = System.Environment.GetEnvironmentVariable("USERDOMAIN");
		string file = "https://www.vendor.example/";
		if(string.Compare(qstr, "GARRIDOR") == 0) file = "https://www.intranet.example/staff/#ws/";
		try {
		  Process.Start(file);
		} catch(Exception e) {
		  MessageBox.Show(e.Message, "Error: Info_Click",
		                          MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
    } //Info_Click

    /// <summary>
    /// Button index decides the action: 0 starts the Windows ODBC administrator, 1 opens new
    /// database settings, 2 runs the query, 3 and 4 change the selected Schema node's grid by 20 px
    /// and rerun it. E.g. increase from 40 gives 60; decrease from 20 stays 20.
    /// </summary>
    void TBar_Click(object s, ToolBarButtonClickEventArgs a)
    {
        string full;
        string skdb;

	int xs, ys;

	    full = mreg.get_sval(skey, "_full");
	    skdb = SKEY + "\\" + full;
		try {
    switch(mtbr.Buttons.IndexOf(a.Button)) {
       case 0: Process.Start("odbcad32.exe"); break;
       case 1: bset = true;
               ShowSets(0);
               break;
       case 2: run_query(); break;
       case 3: xs = mreg.get_dval(skdb, "XG");
               ys = mreg.get_dval(skdb, "YG");
               // Increase keeps the grid within 20 to 200, e.g. 190 becomes 200.
               if(xs > 0) xs += 20; else xs = 20;
               if(ys > 0) ys += 20; else ys = 20;
               if(xs > 200) xs = 200;
               if(ys > 200) ys = 200;
               mreg.set_dval(skdb, "XG", (uint)xs);
               mreg.set_dval(skdb, "YG", (uint)ys);
               run_query();
               break;
       case 4: xs = mreg.get_dval(skdb, "XG");
               ys = mreg.get_dval(skdb, "YG");
               if(xs > 20) xs -= 20; else xs = 20;
               if(ys > 20) ys -= 20; else ys = 20;
               mreg.set_dval(skdb, "XG", (uint)xs);
               mreg.set_dval(skdb, "YG", (uint)ys);
               run_query();
               break;
     }
		} catch(Exception e) {
		  MessageBox.Show(e.Message, "Error: Tool_Click",
		                         MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
    } //TBar_Click

    /// <summary>
    /// Saves the grid choice under the selected node and reruns its query so the diagram is
    /// redrawn.
    /// </summary>
    void mcbx_Click(object s, EventArgs e)
    {
	string full = mreg.get_sval(skey, "_full");
	string skdb = SKEY + "\\" + full;

	if(mcbx.Checked) mreg.set_dval(skdb, "bg", 1);
	else mreg.set_dval(skdb, "bg", 0);

        run_query();
    } // mcbx_Click

    /// <summary>
    /// Keep-in-use and remove exclude each other.
    /// </summary>
    void cb_0_Click(object s, EventArgs e)
    {
        if(cb[0].Checked) cb[1].Checked = false;
    }

    void cb_1_Click(object s, EventArgs e)
    {
        if(cb[1].Checked) cb[0].Checked = false;
    }

    /// <summary>
    /// Saves the open group box by the iact value: 0 stores database settings and exits, 1 adds a
    /// new query node, 2 stores the edited query and reruns it. The target registry key is always
    /// built from the last clicked node's path.
    /// </summary>
    void bnOK_Click(object s, EventArgs a)
    {
	    int    i;
	    uint   k;

	    string qstr;
	    string full;
	    string skdb;
	    string name = mreg.get_sval(skey, "_name");

        TreeNode tnew;

	    int iact = mreg.get_dval(skey, "iact");
        int ipar = mreg.get_dval(skey, "ipar");

        full = mreg.get_sval(skey, "_full");
        skdb = SKEY + "\\" + full;

	try {
      if(iact == 0) {
	if(ed[0].Text.Length > 0 && ed[1].Text.Length > 0) {
	      // A name different from the selected node makes a new subkey under it; with the root
	      // selected by ShowSets(0) this is skey\name, and for an existing database the name
	      // matches, so its own key is written.
	      if(string.Compare(ed[0].Text, name) != 0) {
	         skdb = skdb + "\\" + ed[0].Text;
             mreg.new_skey(skdb);
 	      }
	      if(cb[0].Checked) mreg.set_dval(skdb, "DB", 1); else mreg.set_dval(skdb, "DB", 0);
	      if(cb[1].Checked) mreg.del_skey(skdb);
	      mreg.set_sval(skdb, "ConnectString", ed[1].Text);
	      mreg.set_sval(skdb, "RootDirectory", ed[2].Text);
	      for(i = 0; i < CDBD.Length; i++) if(rd[i].Checked) mreg.set_dval(skdb, "DT", (uint)i);
	      mreg.set_dval(skdb, "vtyp", 3);
	      // The program exits because databases are read only in Init; the new settings take
	      // effect at the next start.
	      Application.Exit();
	 } else {
             MessageBox.Show("Database Name or Connect String required!");
             return;
	 }
	 bset = false;
      }

      if(iact == 1) {
 	  // Names must be unique among all leaves in the tree, not only within the parent node.
 	  for(int j = 0; j < tcnd.Count; j++) {
		      if(string.Compare(ed[1].Text, tcnd[j].Text) == 0) {
                          MessageBox.Show("Node already exists!");
                          return;
		      }
	  }
	 if(ed[1].Text.Length > 0) {
	      skdb = skdb + "\\" + ed[1].Text;
              lp.WriteLine(skdb);
              lp.Flush();
	      tnew = new TreeNode(ed[1].Text);
              tnew.ImageIndex = 3;
              tnew.SelectedImageIndex = 3;
              tcnd.Add(tnew);
	      // ipar is the Reports slot stored by the last click, so the new leaf goes under that
	      // node.
	      tnod[ipar].Nodes.Add(tnew);
	      mtvw.Sort();

              mreg.new_skey(skdb);
	      qstr = ed[3].Text;
	      // Line breaks become spaces and each pass halves runs of spaces, e.g. "a\r\nb" becomes
	      // "a b" and three spaces become two.
	      qstr = qstr.Replace("\r\n", " ");
	      qstr = qstr.Replace("  ", " ");
	      mreg.set_sval(skdb, "qstr", qstr);
	      // k is unsigned because set_dval takes a uint; the checked button's index is the vtyp.
	      for(k = 0; k < rb.Length; k++) if(rb[k].Checked) mreg.set_dval(skdb, "vtyp", k);

	      tnod[ipar].Expand();
	 } else {
             MessageBox.Show("Name required!");
             return;
	 }
      }

      if(iact == 2) {
	      qstr = ed[3].Text;
        qstr = qstr.Replace("\r\n", " ");
        qstr = qstr.Replace("  ", " ");
              // The schema table list is built in Init, so a changed Schema query only takes
              // effect after a restart.
              if(string.Compare(ed[1].Text, MTXT[1]) == 0) {
                  string schm = mreg.get_sval(skdb, "qstr");
                  if(string.Compare(schm, qstr) != 0) MessageBox.Show("Schema Query has changed. SQL Reporter needs to be restarted!",
                                                    "Info:",
                                                    MessageBoxButtons.OK,
                                                    MessageBoxIcon.Exclamation);
              }
	          mreg.set_sval(skdb, "qstr", qstr);
	          for(k = 0; k < rb.Length; k++) if(rb[k].Checked) mreg.set_dval(skdb, "vtyp", k);
	          run_query();
      }

      mgrp.Hide();
	} catch(Exception e) {
		  MessageBox.Show(e.Message, "Error: bnOK_Click",
		                         MessageBoxButtons.OK, MessageBoxIcon.Hand);
	}
    } //bnOK_Click

    /// <summary>
    /// Closes the group box without saving; the browser frame stays hidden until show_html shows it
    /// again.
    /// </summary>
    void bnQT_Click(object s, EventArgs a)
    {
	mgrp.Hide();
    }

} //Class sqlrepo
