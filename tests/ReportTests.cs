/*
 * Runs queries and schema reports against the two sample databases and checks the files written
 * under the reports folder. These are CSV, HTML lists and tables, info pages, the schema SVG with
 * its constraint and table pages, and the diagram settings the toolbar stores. start_with_query
 * gives both databases a q1 query and deletes earlier output, so every file checked was written by
 * the current test.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class ReportTests
{
    /// <summary>
    /// Reports land under rdir in a "SQL Reporter" folder, with one subfolder per database.
    /// </summary>
    static string top = App.rdir + "/SQL Reporter/";

    static sqlrepo start_with_query()
    {
        App.reg();
        foreach (string db in new[] { "sample_my", "sample_pg" })
            Registry.CurrentUser.CreateSubKey(App.skey + "\\" + db + "\\Reports\\q1").SetValue("qstr", "SELECT oid, item FROM orders ORDER BY oid");
        if (Directory.Exists(App.rdir)) Directory.Delete(App.rdir, true);
        return App.start();
    }

    [Fact]
    public void licence_check_stops_run_query_before_the_report()
    {
        sqlrepo f = start_with_query();
        App.click(f, "SQL Reporter\\sample_my\\Reports\\q1", MouseButtons.Left);
        // Exactly one box, the licence message, appears, and no Reports folder is created.
        var seen = App.closing(() => f.run_query());
        Assert.Single(seen);
        Assert.Contains("out of License", seen[0]);
        Assert.False(Directory.Exists(top + "sample_my/Reports"));
    }

    [Fact]
    public void info_report_of_each_database()
    {
        sqlrepo f = start_with_query();
        foreach (string db in new[] { "sample_my", "sample_pg" }) {
            // Boxes raised by clicking a database are closed and ignored.
            App.closing(() => App.click(f, "SQL Reporter\\" + db, MouseButtons.Left));
            f.get_sql_res("SQL Reporter\\" + db, db, 2);
            string htm = App.read(top + db + ".htm");
            Assert.Contains("<td>DSN=" + db + "</td>", htm);
            Assert.Contains("<td>ODBC</td>", htm);
            Assert.Contains("<td>" + db + "</td>", htm);
            Assert.Contains(db == "sample_my" ? "<td>MySQL</td>" : "<td>PostgreSQL</td>", htm);
            // "\r" is removed so the match works with either line ending.
            Assert.Contains("<td>Database Tables</td>\n  <td>2</td>", htm.Replace("\r", ""));
            Assert.Contains(db == "sample_my" ? "Version: 10." : "Version: PostgreSQL 1", htm);
        }
    }

    [Fact]
    public void report_query_as_csv_lists_and_table()
    {
        sqlrepo f = start_with_query();
        string full = "SQL Reporter\\sample_pg\\Reports\\q1";
        App.click(f, full, MouseButtons.Left);
        string dir = top + "sample_pg/Reports/";
        // Kind 0 writes CSV with a header row. Kinds 1, 2 and 3 overwrite q1.htm with an ordered
        // list, an unordered list and a table, and list items join their columns with a tab.
        f.get_sql_res(full, "q1", 0);
        Assert.Equal("oid,item\n10,pen\n11,ink\n12,pad\n", App.read(dir + "q1.csv").Replace("\r", ""));
        f.get_sql_res(full, "q1", 1);
        Assert.Matches("<ol>\\s*<li>10\tpen</li>\\s*<li>11\tink</li>\\s*<li>12\tpad</li>\\s*</ol>", App.read(dir + "q1.htm"));
        f.get_sql_res(full, "q1", 2);
        Assert.Matches("<ul>\\s*<li>10\tpen</li>[\\s\\S]*</ul>", App.read(dir + "q1.htm"));
        f.get_sql_res(full, "q1", 3);
        string htm = App.read(dir + "q1.htm");
        Assert.Matches("<th[^>]*>oid</th>\\s*<th[^>]*>item</th>", htm);
        Assert.Matches("<td>12</td>\\s*<td>pad</td>", htm);
        Assert.DoesNotContain("<li>", htm);
    }

    static string schema(sqlrepo f, string db)
    {
        App.click(f, "SQL Reporter\\" + db + "\\Schema", MouseButtons.Left);
        // Writes Schema.svg together with _Constraints.htm and _Tables.htm in the same folder.
        f.set_scm_svg("Schema");
        return App.read(top + db + "/Schema/Schema.svg");
    }

    [Fact]
    public void schema_diagram_constraints_and_tables_pages()
    {
        sqlrepo f = start_with_query();
        foreach (string db in new[] { "sample_my", "sample_pg" }) {
            string svg = schema(f, db);
            // the key marker stands before the referenced column, "(fk)" on the referencing one
            Assert.Matches(">customers</text>\\s*<polygon[^\n]*\n\\s*<text[^>]*>id</text>", svg);
            Assert.Contains(">cust (fk)</text>", svg);
            Assert.Contains(">item</text>", svg);
            // There is one rect per table, two here.
            Assert.Equal(2, Regex.Matches(svg, "<rect ").Count);
            Assert.True(Regex.Matches(svg, "<line ").Count >= 3);
            string cons = App.read(top + db + "/Schema/_Constraints.htm");
            Assert.Matches("<td>orders</td>|<td>customers</td>", cons);
            // The header row is subtracted, leaving exactly one constraint row.
            Assert.Equal(1, Regex.Matches(cons, "<tr>").Count - 1);
            string tabs = App.read(top + db + "/Schema/_Tables.htm");
            // The two databases name the type differently.
            Assert.Matches("<td>name</td>\\s*<td>(varchar|character varying)</td>\\s*<td>40</td>", tabs);
            Assert.Contains("<td>cust</td>", tabs);
        }
        Assert.Contains("<td>fk_orders_cust</td>", App.read(top + "sample_my/Schema/_Constraints.htm"));
    }

    [Fact]
    public void spacing_and_grid_of_the_next_diagram()
    {
        sqlrepo f = start_with_query();
        string skdb = App.skey + "\\sample_my\\Schema";
        Assert.DoesNotContain("#e0e0e0", schema(f, "sample_my"));
        ToolBar bar = App.get<ToolBar>("mtbr");
        // Button 3 sets both spacings to 40.
        App.closing(() => App.call(f, "TBar_Click", bar, new ToolBarButtonClickEventArgs(bar.Buttons[3])));
        Assert.Equal(40, Registry.CurrentUser.OpenSubKey(skdb).GetValue("XG"));
        Assert.Equal(40, Registry.CurrentUser.OpenSubKey(skdb).GetValue("YG"));
        App.get<CheckBox>("mcbx").Checked = true;
        App.closing(() => App.call(f, "mcbx_Click", null, null));
        // The checked box stores bg as 1, and the next diagram draws a grid with its first table
        // at 120,120.
        Assert.Equal(1, Registry.CurrentUser.OpenSubKey(skdb).GetValue("bg"));
        string svg = schema(f, "sample_my");
        Assert.Contains("#e0e0e0", svg);
        Assert.Matches("<rect x='120' y='120'", svg);
        App.closing(() => {
            // Three presses of button 4 leave XG at 20.
            for (int i = 0; i < 3; i++) App.call(f, "TBar_Click", bar, new ToolBarButtonClickEventArgs(bar.Buttons[4]));
        });
        Assert.Equal(20, Registry.CurrentUser.OpenSubKey(skdb).GetValue("XG"));
        // At 200, button 3 leaves the stored value unchanged.
        Registry.CurrentUser.CreateSubKey(skdb).SetValue("XG", 200);
        App.closing(() => App.call(f, "TBar_Click", bar, new ToolBarButtonClickEventArgs(bar.Buttons[3])));
        Assert.Equal(200, Registry.CurrentUser.OpenSubKey(skdb).GetValue("XG"));
    }
}
