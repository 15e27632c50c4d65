using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class StartTests
{
    [Fact]
    public void start_lists_both_databases_with_reports_schema_and_tables()
    {
        App.reg();
        App.start();
        TreeNode root = App.node("SQL Reporter");
        Assert.Equal(2, root.Nodes.Count);
        foreach (string db in new[] { "sample_my", "sample_pg" }) {
            Assert.NotNull(App.node("SQL Reporter\\" + db + "\\Reports"));
            Assert.NotNull(App.node("SQL Reporter\\" + db + "\\Schema\\customers"));
            Assert.NotNull(App.node("SQL Reporter\\" + db + "\\Schema\\orders"));
        }
        Assert.Equal(2, App.db("sample_my").dtyp);
        Assert.Equal(4, App.db("sample_pg").dtyp);
    }

    // ---- at exit the log's file stream may be finalized before a CSQL is
    [Fact]
    public void csql_finalizer_leaves_a_closed_log_alone()
    {
        FileStream fs = new FileStream(Path.GetTempFileName(), FileMode.Create);
        CSQL c = new CSQL(new StreamWriter(fs));
        fs.Close();
        typeof(CSQL).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, null);
    }
}
