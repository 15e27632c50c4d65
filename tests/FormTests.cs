/*
 * Tests the form used to add and edit databases and queries. It is opened from the toolbar, by a
 * right click or through a context-menu handler. Its controls are filled through private static
 * arrays, OK is pressed through bnOK_Click, and the results are checked in the registry, the tree
 * and the report files. The control properties read the fields on each access, so they always
 * refer to the current form's controls.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class FormTests
{
    static TextBox[] ed { get { return App.get<TextBox[]>("ed"); } }
    static RadioButton[] rb { get { return App.get<RadioButton[]>("rb"); } }
    static RadioButton[] rd { get { return App.get<RadioButton[]>("rd"); } }
    static CheckBox[] cb { get { return App.get<CheckBox[]>("cb"); } }

    static object val(string key, string name)
    {
        // Returns null when the key is absent; GetValue also returns null for a missing name.
        using (RegistryKey k = Registry.CurrentUser.OpenSubKey(App.skey + key)) return k == null ? null : k.GetValue(name);
    }

    static System.Collections.Generic.List<string> ok(sqlrepo f)
    {
        // Returns the texts of the boxes that OK raised; an empty list means the form accepted its
        // input.
        return App.closing(() => App.call(f, "bnOK_Click", null, null));
    }

    // ---- menu: a left click stores the node as a right click does, then the chosen item's handler runs
    static void menu(sqlrepo f, string full, string item)
    {
        // The left click stores the node; the handler is then called with a new MenuItem as
        // sender.
        App.click(f, full, MouseButtons.Left);
        App.call(f, item, new MenuItem(), System.EventArgs.Empty);
    }

    static sqlrepo start_with_queries()
    {
        App.reg();
        foreach (string q in new[] { "q1", "q2" }) {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(App.skey + "\\sample_my\\Reports\\" + q)) {
                k.SetValue("qstr", "SELECT oid, item FROM orders");
                // vtyp 3 is what the edit test later finds as rb[3] being checked.
                k.SetValue("vtyp", 3, RegistryValueKind.DWord);
            }
        }
        return App.start();
    }

    [Fact]
    public void add_database_through_the_toolbar_form()
    {
        App.reg();
        Registry.CurrentUser.DeleteSubKeyTree(App.skey + "\\sample_my");
        sqlrepo f = App.start();
        ToolBar bar = App.get<ToolBar>("mtbr");
        // Button 1 opens an empty database form. OK then refuses, and nothing is written, so only
        // sample_pg is left.
        App.call(f, "TBar_Click", bar, new ToolBarButtonClickEventArgs(bar.Buttons[1]));
        Assert.Contains("Database Name or Connect String required!", ok(f));
        Assert.Single(Registry.CurrentUser.OpenSubKey(App.skey).GetSubKeyNames());

        ed[0].Text = "sample_my";
        ed[1].Text = "DSN=sample_my";
        ed[2].Text = App.rdir;
        // The checked index is stored as DT: rd[2] here gives 2, and below, DT 4 shows as rd[4].
        rd[2].Checked = true;
        Assert.Empty(ok(f));
        Assert.Equal(1, val("\\sample_my", "DB"));
        Assert.Equal("DSN=sample_my", val("\\sample_my", "ConnectString"));
        Assert.Equal(App.rdir, val("\\sample_my", "RootDirectory"));
        Assert.Equal(2, val("\\sample_my", "DT"));
        // A new database also gets vtyp 3.
        Assert.Equal(3, val("\\sample_my", "vtyp"));
        // The new database's Schema nodes appear only after a restart.
        App.start();
        Assert.NotNull(App.node("SQL Reporter\\sample_my\\Schema\\orders"));
    }

    [Fact]
    public void edit_and_remove_database()
    {
        App.reg();
        sqlrepo f = App.start();
        // A right click on a database fills the form from its registry entry.
        App.click(f, "SQL Reporter\\sample_pg", MouseButtons.Right);
        Assert.Equal("DSN=sample_pg", ed[1].Text);
        Assert.True(rd[4].Checked && cb[0].Checked);
        ed[2].Text = App.rdir + "2";
        ok(f);
        Assert.Equal(App.rdir + "2", val("\\sample_pg", "RootDirectory"));

        f = App.start();
        App.click(f, "SQL Reporter\\sample_pg", MouseButtons.Right);
        Assert.Equal(App.rdir + "2", ed[2].Text);
        cb[1].Checked = true;
        // Setting Checked does not raise Click, so the handler is called directly; it clears
        // cb[0]. OK then removes the database, and it is gone after the restart.
        App.call(f, "cb_1_Click", null, null);
        Assert.False(cb[0].Checked);
        ok(f);
        App.start();
        Assert.Null(App.node("SQL Reporter\\sample_pg"));
        Assert.NotNull(App.node("SQL Reporter\\sample_my"));
    }

    [Fact]
    public void add_query_under_reports()
    {
        sqlrepo f = start_with_queries();
        // Opening Add on the Reports folder puts the folder's name in ed[0].
        menu(f, "SQL Reporter\\sample_my\\Reports", "cmnu_Add");
        Assert.Equal("Reports", ed[0].Text);
        Assert.Contains("Name required!", ok(f));
        ed[1].Text = "q1";
        // A name that is already taken among the siblings is refused.
        Assert.Contains("Node already exists!", ok(f));

        ed[1].Text = "q3";
        ed[3].Text = "SELECT name FROM customers";
        // rb[1] is stored as vtyp 1.
        rb[1].Checked = true;
        Assert.Empty(ok(f));
        Assert.Equal("SELECT name FROM customers", val("\\sample_my\\Reports\\q3", "qstr"));
        Assert.Equal(1, val("\\sample_my\\Reports\\q3", "vtyp"));
        Assert.NotNull(App.node("SQL Reporter\\sample_my\\Reports\\q3"));
    }

    [Fact]
    public void edit_query_stores_sql_and_type_then_runs_it()
    {
        sqlrepo f = start_with_queries();
        menu(f, "SQL Reporter\\sample_my\\Reports\\q1", "cmnu_Edt");
        // The form shows the stored SQL reformatted, with keywords and columns on their own lines.
        Assert.StartsWith("SELECT\r\n oid,\r\n item", ed[3].Text);
        Assert.True(rb[3].Checked);
        ed[3].Text = ed[3].Text + " ORDER BY oid";
        rb[0].Checked = true;
        // OK saves the query and then runs it, and the run ends with a licence message.
        Assert.Contains("out of License", string.Join("|", ok(f)));
        // The stored text is the form text on one line. The expected string becomes "SELECT oid,
        // item FROM orders  ORDER BY  oid" after "\r\n" turns into spaces, and the doubled spaces
        // then collapse.
        Assert.Equal("SELECT oid, item FROM orders \r\nORDER BY\r\n oid".Replace("\r\n", " ").Replace("  ", " "), val("\\sample_my\\Reports\\q1", "qstr"));
        Assert.Equal(0, val("\\sample_my\\Reports\\q1", "vtyp"));
    }

    [Fact]
    public void delete_query_by_menu_and_by_delete_key()
    {
        sqlrepo f = start_with_queries();
        string full = "SQL Reporter\\sample_my\\Reports\\q2";
        App.click(f, full, MouseButtons.Left);
        // Kind 3 writes the q2.htm report that deleting the query must also remove.
        f.get_sql_res(full, "q2", 3);
        string htm = App.rdir + "/SQL Reporter/sample_my/Reports/q2.htm";
        Assert.True(System.IO.File.Exists(htm));
        TreeNode reps = App.node("SQL Reporter\\sample_my\\Reports");
        // closing answers the confirmation with OK, which goes ahead with the delete.
        var seen = App.closing(() => menu(f, full, "cmnu_Del"));
        Assert.Contains("Do you want to delete this Query: q2?", seen);
        Assert.Null(Registry.CurrentUser.OpenSubKey(App.skey + "\\sample_my\\Reports\\q2"));
        Assert.Single(reps.Nodes);
        Assert.False(System.IO.File.Exists(htm));

        // the Delete key leaves a database, a folder, a table and a query no longer selected alone
        foreach (string n in new[] { "", "\\Reports", "\\Schema\\orders", "\\Reports\\q1" }) {
            App.click(f, "SQL Reporter\\sample_my" + n, n == "" ? MouseButtons.Right : MouseButtons.Left);
            if (n.EndsWith("q1")) App.get<TreeView>("mtvw").SelectedNode = reps;
            App.call(f, "mtvw_KeyDown", null, new KeyEventArgs(Keys.Delete));
        }
        Assert.NotNull(Registry.CurrentUser.OpenSubKey(App.skey + "\\sample_my\\Reports\\q1"));
        App.click(f, "SQL Reporter\\sample_my\\Reports\\q1", MouseButtons.Left);
        // With q1 clicked and selected, Delete removes it without asking.
        Assert.Empty(App.closing(() => App.call(f, "mtvw_KeyDown", null, new KeyEventArgs(Keys.Delete))));
        Assert.Null(Registry.CurrentUser.OpenSubKey(App.skey + "\\sample_my\\Reports\\q1"));
        Assert.Empty(reps.Nodes);
    }
}
