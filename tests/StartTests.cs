/*
 * Checks start-up: each database appears with Reports and Schema nodes, many databases load
 * without a box, DWORDs above int.MaxValue are stored, and finalizers run after their log stream
 * has closed.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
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
        // dtyp matches the DT that reg stored.
        Assert.Equal(2, App.db("sample_my").dtyp);
        Assert.Equal(4, App.db("sample_pg").dtyp);

        // more than ten databases
        for (int i = 0; i < 9; i++)
            Registry.CurrentUser.CreateSubKey(App.skey + "\\unused" + i).SetValue("DB", 0, RegistryValueKind.DWord);
        // The 2 sample entries plus 9 entries with DB set to 0 make 11 nodes, and none of them
        // raises a box.
        Assert.Empty(App.closing(() => App.start()));
        Assert.Equal(11, App.node("SQL Reporter").Nodes.Count);
    }

    // ---- a DWORD above int.MaxValue is stored and reads back negative
    [Fact]
    public void set_dval_stores_values_above_int_max()
    {
        CReg r = new CReg(2);
        // 0x80000000 is a uint, 2147483648, one above int.MaxValue. The same 32 bits read back as
        // int.MinValue.
        r.set_dval(App.skey, "big", 0x80000000);
        Assert.Equal(int.MinValue, r.get_dval(App.skey, "big"));
    }

    // ---- at exit the log's file stream may be finalized before a CSQL or CTSM is
    [Fact]
    public void finalizers_leave_a_closed_log_alone()
    {
        FileStream fs = new FileStream(Path.GetTempFileName(), FileMode.Create);
        StreamWriter lp = new StreamWriter(fs);
        CSQL c = new CSQL(lp);
        CTSM t = new CTSM(lp);
        // Closing the stream first sets up the order named above; the test passes if neither
        // finalizer throws.
        fs.Close();
        // Finalize is protected, so reflection is needed to run the finalizer now.
        typeof(CSQL).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, null);
        typeof(CTSM).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(t, null);
    }
}
