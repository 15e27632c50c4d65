/*
 * Exports the settings to a .reg file, deletes the whole key, imports the file and restarts, then
 * checks that the databases, the tree and the stored values all came back unchanged.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

public class ConfigTests
{
    [Fact]
    public void export_clear_import_and_restart_bring_back_databases_and_queries()
    {
        App.reg();
        using (RegistryKey k = Registry.CurrentUser.CreateSubKey(App.skey + "\\sample_my\\Reports\\q1"))
            k.SetValue("qstr", "SELECT \"oid\" FROM orders WHERE item LIKE 'p\\%'");
        sqlrepo f = App.start();
        // The export must finish without any message box.
        Assert.Empty(App.closing(() => App.call(f, "ECfg_Click", null, null)));
        // Mono keeps key names in lower case
        Assert.Contains("[hkey_current_user\\software\\dortavan\\sql reporter\\sample_my\\reports\\q1]", File.ReadAllText(App.ROOT + "/SQL-Reporter.reg").ToLower());

        Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Dortavan");
        // The import writes the registry, and the form asks for a restart instead of rebuilding
        // its tree.
        Assert.Contains("SQL Reporter must be restarted for the settings to take effect!", App.closing(() => App.call(f, "ICfg_Click", null, null)));
        // Only the form built by this new start shows the imported settings in its tree.
        App.start();
        Assert.NotNull(App.node("SQL Reporter\\sample_pg\\Schema\\orders"));
        Assert.NotNull(App.node("SQL Reporter\\sample_my\\Reports\\q1"));
        using (RegistryKey k = Registry.CurrentUser.OpenSubKey(App.skey + "\\sample_my")) {
            Assert.Equal("DSN=sample_my", k.GetValue("ConnectString"));
            Assert.Equal(2, k.GetValue("DT"));
            Assert.Equal("SELECT \"oid\" FROM orders WHERE item LIKE 'p\\%'", k.OpenSubKey("Reports\\q1").GetValue("qstr"));
        }
    }
}
