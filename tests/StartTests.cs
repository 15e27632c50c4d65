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
}
