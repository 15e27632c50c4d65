/*
 * Sets up the environment for each test and drives the program's form by calling its handlers
 * directly, with no message loop of its own. reg writes two sample database entries under the
 * current user's registry key. start gives each run its own folder, clears the lists and root node
 * that the form keeps in static fields, and builds a new form. get and call reach private fields
 * and methods by reflection. node walks the tree view by a backslash path, click sends a made-up
 * mouse event to the tree's handler, and closing dismisses modal boxes while an action runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

// ---- App: starts the program's form the way Main does, and reaches its private parts
public static class App
{
    /// <summary>
    /// USERPROFILE is pointed here, so exported settings land directly under ROOT, where
    /// ConfigTests looks for them.
    /// </summary>
    public const string ROOT = "/tmp/sqlrepo-tests";
    public const string skey = "SOFTWARE\\Dortavan\\SQL Reporter";
    public static string rdir = ROOT + "/reports";
    /// <summary>
    /// Takes in private and static members, so get and call can reach fields and handlers that the
    /// form does not expose.
    /// </summary>
    const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    /// <summary>
    /// Static, so the count carries on across every test in the process and each start gets a new
    /// folder.
    /// </summary>
    static int nrun = 0;

    // ---- reg: clears the program's key and stores the two sample databases (DB, ConnectString, DT, RootDirectory)
    public static void reg()
    {
        // Passing false makes the delete do nothing when the key is absent, as on a first run. It
        // also wipes Reports and Schema subkeys left by earlier tests.
        Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Dortavan", false);
        add_db("sample_my", 2);
        add_db("sample_pg", 4);
    }

    /// <summary>
    /// dt is stored as the DT DWORD. StartTests reads it back as the entry's dtyp, 2 for sample_my
    /// and 4 for sample_pg.
    /// </summary>
    static void add_db(string name, int dt)
    {
        using (RegistryKey k = Registry.CurrentUser.CreateSubKey(skey + "\\" + name)) {
            k.SetValue("DB", 1, RegistryValueKind.DWord);
            k.SetValue("ConnectString", "DSN=" + name);
            k.SetValue("DT", dt, RegistryValueKind.DWord);
            k.SetValue("RootDirectory", rdir);
        }
    }

    // ---- start: a new program start in this process (the form keeps its tree in static fields)
    public static sqlrepo start()
    {
        // The pre-increment makes the first call use ROOT + "/run1", then "/run2", and so on.
        string dir = ROOT + "/run" + (++nrun);
        Directory.CreateDirectory(dir);
        // TEMP is redirected per run, so whatever is written under it during one run stays apart
        // from other runs.
        Environment.SetEnvironmentVariable("TEMP", dir);
        Environment.SetEnvironmentVariable("USERPROFILE", ROOT);
        // These lists are static, so without clearing them a second form would add its databases
        // and nodes to the first form's.
        get<List<CDBT>>("CDBS").Clear();
        get<List<TreeNode>>("tnod").Clear();
        get<List<TreeNode>>("tcnd").Clear();
        // A new root replaces the old one, which still holds the previous run's children.
        typeof(sqlrepo).GetField("ttop", BF).SetValue(null, new TreeNode("SQL Reporter"));
        return new sqlrepo();
    }

    public static CDBT db(string name)
    {
        // Linear search in which the first match wins; returns null when no entry has that name.
        foreach (CDBT c in get<List<CDBT>>("CDBS")) if (c.name == name) return c;
        return null;
    }

    public static T get<T>(string name)
    {
        // The null target only works for static fields. If the name is misspelt, GetField returns
        // null and this line throws a NullReferenceException.
        return (T)typeof(sqlrepo).GetField(name, BF).GetValue(null);
    }

    public static object call(sqlrepo f, string name, params object[] args)
    {
        // An exception thrown inside the handler reaches the caller wrapped in a
        // TargetInvocationException.
        return typeof(sqlrepo).GetMethod(name, BF).Invoke(f, args);
    }

    public static TreeNode node(string full)
    {
        // Element 0 is the root's text and is never compared; the walk starts at the tree's first
        // node and matches from element 1 on.
        string[] path = full.Split('\\');
        TreeNode n = get<TreeView>("mtvw").Nodes[0];
        for (int i = 1; i < path.Length && n != null; i++) {
            TreeNode m = null;
            // If two children share a text, the last one wins; if none match, n becomes null and
            // the loop ends with null.
            foreach (TreeNode c in n.Nodes) if (c.Text == path[i]) m = c;
            n = m;
        }
        return n;
    }

    // ---- click: a mouse click on the node with that path, through mtvw_MouseClick
    public static void click(sqlrepo f, string full, MouseButtons b)
    {
        TreeNode n = node(full);
        // Expands parents and scrolls, so that Bounds describes where the node is actually drawn.
        n.EnsureVisible();
        System.Drawing.Rectangle r = n.Bounds;
        // The click lands 2 pixels inside the left edge, halfway down. For example, bounds at (40,
        // 60) with height 16 give the point (42, 68).
        call(f, "mtvw_MouseClick", null, new TreeNodeMouseClickEventArgs(n, b, 1, r.X + 2, r.Y + r.Height / 2));
    }

    // ---- closing: runs a, closing each message box that it opens; returns their texts
    public static List<string> closing(Action a)
    {
        List<string> seen = new List<string>();
        // A Windows Forms timer ticks on the UI thread whenever messages are pumped, and a modal
        // box's own loop pumps them. So the tick runs while a() waits in ShowDialog.
        Timer t = new Timer();
        t.Interval = 200;
        t.Tick += delegate {
            Form[] open = new Form[Application.OpenForms.Count];
            ((System.Collections.ICollection)Application.OpenForms).CopyTo(open, 0);
            foreach (Form m in open) {
                if (!m.Modal) continue;
                // A form with a msgbox_text field reports that text; any other modal form reports
                // its title.
                FieldInfo fi = m.GetType().GetField("msgbox_text", BF);
                seen.Add(fi != null ? (string)fi.GetValue(m) : m.Text);
                // Setting DialogResult closes the modal form and hands OK to its ShowDialog
                // caller, so a confirmation counts as accepted.
                m.DialogResult = DialogResult.OK;
            }
        };
        t.Start();
        // The timer is stopped even if a throws. DoEvents then handles messages still pending from
        // closed boxes.
        try { a(); } finally { t.Stop(); t.Dispose(); Application.DoEvents(); }
        return seen;
    }

    public static string read(string path)
    {
        // Returns null instead of throwing when the file is absent.
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }
}
